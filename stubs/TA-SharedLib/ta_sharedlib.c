/*
 * Stand-in for TA-SharedLib.dll, the native credential service that the TrueAPI adapters
 * (002_TrueAPIAdapter, 001_TrueAPIPrivateAdapter) call. It keeps identities and their
 * properties in memory, shows its dialogs through the UI event handler registered at
 * C_TA_Initialize (Prepare with its action sender, Set_Option, Show, End), and runs sync
 * sessions that call back into the registered sync callback. Only the entry points the
 * managed code calls are here.
 * Built with gcc into an ELF named TA-SharedLib.dll beside the assemblies.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERR_HANDLE_INVALID   (-4)
#define ERR_CANCELED_BY_USER (-6)
#define ERR_BUFFER_TOO_SMALL (-11)
#define ERR_NO_ENTRY         (-17)
#define ERR_PARAMETER        (-21)
#define ERR_ALREADY_EXISTS   (-23)
#define ERR_SYNC_PARTIAL     (-96)
#define ERR_OUT_OF_SPACE     (-100)

enum { EV_PREPARE, EV_SET_OPTION, EV_SHOW, EV_END };
enum { OPT_RESULT = 0, OPT_MODE = 1, OPT_NONE = -1 };
enum { TYPE_BOOL = 1, TYPE_SINT32 = 7, TYPE_PTR = 10 };
enum { MODE_ENROLL = 4 };
enum { CHOICE_CURRENT = 0 };
enum { OBJ_UNCHANGED, OBJ_MODIFIED, OBJ_PARTIAL, OBJ_FAILED };
enum { FLAG_NEW = 4, FLAG_MISSING = 8 };
enum { CLASS_SUMMARY, CLASS_ALL };
enum { CB_OBJECT, CB_DONE };

typedef struct { uint32_t handle; } TA_Context;
typedef struct { uint32_t handle; } TA_Identity;
typedef struct { int32_t kind; int32_t type; union { uint8_t b; int32_t i; void *p; char s[8]; } v; } TA_Option;
typedef struct { int32_t state; uint32_t flags; } TA_SyncObjInfo;
typedef struct { int32_t id; TA_SyncObjInfo client; } TA_SyncObj;
typedef struct { int32_t cls; uint32_t count, changed, added, missing; } TA_SyncClassInfo;
typedef struct { uint32_t count, info_count; TA_SyncObj *objs; TA_SyncClassInfo *infos; } TA_SyncObjArray;

typedef int16_t (*event_fn)(TA_Context *, void *, int32_t, TA_Option *);
typedef uint8_t (*sync_fn)(int32_t, void *, void *);

#define MAX_CTX 32
#define MAX_ID 32
#define MAX_PROP 64
#define MAX_SESS 16

typedef struct { int32_t id, level; char *val; char *synced; } prop_t;
typedef struct { uint32_t handle; char name[128]; prop_t props[MAX_PROP]; } ident_t;
typedef struct { uint32_t handle; event_fn handler; } ctx_t;
typedef struct { uint32_t handle; uint32_t ident; sync_fn cb; void *key; TA_SyncObjArray *arr; } sess_t;
typedef struct { int result; int terminated; } dialog_t;

static ctx_t g_ctx[MAX_CTX];
static ident_t g_id[MAX_ID];
static sess_t g_sess[MAX_SESS];
static uint32_t g_next_handle = 1, g_current;

static char *dup_str(const char *s) { char *d = malloc(strlen(s) + 1); strcpy(d, s); return d; }

static ctx_t *find_ctx(const TA_Context *c) {
    for (int i = 0; c && c->handle && i < MAX_CTX; i++) if (g_ctx[i].handle == c->handle) return &g_ctx[i];
    return NULL;
}
static ident_t *find_id(uint32_t h) {
    for (int i = 0; h && i < MAX_ID; i++) if (g_id[i].handle == h) return &g_id[i];
    return NULL;
}
static prop_t *find_prop(ident_t *id, int32_t p) {
    for (int i = 0; i < MAX_PROP; i++) if ((id->props[i].val || id->props[i].synced) && id->props[i].id == p) return &id->props[i];
    return NULL;
}
static void clear_prop(prop_t *p) { free(p->val); free(p->synced); memset(p, 0, sizeof *p); }
static void clear_id(ident_t *id) { for (int i = 0; i < MAX_PROP; i++) clear_prop(&id->props[i]); memset(id, 0, sizeof *id); }

static ident_t *add_id(const char *name) {
    for (int i = 0; i < MAX_ID; i++) if (!g_id[i].handle) {
        g_id[i].handle = g_next_handle++;
        snprintf(g_id[i].name, sizeof g_id[i].name, "%s", name);
        if (!g_current) g_current = g_id[i].handle;
        return &g_id[i];
    }
    return NULL;
}
static int16_t set_prop(ident_t *id, int32_t p, int32_t level, const char *v, int len) {
    prop_t *pr = find_prop(id, p);
    for (int i = 0; !pr && i < MAX_PROP; i++) if (!id->props[i].val && !id->props[i].synced) pr = &id->props[i];
    if (!pr) return ERR_OUT_OF_SPACE;
    free(pr->val);
    pr->val = malloc(len + 1); memcpy(pr->val, v, len); pr->val[len] = 0;
    pr->id = p; pr->level = level;
    return 0;
}

/* The action sender handed to the UI with Prepare: the dialog's result arrives here. */
static void send_action(void *ec, TA_Option *o, int8_t terminate) {
    dialog_t *d = ec;
    if (!d || !o) return;
    if (o->kind == OPT_RESULT && o->type == TYPE_BOOL) d->result = o->v.b != 0;
    if (terminate) d->terminated = 1;
}

