/*
 * Tests the managed wrapper around the native TrueAPI library: dialog events reaching a managed
 * handler, UI actions coming back through the native action pointer, native option structs read
 * back into managed values, and UTF-8 strings and error codes. DialogFactory creates one
 * DialogHandler for each dialog the library opens and keeps the newest one in Last, so a test can
 * inspect it after the call that raised the events. Each test registers its factory on the api's
 * context and finishes it in a finally block. All the tests that use the shared library belong to
 * one xUnit collection, so they never run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using TrueAPIAdapter;
using TrueAPIAdapter.Events;
using TrueAPIPrivateAdapter;
using Xunit;
using Native = TrueAPIAdapter.NativeAPI;

[Collection("TA-SharedLib")]
public class TrueAPIAdapterTests
{
    /// <summary>
    /// Each CreateHandler call overwrites Last, so a test sees only the newest dialog; Intercept is
    /// the value InterceptsActions reports back to the base factory.
    /// </summary>
    class DialogFactory : HandlerFactory
    {
        public bool Intercept;
        public Action<DialogHandler> OnShow;
        public DialogHandler Last;
        public DialogFactory(TA_Context context) : base(context) { }
        public override Handler CreateHandler(uint contextHandle, IntPtr eventContext, IntPtr fnSendAction)
        {
            return Last = new DialogHandler(this, contextHandle, eventContext, fnSendAction);
        }
        public override bool InterceptsActions() { return Intercept; }
    }

    /// <summary>
    /// Records every event kind in order and keeps the values the tests assert on: the Prepare
    /// pointer, the Set_Option value, and whether the handler was still running at End.
    /// </summary>
    class DialogHandler : Handler
    {
        readonly DialogFactory mFactory;
        public readonly List<TA_Event_Kind> Events = new List<TA_Event_Kind>();
        public object Mode;
        public IntPtr Sender;
        public bool RunningAtEnd;
        public TA_Option Action;
        public DialogHandler(DialogFactory f, uint c, IntPtr ec, IntPtr send) : base(c, ec, send) { mFactory = f; }
        public override void OnEvent(IntPtr eventContext, TA_Event_Kind eventKind, TA_Option option)
        {
            Events.Add(eventKind);
            // Prepare carries the pointer the UI calls to send actions; the second test invokes it
            // as a cdecl function and compares it with DefaultActionPtr.
            if (eventKind == TA_Event_Kind.TA_Event_Ui_Prepare) Sender = option.PtrValue;
            if (eventKind == TA_Event_Kind.TA_Event_Ui_Set_Option) Mode = option.Value;
            // OnShow runs synchronously inside the event and is called without a null check, so
            // every test sets it before it triggers a dialog.
            if (eventKind == TA_Event_Kind.TA_Event_Ui_Show) mFactory.OnShow(this);
            if (eventKind == TA_Event_Kind.TA_Event_Ui_End) RunningAtEnd = IsRunning;
        }
        public override void OnAction(TA_Option option, bool terminate)
        {
            Action = option;
            // The option is stored first and then passed to the base class, so the normal action
            // handling still runs.
            base.OnAction(option, terminate);
        }
    }

    [Fact]
    public unsafe void ServiceDialogReachesHandler()
    {
        using (TAP_TrueAPI api = new TAP_TrueAPI())
        {
            // A factory made earlier for the same context, finished after the new one replaced it.
            DialogFactory replaced = new DialogFactory(api.Context);
            DialogFactory f = new DialogFactory(api.Context);
            replaced.Finish();
            try
            {
                // Answers the dialog with a true Ui_Result and terminate set, which ends it
                // successfully.
                f.OnShow = h => h.OnAction(new TA_Option(TA_Option_Kind.TA_Option_Ui_Result, true), true);
                // Creating an identity is what makes the library open the enrollment dialog; the
                // identity is deleted straight away.
                api.CreateIdentity("dialog-ok").Delete();
                Assert.Equal(new[] { TA_Event_Kind.TA_Event_Ui_Prepare, TA_Event_Kind.TA_Event_Ui_Set_Option,
                    TA_Event_Kind.TA_Event_Ui_Show, TA_Event_Kind.TA_Event_Ui_End }, f.Last.Events.ToArray());
                Assert.Equal(TA_Option_Mode_Kind.TA_Option_Mode_Enroll, f.Last.Mode);
                Assert.Equal(api.Context.RawHandle, f.Last.Context.RawHandle);
                Assert.True(f.Last.RunningAtEnd);
                // Once the dialog has ended, the factory no longer holds any handler.
                Assert.Empty(f.Handlers);

                // An exception thrown from the Show handler comes out of CreateIdentity with the
                // same error code, and the handler is still removed.
                f.OnShow = h => throw new TA_Exception((TA_Error)TA_ErrorKinds.TA_Err_AuthFailed);
                TA_Exception ex = Assert.Throws<TA_Exception>(() => api.CreateIdentity("dialog-fail"));
                Assert.Equal((short)TA_ErrorKinds.TA_Err_AuthFailed, ex.Error.Code);
                Assert.Empty(f.Handlers);

                // Called directly while no handler exists for the given event context, the static
                // entry point returns NoEntry rather than dispatching.
                Native.TA_Context ctx;
                ctx.Handle = api.Context.RawHandle;
                Assert.Equal((short)TA_ErrorKinds.TA_Err_NoEntry,
                    HandlerFactory.GlobalEventHandler(&ctx, (void*)0x1234, Native.TA_Event_Kind.TA_Event_Ui_Show, null));
            }
            finally { f.Finish(); }
        }
    }

    [Fact]
    public unsafe void ActionReachesHandlerThroughGlobalActionHandler()
    {
        using (TAP_TrueAPI api = new TAP_TrueAPI())
        {
            // With Intercept set, the factory tells the library that it handles actions itself.
            DialogFactory f = new DialogFactory(api.Context) { Intercept = true };
            try
            {
                // The dialog's UI answers through the pointer it got with Prepare.
                f.OnShow = h =>
                {
                    // Builds a native bool Ui_Result option and calls the Prepare pointer with the
                    // handler's event context, the way a UI would.
                    Native.tagTA_Option o = new Native.tagTA_Option { Kind = (int)TA_Option_Kind.TA_Option_Ui_Result, Type = (int)TA_Type_Kind.TA_Type_Bool, BoolValue = 1 };
                    ((delegate* unmanaged[Cdecl]<void*, Native.tagTA_Option*, sbyte, void>)h.Sender)((void*)h.EventContext, &o, 1);
                };
                api.CreateIdentity("action-ok").Delete();
                // The pointer the dialog received is the factory's default action entry, and the
                // option arrives unchanged in OnAction.
                Assert.Equal(f.DefaultActionPtr, f.Last.Sender);
                Assert.Equal(TA_Option_Kind.TA_Option_Ui_Result, f.Last.Action.Option);
                Assert.True(f.Last.Action.BoolValue);
            }
            finally { f.Finish(); }
        }
    }

    [Fact]
    public unsafe void NativeOptionsReadBack()
    {
        // 64 bytes is enough for the option struct and for the inline text written at offset 8.
        byte* buf = stackalloc byte[64];
        Native.tagTA_Option* o = (Native.tagTA_Option*)buf;
        // A bool value of 2 still reads as true.
        o->Kind = (int)TA_Option_Kind.TA_Option_Ui_NotAgain; o->Type = (int)TA_Type_Kind.TA_Type_Bool; o->BoolValue = 2;
        Assert.Equal(true, new TA_Option(o).Value);
        // Value is typed by Kind: a Ui_Mode int becomes the mode enum, while a Ui_Active int stays
        // a plain signed int.
        o->Kind = (int)TA_Option_Kind.TA_Option_Ui_Mode; o->Type = (int)TA_Type_Kind.TA_Type_SInt32; o->IntValue = 4;
        Assert.Equal(TA_Option_Mode_Kind.TA_Option_Mode_Enroll, new TA_Option(o).Value);
        // AnyValueAsString turns a feedback code into the name of its enum member.
        o->Kind = (int)TA_Option_Kind.TA_Option_Ui_Feedback; o->IntValue = 13;
        Assert.Equal("TA_Option_Feedback_BadPassword", new TA_Option(o).AnyValueAsString);
        o->Kind = (int)TA_Option_Kind.TA_Option_Ui_Active; o->IntValue = -5;
        Assert.Equal(-5, new TA_Option(o).Value);
        // On 64-bit the value is wider than 32 bits, so a truncated read would fail the assert.
        IntPtr p = IntPtr.Size == 8 ? new IntPtr(0x123456789ABCL) : new IntPtr(0x12345678);
        o->Type = (int)TA_Type_Kind.TA_Type_Ptr; o->PtrValue = p;
        Assert.Equal(p, new TA_Option(o).PtrValue);
        // StrValue reads the zero-terminated UTF-8 text stored from byte 8 of the option.
        byte[] text = Encoding.UTF8.GetBytes("Grüße\0");
        o->Type = (int)TA_Type_Kind.TA_Type_UTF8;
        Marshal.Copy(text, 0, new IntPtr(buf + 8), text.Length);
        Assert.Equal("Grüße", new TA_Option(o).StrValue);
    }

    [Fact]
    public unsafe void TextCrossesAsUtf8AndErrorCodesName()
    {
        TA_String s = new TA_String("Grüße €");
        // The sbyte[] conversion holds exactly the UTF-8 bytes with no terminator; index 2 is the
        // lead byte of "ü", at least 0x80, so it is negative as an sbyte.
        Assert.Equal(Encoding.UTF8.GetByteCount("Grüße €"), ((sbyte[])s).Length);
        Assert.True(((sbyte[])s)[2] < 0);
        Assert.Equal("Grüße €!", (string)(s + "!"));
        // The pointer constructor reads up to the terminator, which is why the source string
        // carries an explicit "\0".
        fixed (sbyte* p = new TA_String("ñ\0").m_TA_String)
            Assert.Equal("ñ", new TA_String(p).ToString());

        short code = (short)TA_ErrorKinds.TA_Err_NoEntry;
        // A known code converts to its enum name, which is also the exception's message; an
        // unknown code such as -50 converts to null.
        Assert.Equal("TA_Err_NoEntry", (string)new TA_Error(ref code));
        Assert.Equal("TA_Err_NoEntry", new TA_Exception(code).Message);
        code = -50;
        Assert.Null((string)new TA_Error(ref code));
    }
}