/* Shows a dialog through the context's UI handler; with no handler for it the service goes on without UI. */
static int16_t run_dialog(ctx_t *c, int32_t mode) {
    if (!c->handler) return 0;
    dialog_t d = { 0, 0 };
    TA_Context tc = { c->handle };
    TA_Option o;
    memset(&o, 0, sizeof o);
    o.kind = OPT_NONE; o.type = TYPE_PTR; o.v.p = (void *)send_action;
    int16_t r = c->handler(&tc, &d, EV_PREPARE, &o);
    if (r == ERR_NO_ENTRY) return 0;
    if (r < 0) return r;
    memset(&o, 0, sizeof o);
    o.kind = OPT_MODE; o.type = TYPE_SINT32; o.v.i = mode;
    r = c->handler(&tc, &d, EV_SET_OPTION, &o);
    if (r >= 0) r = c->handler(&tc, &d, EV_SHOW, NULL);
    int16_t e = c->handler(&tc, &d, EV_END, NULL);
    if (r < 0) return r;
    if (e < 0) return e;
    return d.result ? 0 : ERR_CANCELED_BY_USER;
}

int16_t C_TA_Initialize(event_fn handler, TA_Context *out) {
    if (!out) return ERR_PARAMETER;
    for (int i = 0; i < MAX_CTX; i++) if (!g_ctx[i].handle) {
        if (!g_current) {
            const char *user = getenv("USER");
            if (!add_id(user && *user ? user : "user")) return ERR_OUT_OF_SPACE;
        }
        g_ctx[i].handle = g_next_handle++;
        g_ctx[i].handler = handler;
        out->handle = g_ctx[i].handle;
        return 0;
    }
    return ERR_OUT_OF_SPACE;
}

int16_t C_TA_Terminate(TA_Context *c) {
    ctx_t *ctx = find_ctx(c);
    if (!ctx) return ERR_HANDLE_INVALID;
    memset(ctx, 0, sizeof *ctx);
    return 0;
}

int16_t C_TA_Ctx_GetIdentity(TA_Context *c, int32_t choice, TA_Identity *out) {
    if (!find_ctx(c)) return ERR_HANDLE_INVALID;
    if (choice != CHOICE_CURRENT || !out) return ERR_PARAMETER;
    if (!find_id(g_current)) return ERR_NO_ENTRY;
    out->handle = g_current;
    return 0;
}

int16_t C_TA_CreateIdentity(TA_Context *c, const char *name, TA_Identity *out) {
    ctx_t *ctx = find_ctx(c);
    if (!ctx) return ERR_HANDLE_INVALID;
    if (!name || !*name || !out) return ERR_PARAMETER;
    for (int i = 0; i < MAX_ID; i++) if (g_id[i].handle && !strcmp(g_id[i].name, name)) return ERR_ALREADY_EXISTS;
    int16_t r = run_dialog(ctx, MODE_ENROLL);
    if (r < 0) return r;
    ident_t *id = add_id(name);
    if (!id) return ERR_OUT_OF_SPACE;
    out->handle = id->handle;
    return 0;
}

int16_t C_TA_Id_Delete(TA_Identity *i) {
    ident_t *id = i ? find_id(i->handle) : NULL;
    if (!id) return ERR_HANDLE_INVALID;
    uint32_t h = id->handle;
    clear_id(id);
    if (g_current == h) {
        g_current = 0;
        for (int k = 0; k < MAX_ID && !g_current; k++) g_current = g_id[k].handle;
    }
    return 0;
}

int16_t C_TA_Id_SetProperty(TA_Identity *i, int32_t level, int32_t p, const void *value, int32_t size) {
    ident_t *id = i ? find_id(i->handle) : NULL;
    if (!id) return ERR_HANDLE_INVALID;
    if (size < 0 || (!value && size)) return ERR_PARAMETER;
    return set_prop(id, p, level, value, size);
}

int16_t C_TA_Id_GetProperty(TA_Identity *i, int32_t p, char *buf, int32_t *size) {
    ident_t *id = i ? find_id(i->handle) : NULL;
    if (!id) return ERR_HANDLE_INVALID;
    if (!size) return ERR_PARAMETER;
    prop_t *pr = find_prop(id, p);
    if (!pr || !pr->val) return ERR_NO_ENTRY;
    int32_t len = (int32_t)strlen(pr->val);
    if ((!buf && len) || *size < len) { *size = len; return ERR_BUFFER_TOO_SMALL; }
    memcpy(buf, pr->val, len);
    *size = len;
    return 0;
}

int16_t C_TA_Id_DeleteProperty(TA_Identity *i, int32_t p) {
    ident_t *id = i ? find_id(i->handle) : NULL;
    if (!id) return ERR_HANDLE_INVALID;
    prop_t *pr = find_prop(id, p);
    if (!pr || !pr->val) return ERR_NO_ENTRY;
    free(pr->val); pr->val = NULL;
    if (!pr->synced) clear_prop(pr);
    return 0;
}

/* Sync: a session per identity; Analyze lists its properties against the last synchronized copies. */
static sess_t *find_sess(uint32_t h) {
    for (int i = 0; h && i < MAX_SESS; i++) if (g_sess[i].handle == h) return &g_sess[i];
    return NULL;
}
static void free_arr(TA_SyncObjArray *a) { if (a) { free(a->objs); free(a->infos); free(a); } }

int16_t C_TA_Sync_Open(TA_Identity *i, sync_fn cb, void *key, uint32_t *session) {
    if (!i || !find_id(i->handle)) return ERR_HANDLE_INVALID;
    if (!session) return ERR_PARAMETER;
    for (int k = 0; k < MAX_SESS; k++) if (!g_sess[k].handle) {
        g_sess[k].handle = g_next_handle++;
        g_sess[k].ident = i->handle; g_sess[k].cb = cb; g_sess[k].key = key; g_sess[k].arr = NULL;
        *session = g_sess[k].handle;
        return 0;
    }
    return ERR_OUT_OF_SPACE;
}

int16_t C_TA_Sync_Analyze(uint32_t session, TA_SyncObjArray **out, uint32_t cls) {
    sess_t *s = find_sess(session);
    ident_t *id = s ? find_id(s->ident) : NULL;
    if (!id) return ERR_HANDLE_INVALID;
    if (!out || cls > CLASS_ALL) return ERR_PARAMETER;
    TA_SyncObjArray *a = calloc(1, sizeof *a);
    a->objs = calloc(MAX_PROP, sizeof *a->objs);
    a->infos = calloc(2, sizeof *a->infos);
    a->info_count = 2;
    a->infos[0].cls = CLASS_SUMMARY; a->infos[1].cls = CLASS_ALL;
    for (int k = 0; k < MAX_PROP; k++) {
        prop_t *pr = &id->props[k];
        if (!pr->val && !pr->synced) continue;
        TA_SyncObjInfo info = { OBJ_UNCHANGED, 0 };
        if (!pr->synced) info.flags |= FLAG_NEW;
        if (!pr->val) info.flags |= FLAG_MISSING;
        if (info.flags || strcmp(pr->val, pr->synced)) info.state = OBJ_MODIFIED;
        for (uint32_t c = 0; c < 2; c++) {
            if (c == CLASS_ALL && cls != CLASS_ALL) break;
            a->infos[c].count++;
            a->infos[c].changed += info.state == OBJ_MODIFIED;
            a->infos[c].added += (info.flags & FLAG_NEW) != 0;
            a->infos[c].missing += (info.flags & FLAG_MISSING) != 0;
        }
        if (cls == CLASS_ALL) { a->objs[a->count].id = pr->id; a->objs[a->count].client = info; a->count++; }
    }
    free_arr(s->arr);
    s->arr = a;
    *out = a;
    return 0;
}

int16_t C_TA_Sync_Synchronize(uint32_t session, TA_SyncObjArray *a) {
    sess_t *s = find_sess(session);
    ident_t *id = s ? find_id(s->ident) : NULL;
    if (!id) return ERR_HANDLE_INVALID;
    if (!a || a != s->arr) return ERR_PARAMETER;
    int done = 0, failed = 0;
    for (uint32_t k = 0; k < a->count; k++) {
        TA_SyncObj *o = &a->objs[k];
        prop_t *pr = find_prop(id, o->id);
        if (!pr || o->client.state != OBJ_MODIFIED) continue;
        if (s->cb && !s->cb(CB_OBJECT, o, s->key)) { o->client.state = OBJ_FAILED; failed++; continue; }
        free(pr->synced);
        pr->synced = pr->val ? dup_str(pr->val) : NULL;
        if (!pr->val) clear_prop(pr);
        o->client.state = OBJ_UNCHANGED; o->client.flags = 0;
        done++;
    }
    if (s->cb) s->cb(CB_DONE, (void *)(intptr_t)failed, s->key);
    return failed ? ERR_SYNC_PARTIAL : (int16_t)done;
}

int16_t C_TA_Sync_Free(uint32_t session, TA_SyncObjArray *a) {
    sess_t *s = find_sess(session);
    if (!s) return ERR_HANDLE_INVALID;
    if (a && a != s->arr) return ERR_PARAMETER;
    free_arr(s->arr);
    memset(s, 0, sizeof *s);
    return 0;
}
