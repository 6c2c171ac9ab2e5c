/*
 * Connects the rest of the program to two back ends. The credential service's current identity
 * holds the registration details and the enrolled flag as string properties. A BioLayer store
 * holds web shortcuts, per-finger quick launches, site accounts and per-site login types.
 * Application shortcuts the user adds are serialized to an XML file, and the avatar to a PNG, both
 * in the user's app data folder. Most changes to the store read a whole list, edit it in memory
 * and write it back in one call. Accounts are addressed by small per-process integer ids built
 * from domain and account name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;

using BioLayerAdapter;
using TrueAPIAdapter;
using TrueAPIPrivateAdapter;

using TrueSuite.Dialogs;
using TrueSuite.Properties;
using TrueSuite.Util;

using HandFinger = TrueSuite.Controls.Hand.FingerType;
using SlotFinger = BioLayerAdapter.FingerType;

namespace TrueSuite.Data
{
    /// <summary>
    /// The program's way to the credential service and to the user's store. The identity, its
    /// registration details and the enrolled flag are properties of the service's current
    /// identity; web accounts (cards), shortcuts, finger macros and per-site logon settings live
    /// in the BioLayer store, the same store that profile export and import read and write.
    /// </summary>
    public class TrueAPI
    {
        #region Types

        /// <summary>
        /// Mirrors the raw number the store reports for its one-time password setup; OTPType casts
        /// it without checking, so an unlisted number comes through as an unnamed value of this
        /// enum.
        /// </summary>
        public enum UseOTPType : uint
        {
            None = 0,
            VIP = 1
        }

        /// <summary>
        /// Logon settings of a site, kept as bits of the site's login type. All clear is the
        /// default: the site is logged on to, with authentication.
        /// </summary>
        [Flags]
        internal enum SiteFlag : uint
        {
            /// <summary>
            /// SetSiteFlag sets or clears one bit at a time, so these values combine freely in the
            /// stored login type.
            /// </summary>
            AuthenticationSuppressed = 0x1,
            VIPSuppressed = 0x2,
            AuthenticationBypassed = 0x4
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Both files sit under Settings.Default.UserAppDataPath, and their paths are rebuilt on
        /// each use, so a change of that setting applies at once.
        /// </summary>
        private const string UserShortcutsFileName = "UserShortcuts.xml";
        private const string AvatarFileName = "Avatar.png";

        /// <summary>
        /// Assigned only in the constructor; if opening the service throws, the object is never
        /// built.
        /// </summary>
        private readonly TAP_TrueAPI _api;
        /// <summary>
        /// One store handle for all instance calls; the static OTPType property makes its own.
        /// </summary>
        private readonly BioLayer _bioLayer = new BioLayer();
        /// <summary>
        /// In-memory copy of the finger quick launches, one pair per address and single finger.
        /// LoadMacros fills it and CreateMacro and DeleteMacro keep it in step, so store changes
        /// made elsewhere show here only after LoadMacros.
        /// </summary>
        private readonly List<KeyValuePair<string, HandFinger>> _macros = new List<KeyValuePair<string, HandFinger>>();
        /// <summary>
        /// Cache for AvatarImage; null means not loaded or no picture, so a missing file is looked
        /// for again on every get.
        /// </summary>
        private ImageSource _avatarImage;

        // Card ids are handed out per site and account for the life of the process, so the same
        // account has the same id in every item of a site.
        private static readonly Dictionary<string, int> _cardIds = new Dictionary<string, int>();

        /// <summary>
        /// Paired by index with _slots: entry i here matches entry i there, which is how ToSlot and
        /// LoadMacros translate between hand fingers and store slots. Example: RightIndex is index
        /// 6 and maps to FINGER_RIGHT_SLOT1.
        /// </summary>
        private static readonly HandFinger[] _fingers =
        {
            HandFinger.LeftThumb, HandFinger.LeftIndex, HandFinger.LeftMiddle, HandFinger.LeftRing, HandFinger.LeftPinky,
            HandFinger.RightThumb, HandFinger.RightIndex, HandFinger.RightMiddle, HandFinger.RightRing, HandFinger.RightPinky
        };

        /// <summary>
        /// Reordering either array breaks the finger-to-slot mapping, since nothing else links the
        /// two.
        /// </summary>
        private static readonly SlotFinger[] _slots =
        {
            SlotFinger.FINGER_LEFT_SLOT0, SlotFinger.FINGER_LEFT_SLOT1, SlotFinger.FINGER_LEFT_SLOT2, SlotFinger.FINGER_LEFT_SLOT3, SlotFinger.FINGER_LEFT_SLOT4,
            SlotFinger.FINGER_RIGHT_SLOT0, SlotFinger.FINGER_RIGHT_SLOT1, SlotFinger.FINGER_RIGHT_SLOT2, SlotFinger.FINGER_RIGHT_SLOT3, SlotFinger.FINGER_RIGHT_SLOT4
        };

        #endregion

        /// <summary>
        /// Opens the credential service and reads the finger macros. Throws
        /// TrueAPIInitFailedException when the service cannot be opened or has no current identity.
        /// </summary>
        public TrueAPI()
        {
            // Creating the service and reading its identity both sit inside the try, so a failure
            // of either is logged as fatal and surfaces only as TrueAPIInitFailedException, with
            // the original exception kept in the log.
            try
            {
                _api = new TAP_TrueAPI();
                // The service must have a current identity; everything the program keeps in it
                // is a property of that identity.
                TA_Identity identity = _api.CurrentIdentity;
            }
            catch (Exception e)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Fatal, "TrueAPI", "TrueAPI()", e);
                throw new TrueAPIInitFailedException();
            }

            // Runs only once the service opened; a store that yields no quick launches just leaves
            // the macro list empty.
            LoadMacros();
        }

        #region Identity and registration

        /// <summary>
        /// A property of the current identity; empty when it is not set.
        /// </summary>
        public string GetIdentityProperty(TA_Identity_Property property)
        {
            try
            {
                // A null property becomes empty, so callers can compare with "1" or test
                // IsNullOrEmpty without a null check.
                return _api.CurrentIdentity.GetProperty(property) ?? string.Empty;
            }
            catch (Exception e)
            {
                // Failures are logged at trace level and read as empty, so to callers an unset
                // property and an unreadable one look the same.
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "GetIdentityProperty(" + property + "): " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes through a TAP_Identity wrapped around the current identity; null is stored as
        /// empty. Any exception is logged and gives false instead of propagating.
        /// </summary>
        public bool SetIdentityProperty(TA_Identity_Property property, string value)
        {
            try
            {
                new TAP_Identity(_api.CurrentIdentity).SetProperty(property, value ?? string.Empty);
                return true;
            }
            catch (Exception e)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "TrueAPI", "SetIdentityProperty(" + property + ")", e);
                return false;
            }
        }

        /// <summary>
        /// Subscription choices use the same "1"/"0" encoding as the enrolled flag.
        /// </summary>
        public bool SetSubscriptionProperty(TA_Identity_Property property, bool subscribe)
        {
            return SetIdentityProperty(property, subscribe ? "1" : "0");
        }

        /// <summary>
        /// Hands the registration details kept with the identity to the data layer, which sends
        /// them on. A registration needs a name and an email address.
        /// </summary>
        public bool SubmitRegistration()
        {
            // Both fields are read back from the identity, so they must have been saved with
            // SetIdentityProperty before this call; if either is empty nothing is sent.
            if (string.IsNullOrEmpty(GetIdentityProperty(TA_Identity_Property.TA_Id_FullName)) ||
                string.IsNullOrEmpty(GetIdentityProperty(TA_Identity_Property.TA_Id_Email)))
            {
                return false;
            }

            try
            {
                // Only the success code counts; any other return value or an exception gives
                // false.
                return BioLayConvert.SubmitRegistration() == (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_FUNCTION_SUCCESS;
            }
            catch (Exception e)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "TrueAPI", "SubmitRegistration()", e);
                return false;
            }
        }

        #endregion

        #region Authentication

        /// <summary>
        /// Whether the current identity has finished its first enrollment.
        /// </summary>
        public bool GetUserEnrolledFlag()
        {
            // Anything other than exactly "1", empty included, reads as not enrolled.
            return GetIdentityProperty(TA_Identity_Property.TA_Id_User_Enrolled) == "1";
        }

        public void SetUserEnrolledFlag(bool enrolled)
        {
            SetIdentityProperty(TA_Identity_Property.TA_Id_User_Enrolled, enrolled ? "1" : "0");
        }

        /// <summary>
        /// The user proves who he is before passwords are shown or printed: the identity's
        /// password is asked for and checked. False when it is not given.
        /// </summary>
        public bool GetAuthentication()
        {
            // Both a cancel (0) and a failure (-1) give false here; only GetSOAuthentication keeps
            // them apart.
            return VerifyUser() == 1;
        }

        /// <summary>
        /// The authentication at start: 1 when the user is verified, 0 when the user cancels, -1
        /// when the check could not be made (the caller then asks again).
        /// </summary>
        public int GetSOAuthentication()
        {
            return VerifyUser();
        }

        /// <summary>
        /// Returns 1 when the password dialog closes with a true result, 0 when it closes any other
        /// way, and -1 when reading the identity or showing the dialog throws.
        /// </summary>
        private int VerifyUser()
        {
            try
            {
                // The service must still know the user.
                TA_Identity identity = _api.CurrentIdentity;

                // The dialog is put in verify mode: the create-password part is off, its title
                // line shows the verify prompt, and the window title is blank.
                Password passwordDialog = new Password();
                passwordDialog.ShowCreatePassword = false;
                passwordDialog._PasswrodTitle.Visibility = Visibility.Visible;
                passwordDialog._PasswrodTitle.Text = Resources.txtVerifyPassword;
                passwordDialog.Title = "";
                // WPF throws when Owner is set to a window that has not been shown, so the owner
                // is set only when a loaded main window exists; otherwise the dialog shows on its
                // own.
                if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                {
                    passwordDialog.Owner = Application.Current.MainWindow;
                }
                bool? result = passwordDialog.ShowDialog();
                // A null result from ShowDialog counts as a cancel.
                return (result == true) ? 1 : 0;
            }
            catch (Exception e)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "TrueAPI", "VerifyUser()", e);
                return -1;
            }
        }

        #endregion

        #region Domains and OTP

        /// <summary>
        /// The registrable domain of an address ("www.example.co.uk" gives "example.co.uk"), or
        /// empty.
        /// </summary>
        public string GetTopLevelDomain(string url)
        {
            string topLevelDomain = string.Empty;
            // Empty or null addresses never reach the store, and a failed lookup also gives empty.
            if (string.IsNullOrEmpty(url) || !_bioLayer.GetTLD(url, ref topLevelDomain))
            {
                return string.Empty;
            }
            return topLevelDomain ?? string.Empty;
        }

        /// <summary>
        /// Only the address side is reduced to its registrable domain, so the second argument is
        /// expected to be a domain already, not an address. The comparison ignores case.
        /// </summary>
        public bool CheckIsSameWebsite(string url, string topLevelDomain)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(topLevelDomain))
            {
                return false;
            }
            return string.Equals(GetTopLevelDomain(url), topLevelDomain, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The kind of one-time password the store is set up for.
        /// </summary>
        public static UseOTPType OTPType
        {
            get
            {
                // A fresh store handle is made because the property is static; if the read fails
                // the zero start value stays and reads as None.
                uint otpType = 0;
                new BioLayer().GetOTPType(ref otpType);
                return (UseOTPType)otpType;
            }
        }

        #endregion

        #region Avatar

        /// <summary>
        /// The user's picture, kept beside the user's program data.
        /// </summary>
        public ImageSource AvatarImage
        {
            get
            {
                // Loaded on first read; if the file is missing or cannot be read the result stays
                // null and the file is tried again on the next get.
                if (_avatarImage == null)
                {
                    string fileName = Path.Combine(Settings.Default.UserAppDataPath, AvatarFileName);
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            _avatarImage = ShortcutItem.LoadImageFile(fileName);
                        }
                        catch (Exception e)
                        {
                            LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "TrueAPI", "AvatarImage", e);
                        }
                    }
                }
                return _avatarImage;
            }
            set
            {
                // The cache takes the new value before the file is written, so a failed write is
                // only logged and the picture still shows for this run.
                _avatarImage = value;
                string fileName = Path.Combine(Settings.Default.UserAppDataPath, AvatarFileName);
                try
                {
                    // Anything that is not a BitmapSource, null included, deletes the stored file,
                    // so the picture is gone in later runs too.
                    BitmapSource source = value as BitmapSource;
                    if (source == null)
                    {
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                        return;
                    }
                    // Always saved as a single-frame PNG whatever the source format;
                    // FileMode.Create overwrites the earlier picture.
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(source));
                    using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        encoder.Save(stream);
                    }
                }
                catch (Exception e)
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "TrueAPI", "AvatarImage", e);
                }
            }
        }

        #endregion

        #region Macros

        /// <summary>
        /// The shortcuts on fingers: each pair is a shortcut address and one finger it is on.
        /// </summary>
        public List<KeyValuePair<string, HandFinger>> Macros
        {
            // The live list is returned, not a copy, so callers that edit it change the macro
            // state this class relies on.
            get { return _macros; }
        }

        /// <summary>
        /// Reads the quick launches of every finger from the store.
        /// </summary>
        public void LoadMacros()
        {
            // Rebuilt from scratch. A slot whose read fails adds nothing, and quick launches
            // without an address are skipped. An address on two fingers gives two pairs.
            _macros.Clear();
            for (int i = 0; i < _slots.Length; i++)
            {
                List<WEBQL> quickLaunches = new List<WEBQL>();
                if (_bioLayer.GetQL(_slots[i], ref quickLaunches))
                {
                    foreach (WEBQL quickLaunch in quickLaunches)
                    {
                        if (!string.IsNullOrEmpty(quickLaunch.Url))
                        {
                            _macros.Add(new KeyValuePair<string, HandFinger>(quickLaunch.Url, _fingers[i]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The fingers an address is on, as finger bits.
        /// </summary>
        public HandFinger MacroFinger(string uri)
        {
            // ORs each finger the address is on into the result, with an exact, case-sensitive
            // match on the address string; an address on no finger keeps the Invalid start value.
            // Example: on LeftIndex and RightThumb it gives LeftIndex | RightThumb.
            HandFinger fingers = HandFinger.Invalid;
            foreach (KeyValuePair<string, HandFinger> macro in _macros)
            {
                if (macro.Key == uri)
                {
                    fingers |= macro.Value;
                }
            }
            return fingers;
        }

        /// <summary>
        /// Puts a shortcut on a finger.
        /// </summary>
        public bool CreateMacro(HandFinger finger, ShortcutItem item)
        {
            // An address is required; the key is Uri.ToString(), the same form MacroFinger and
            // DeleteMacro compare against.
            if (item == null || item.Uri == null)
            {
                return false;
            }
            string key = item.Uri.ToString();
            bool stored = true;
            // A combined finger value is split into single fingers, and each slot is read,
            // extended and written back on its own. The result is false if any write failed, but
            // the other slots are still written.
            foreach (HandFinger single in SingleFingers(finger))
            {
                SlotFinger slot = ToSlot(single);
                List<WEBQL> quickLaunches = ReadQuickLaunches(slot);
                // A slot that already holds the address is not written again, so repeating the
                // call adds no duplicates. The quick launch logs on at the item's login address
                // when it has one.
                if (!quickLaunches.Any(q => q.Url == key))
                {
                    quickLaunches.Add(new WEBQL { Url = key, FullAddr = item.LoginUriString ?? key });
                    stored &= _bioLayer.SetQL(slot, quickLaunches);
                }
                // The in-memory pair is added whatever the store write returned; LoadMacros brings
                // it back in line with the store.
                if (!_macros.Any(m => m.Key == key && m.Value == single))
                {
                    _macros.Add(new KeyValuePair<string, HandFinger>(key, single));
                }
            }
            return stored;
        }

        /// <summary>
        /// Takes a shortcut off a finger.
        /// </summary>
        public bool DeleteMacro(HandFinger finger, Uri uri)
        {
            if (uri == null)
            {
                return false;
            }
            string key = uri.ToString();
            bool stored = true;
            foreach (HandFinger single in SingleFingers(finger))
            {
                SlotFinger slot = ToSlot(single);
                List<WEBQL> quickLaunches = ReadQuickLaunches(slot);
                // A slot is written back only when something was removed, so fingers that never
                // held the address cost one read and no write.
                if (quickLaunches.RemoveAll(q => q.Url == key) > 0)
                {
                    stored &= _bioLayer.SetQL(slot, quickLaunches);
                }
                // The in-memory pair goes for every named finger, whether or not its slot held the
                // address.
                _macros.RemoveAll(m => m.Key == key && m.Value == single);
            }
            return stored;
        }

        /// <summary>
        /// Makes the finger macros of an address log on where the given account logs on.
        /// </summary>
        public bool UpdateMacro(Uri uri, int cardId)
        {
            // Only the login address (FullAddr) of matching quick launches changes. The key
            // address stays the same, so MacroFinger results are unaffected.
            if (uri == null)
            {
                return false;
            }
            string key = uri.ToString();
            bool stored = true;
            // Every slot is scanned, because the store, not _macros, is the source here.
            foreach (SlotFinger slot in _slots)
            {
                List<WEBQL> quickLaunches = ReadQuickLaunches(slot);
                bool changed = false;
                foreach (WEBQL quickLaunch in quickLaunches.Where(q => q.Url == key))
                {
                    // The account is looked up first under the domain of the quick launch's own
                    // login address, then under the domain of the key address, since the two can
                    // differ. Card ids depend on the domain, so one id can name different accounts
                    // under the two domains.
                    WEBProfile card = FindCard(GetTopLevelDomain(quickLaunch.FullAddr), cardId) ?? FindCard(GetTopLevelDomain(key), cardId);
                    // Nothing changes when the account is not found, has no login address, or
                    // already matches.
                    if (card != null && !string.IsNullOrEmpty(card.FullAddr) && card.FullAddr != quickLaunch.FullAddr)
                    {
                        quickLaunch.FullAddr = card.FullAddr;
                        changed = true;
                    }
                }
                if (changed)
                {
                    stored &= _bioLayer.SetQL(slot, quickLaunches);
                }
            }
            return stored;
        }

        /// <summary>
        /// A failed read or a null list becomes an empty list, so callers can edit and write back
        /// without checks.
        /// </summary>
        private List<WEBQL> ReadQuickLaunches(SlotFinger slot)
        {
            List<WEBQL> quickLaunches = new List<WEBQL>();
            if (!_bioLayer.GetQL(slot, ref quickLaunches) || quickLaunches == null)
            {
                quickLaunches = new List<WEBQL>();
            }
            return quickLaunches;
        }

        /// <summary>
        /// Yields each of the ten fingers whose bits are all set in the value, in _fingers order.
        /// Example: LeftIndex | RightRing yields LeftIndex, then RightRing.
        /// </summary>
        private static IEnumerable<HandFinger> SingleFingers(HandFinger fingers)
        {
            return _fingers.Where(f => (fingers & f) == f);
        }

        /// <summary>
        /// Matches single fingers only; Invalid or a combined value is not in _fingers and gives
        /// FINGER_UNKNOWN.
        /// </summary>
        private static SlotFinger ToSlot(HandFinger finger)
        {
            int index = Array.IndexOf(_fingers, finger);
            return (index >= 0) ? _slots[index] : SlotFinger.FINGER_UNKNOWN;
        }

        #endregion

        #region Shortcuts

        /// <summary>
        /// Adds the stored web sites and the applications the user added to the list.
        /// </summary>
        public void LoadShortcuts(ShortcutItemList list)
        {
            // Sites known only through their accounts are given shortcuts first, so they are in
            // the store before the visible list is read.
            AddProfileShortcuts();

            // Store sites go in before user applications, and an item equal to one already listed
            // is skipped.
            foreach (ShortcutItem item in ReadVisibleWebShortcuts())
            {
                if (!list.Any(i => i.Equals(item)))
                {
                    list.Add(item);
                }
            }

            // User shortcuts are always shown as applications: the thumbnail folder is the
            // target's local path with no file name, and their fingers are ORed with those found
            // for the address.
            foreach (ShortcutItem item in ReadUserShortcuts())
            {
                if (item.Uri != null && !list.Any(i => i.Equals(item)))
                {
                    item.Kind = ShortcutKind.Application;
                    item.ThumbnailFileName = null;
                    item.ThumbnailPath = item.Uri.LocalPath;
                    item.MacroFinger |= MacroFinger(item.UriString);
                    list.Add(item);
                }
            }
        }

        /// <summary>
        /// Brings the web sites of the list in line with the store: new sites (a login saved by
        /// the browser among them) are added, hidden or removed ones leave, the others are
        /// refreshed.
        /// </summary>
        public void RescanShortcuts(ShortcutItemList list)
        {
            // Macros are reloaded before items are refreshed, so the finger values set at the end
            // match the store.
            AddProfileShortcuts();
            LoadMacros();

            List<ShortcutItem> stored = ReadVisibleWebShortcuts();
            // Only web items are matched here; application, action and folder items keep
            // everything but their finger value.
            List<ShortcutItem> listed = list.Where(i => IsWebKind(i.Kind)).ToList();

            // Items are matched by UniqueID, and a listed web item with no visible stored match is
            // removed. Looping over the copy in listed lets list change inside the loop.
            foreach (ShortcutItem item in listed)
            {
                ShortcutItem current = stored.FirstOrDefault(s => s.UniqueID == item.UniqueID);
                if (current == null)
                {
                    list.Remove(item);
                    continue;
                }
                item.Title = current.Title;
                item.Kind = current.Kind;
                item.Uri = current.Uri;
                item.LoginUri = current.LoginUri;
                item.RegionLocked = current.RegionLocked;
                item.Ratio = current.Ratio;
                item.Preloaded = current.Preloaded;
                item.IconType = current.IconType;
                // The two thumbnail fields are copied together, and only when either differs, so
                // an unchanged icon is not reassigned.
                if (item.ThumbnailPath != current.ThumbnailPath || item.ThumbnailFileName != current.ThumbnailFileName)
                {
                    item.ThumbnailPath = current.ThumbnailPath;
                    item.ThumbnailFileName = current.ThumbnailFileName;
                }
            }

            // Stored sites whose id is not among the listed web items are appended; this is how
            // sites added elsewhere appear.
            foreach (ShortcutItem item in stored)
            {
                if (!listed.Any(i => i.UniqueID == item.UniqueID))
                {
                    list.Add(item);
                }
            }

            // Assigned, not ORed, so a finger removed in the store clears from the item; items
            // without an address keep their value.
            foreach (ShortcutItem item in list)
            {
                if (item.Uri != null)
                {
                    item.MacroFinger = MacroFinger(item.Uri.ToString());
                }
            }
        }

        /// <summary>
        /// Merges a site from the shared shortcut file into the store: a known site (same id)
        /// takes the file's address, title and icon, a new one is added unless the user hid it.
        /// </summary>
        public void ReconcileShortcut(ShortcutItem item)
        {
            // An item without address or id cannot be matched and is ignored.
            if (item == null || item.Uri == null || string.IsNullOrEmpty(item.UniqueID))
            {
                return;
            }

            List<WEBShortcut> shortcuts = ReadWebShortcuts();
            // Matched by id alone, ignoring case; unlike FindWebShortcut, there is no fallback to
            // the address.
            WEBShortcut existing = shortcuts.FirstOrDefault(s => string.Equals(s.Guid, item.UniqueID, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                existing.Url = item.UriString;
                existing.FullAddr = item.LoginUriString ?? item.UriString;
                existing.Tip = item.Title ?? existing.Tip;
                existing.IsLocalize = item.RegionLocked ? 1 : 0;
                existing.Ratio = (uint)item.Ratio;
                // The file's icon replaces the stored one only when that file exists on disk;
                // otherwise the current icon stays.
                string iconRef = IconRefOf(item);
                if (!string.IsNullOrEmpty(iconRef) && File.Exists(iconRef))
                {
                    existing.IconRef = iconRef;
                }
            }
            else
            {
                // A new site the user hid earlier stays out, so hiding survives later merges of
                // the shared file.
                if (IsIgnored(item.UniqueID))
                {
                    return;
                }
                WEBShortcut shortcut = ToWebShortcut(item);
                // Sites from the file are marked preloaded, which FromWebShortcut shows as a
                // predefined icon.
                shortcut.IsPreloaded = 1;
                shortcuts.Add(shortcut);
            }
            // Written even when nothing changed; the whole list goes back in one call.
            _bioLayer.SetShortcuts(shortcuts);
        }

        /// <summary>
        /// Stores a new shortcut: a web site in the store, an application in the user's own
        /// shortcut file.
        /// </summary>
        public bool AddShortcut(ShortcutItem item)
        {
            if (item == null || item.Uri == null)
            {
                return false;
            }
            // The new id is written into the item itself, so later updates and deletes find the
            // stored entry.
            if (string.IsNullOrEmpty(item.UniqueID))
            {
                item.UniqueID = Guid.NewGuid().ToString();
            }

            if (IsWebKind(item.Kind))
            {
                List<WEBShortcut> shortcuts = ReadWebShortcuts();
                // Any earlier entry with the same id is dropped first, so adding twice replaces
                // rather than duplicates.
                shortcuts.RemoveAll(s => string.Equals(s.Guid, item.UniqueID, StringComparison.OrdinalIgnoreCase));
                shortcuts.Add(ToWebShortcut(item));
                return _bioLayer.SetShortcuts(shortcuts);
            }

            if (item.Kind == ShortcutKind.Application)
            {
                // Applications go to the XML file under the same replace-by-id rule.
                List<ShortcutItem> userShortcuts = ReadUserShortcuts();
                userShortcuts.RemoveAll(i => i.UniqueID == item.UniqueID);
                userShortcuts.Add(item);
                return WriteUserShortcuts(userShortcuts);
            }

            // Action and folder items are not stored by this method.
            return false;
        }

        /// <summary>
        /// Writes title, category, addresses and icon of a shortcut back to the store.
        /// </summary>
        public bool UpdateShortcut(ShortcutItem item)
        {
            if (item == null)
            {
                return false;
            }

            if (IsWebKind(item.Kind))
            {
                List<WEBShortcut> shortcuts = ReadWebShortcuts();
                // Looked up by id, then by address; an item not found is added instead, which also
                // gives it an id if it lacks one.
                WEBShortcut existing = FindWebShortcut(shortcuts, item);
                if (existing == null)
                {
                    return AddShortcut(item);
                }
                // A null title clears the stored tip, while null addresses keep the stored ones.
                // The kind is cast straight to the store category, and FromWebShortcut casts back,
                // so the two enums share their numbers.
                existing.Tip = item.Title ?? string.Empty;
                existing.CategoryType = (SHORTCUTCATEGORYType)item.Kind;
                existing.Url = item.UriString ?? existing.Url;
                existing.FullAddr = item.LoginUriString ?? existing.FullAddr;
                existing.IsLocalize = item.RegionLocked ? 1 : 0;
                existing.Ratio = (uint)item.Ratio;
                // Unlike ReconcileShortcut, the icon path is taken without checking that the file
                // exists.
                string iconRef = IconRefOf(item);
                if (!string.IsNullOrEmpty(iconRef))
                {
                    existing.IconRef = iconRef;
                }
                return _bioLayer.SetShortcuts(shortcuts);
            }

            if (item.Kind == ShortcutKind.Application)
            {
                List<ShortcutItem> userShortcuts = ReadUserShortcuts();
                int index = userShortcuts.FindIndex(i => i.UniqueID == item.UniqueID);
                // An application not yet in the file is not added here; the call falls through to
                // false.
                if (index >= 0)
                {
                    userShortcuts[index] = item;
                    return WriteUserShortcuts(userShortcuts);
                }
            }

            return false;
        }

        /// <summary>
        /// Takes a shortcut away: a web site is hidden (it stays in the store and in the user's
        /// hidden list, from which a reload of all sites brings it back), an application the
        /// user added is removed. Its finger macros go with it.
        /// </summary>
        public bool DeleteShortcut(ShortcutItem item)
        {
            if (item == null)
            {
                return false;
            }

            bool stored = true;
            if (IsWebKind(item.Kind))
            {
                List<WEBShortcut> shortcuts = ReadWebShortcuts();
                WEBShortcut existing = FindWebShortcut(shortcuts, item);
                if (existing != null)
                {
                    // The site stays in the store marked hidden, and its id joins the user's
                    // hidden list. ReadVisibleWebShortcuts shows hidden sites again unless their
                    // id is in that list, so both steps are needed to keep the site away.
                    existing.IsShowed = 0;
                    stored = _bioLayer.SetShortcuts(shortcuts);
                    // The setting is saved only when the id is new to the list.
                    if (!string.IsNullOrEmpty(existing.Guid) && Settings.Default.WebItemsUserIgnored != null &&
                        !Settings.Default.WebItemsUserIgnored.Contains(existing.Guid))
                    {
                        Settings.Default.WebItemsUserIgnored.Add(existing.Guid);
                        Settings.Default.Save();
                    }
                }
            }
            else if (item.Kind == ShortcutKind.Application)
            {
                List<ShortcutItem> userShortcuts = ReadUserShortcuts();
                // Entries matching either the id or the exact address are removed, so a copy
                // stored under another id goes too.
                if (userShortcuts.RemoveAll(i => i.UniqueID == item.UniqueID || (i.UriString != null && i.UriString == item.UriString)) > 0)
                {
                    stored = WriteUserShortcuts(userShortcuts);
                }
            }

            // Macros for the address are removed from every finger; the result turns false if any
            // store write failed.
            if (item.Uri != null)
            {
                stored &= DeleteMacro(HandFinger.FINGER_ALL_FINGERS, item.Uri);
            }
            return stored;
        }

        private static bool IsWebKind(ShortcutKind kind)
        {
            // Every kind except application, action and folder is treated as a web site, so a new
            // ShortcutKind value counts as web.
            return kind != ShortcutKind.Application && kind != ShortcutKind.Action && kind != ShortcutKind.Folder;
        }

        private List<WEBShortcut> ReadWebShortcuts()
        {
            List<WEBShortcut> shortcuts = new List<WEBShortcut>();
            // A failed read or a null list becomes empty, so callers can edit and write back
            // without checks.
            if (!_bioLayer.GetShortcut(ref shortcuts) || shortcuts == null)
            {
                shortcuts = new List<WEBShortcut>();
            }
            return shortcuts;
        }

        private static WEBShortcut FindWebShortcut(List<WEBShortcut> shortcuts, ShortcutItem item)
        {
            WEBShortcut found = null;
            if (!string.IsNullOrEmpty(item.UniqueID))
            {
                found = shortcuts.FirstOrDefault(s => string.Equals(s.Guid, item.UniqueID, StringComparison.OrdinalIgnoreCase));
            }
            if (found == null && item.UriString != null)
            {
                found = shortcuts.FirstOrDefault(s => string.Equals(s.Url, item.UriString, StringComparison.OrdinalIgnoreCase));
            }
            return found;
        }

        private static bool IsIgnored(string guid)
        {
            return !string.IsNullOrEmpty(guid) && Settings.Default.WebItemsUserIgnored != null && Settings.Default.WebItemsUserIgnored.Contains(guid);
        }

        /// <summary>
        /// The web sites to show. A hidden site that is not in the user's hidden list (the list
        /// is emptied by a reload of all sites) is shown again.
        /// </summary>
        private List<ShortcutItem> ReadVisibleWebShortcuts()
        {
            List<WEBShortcut> shortcuts = ReadWebShortcuts();
            List<ShortcutItem> items = new List<ShortcutItem>();
            bool changed = false;

            foreach (WEBShortcut shortcut in shortcuts)
            {
                // Entries without an id get one and the list is written back, so ids stay stable
                // between calls and RescanShortcuts can match by them.
                if (string.IsNullOrEmpty(shortcut.Guid))
                {
                    shortcut.Guid = Guid.NewGuid().ToString();
                    changed = true;
                }
                // Ignored entries are passed over before the shown flag is touched, so they stay
                // hidden in the store.
                if (IsIgnored(shortcut.Guid))
                {
                    continue;
                }
                if (shortcut.IsShowed == 0)
                {
                    shortcut.IsShowed = 1;
                    changed = true;
                }

                ShortcutItem item = FromWebShortcut(shortcut);
                // Entries whose address does not parse are left out of the result, but they are
                // still written back with the rest.
                if (item != null && !items.Any(i => i.Equals(item)))
                {
                    items.Add(item);
                }
            }

            // One write at the end covers both new ids and restored shown flags.
            if (changed)
            {
                _bioLayer.SetShortcuts(shortcuts);
            }
            return items;
        }

        /// <summary>
        /// Every site that has accounts but no shortcut (a login saved by the browser, or an
        /// imported one) gets a shortcut, so it shows in the list.
        /// </summary>
        private void AddProfileShortcuts()
        {
            List<string> domains = new List<string>();
            // Only sites of the PROFILE_WEB_WITHOUTEXT profile type are considered; a failed
            // domain read adds nothing.
            if (!_bioLayer.GetDomain(ProfileType.PROFILE_WEB_WITHOUTEXT, ref domains) || domains == null)
            {
                return;
            }

            List<WEBShortcut> shortcuts = ReadWebShortcuts();
            bool changed = false;
            foreach (string domain in domains)
            {
                List<WEBProfile> cards = ReadCards(domain);
                if (cards.Count == 0)
                {
                    continue;
                }
                // A site counts as covered when any shortcut's login or main address has the same
                // registrable domain, which costs a store lookup for each shortcut and domain
                // pair.
                if (shortcuts.Any(s => CheckIsSameWebsite(s.FullAddr, domain) || CheckIsSameWebsite(s.Url, domain)))
                {
                    continue;
                }

                string loginAddress = cards.Select(c => c.FullAddr).FirstOrDefault(a => !string.IsNullOrEmpty(a));
                Uri login;
                string siteAddress = "http://" + domain + "/";
                if (loginAddress != null && Uri.TryCreate(loginAddress, UriKind.Absolute, out login))
                {
                    siteAddress = login.GetLeftPart(UriPartial.Authority) + "/";
                }

                WEBShortcut shortcut = new WEBShortcut();
                shortcut.Url = siteAddress;
                shortcut.FullAddr = loginAddress ?? siteAddress;
                // The bare domain becomes the title, since there is nothing better to show.
                shortcut.Tip = domain;
                shortcut.Guid = Guid.NewGuid().ToString();
                shortcut.IsShowed = 1;
                shortcut.IsPreloaded = 0;
                shortcut.IsLocalize = 0;
                shortcut.CategoryType = SHORTCUTCATEGORYType.SHORTCUT_CATEGORY_PERSONAL;
                shortcut.Ratio = 1;
                shortcuts.Add(shortcut);
                changed = true;
            }

            if (changed)
            {
                _bioLayer.SetShortcuts(shortcuts);
            }
        }

        private ShortcutItem FromWebShortcut(WEBShortcut shortcut)
        {
            Uri uri;
            // Returns null when the main address is missing or not absolute; a bad login address
            // falls back to the main one, and an empty tip falls back to the host name.
            if (string.IsNullOrEmpty(shortcut.Url) || !Uri.TryCreate(shortcut.Url, UriKind.Absolute, out uri))
            {
                return null;
            }

            ShortcutItem item = new ShortcutItem();
            item.Uri = uri;
            Uri login;
            item.LoginUri = (!string.IsNullOrEmpty(shortcut.FullAddr) && Uri.TryCreate(shortcut.FullAddr, UriKind.Absolute, out login)) ? login : uri;
            item.Title = string.IsNullOrEmpty(shortcut.Tip) ? uri.Host : shortcut.Tip;
            // The category number is cast straight into ShortcutKind; ToWebShortcut does the
            // reverse cast.
            item.Kind = (ShortcutKind)(uint)shortcut.CategoryType;
            item.RegionLocked = shortcut.IsLocalize != 0;
            item.Preloaded = shortcut.IsPreloaded != 0;
            item.Ratio = (int)shortcut.Ratio;
            item.UniqueID = shortcut.Guid;

            if (!string.IsNullOrEmpty(shortcut.IconRef))
            {
                item.ThumbnailPath = Path.GetDirectoryName(shortcut.IconRef);
                item.ThumbnailFileName = Path.GetFileName(shortcut.IconRef);
                // The icon type is chosen in order. A path inside the favicon folder, case
                // ignored, counts as downloaded. A file directly in the shortcut folder, or any
                // icon of a preloaded site, counts as predefined. Anything else counts as
                // user-selected. Example: a preloaded site whose icon is in the favicon folder is
                // still downloaded.
                if (shortcut.IconRef.ToLower().Contains(CDownloadIconUtilities.GetFaviconPath().ToLower()))
                {
                    item.IconType = ShortcutIconType.DownLoaded;
                }
                else if (string.Equals(item.ThumbnailPath.TrimEnd(Path.DirectorySeparatorChar), Settings.Default.ShortcutPath.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase) ||
                         shortcut.IsPreloaded != 0)
                {
                    item.IconType = ShortcutIconType.PreDefined;
                }
                else
                {
                    item.IconType = ShortcutIconType.UserSelected;
                }
            }
            else
            {
                item.IconType = ShortcutIconType.Default;
            }

            item.MacroFinger = MacroFinger(item.UriString);
            return item;
        }

        /// <summary>
        /// Always marked shown. A negative ratio is stored as 0 because the store field is
        /// unsigned; for example, Ratio -3 stores 0.
        /// </summary>
        private static WEBShortcut ToWebShortcut(ShortcutItem item)
        {
            WEBShortcut shortcut = new WEBShortcut();
            shortcut.Url = item.UriString ?? string.Empty;
            shortcut.FullAddr = item.LoginUriString ?? shortcut.Url;
            shortcut.IconRef = IconRefOf(item) ?? string.Empty;
            shortcut.Tip = item.Title ?? string.Empty;
            shortcut.Guid = item.UniqueID;
            shortcut.IsShowed = 1;
            shortcut.IsPreloaded = item.Preloaded ? 1 : 0;
            shortcut.IsLocalize = item.RegionLocked ? 1 : 0;
            shortcut.CategoryType = (SHORTCUTCATEGORYType)item.Kind;
            shortcut.Ratio = (uint)Math.Max(item.Ratio, 0);
            return shortcut;
        }

        /// <summary>
        /// Null when there is no file name; a name without a folder is returned bare. Example:
        /// "C:\Icons" and "a.png" give "C:\Icons\a.png".
        /// </summary>
        private static string IconRefOf(ShortcutItem item)
        {
            if (string.IsNullOrEmpty(item.ThumbnailFileName))
            {
                return null;
            }
            return string.IsNullOrEmpty(item.ThumbnailPath) ? item.ThumbnailFileName : Path.Combine(item.ThumbnailPath, item.ThumbnailFileName);
        }

        private static string UserShortcutsFile
        {
            get { return Path.Combine(Settings.Default.UserAppDataPath, UserShortcutsFileName); }
        }

        private static List<ShortcutItem> ReadUserShortcuts()
        {
            try
            {
                // A missing or unreadable file gives an empty list, and errors are only logged.
                // With no XmlResolver, external references in the file are not fetched.
                if (File.Exists(UserShortcutsFile))
                {
                    using (FileStream fileStream = new FileStream(UserShortcutsFile, FileMode.Open, FileAccess.Read))
                    {
                        XmlReader reader = new XmlTextReader(fileStream) { XmlResolver = null };
                        XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<ShortcutItem>));
                        return ((ObservableCollection<ShortcutItem>)serializer.Deserialize(reader)).ToList();
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "TrueAPI", "ReadUserShortcuts()", e);
            }
            return new List<ShortcutItem>();
        }

        private static bool WriteUserShortcuts(List<ShortcutItem> items)
        {
            try
            {
                // StreamWriter replaces the whole file with the given list; any exception is
                // logged and gives false.
                using (TextWriter writer = new StreamWriter(UserShortcutsFile))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<ShortcutItem>));
                    serializer.Serialize(writer, new ObservableCollection<ShortcutItem>(items));
                }
                return true;
            }
            catch (Exception e)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "TrueAPI", "WriteUserShortcuts()", e);
                return false;
            }
        }

        #endregion

        #region Cards

        /// <summary>
        /// The login address's domain wins, and the main address is used only when that gives
        /// empty.
        /// </summary>
        private string DomainOf(ShortcutItem item)
        {
            string domain = GetTopLevelDomain(item.LoginUriString);
            if (string.IsNullOrEmpty(domain))
            {
                domain = GetTopLevelDomain(item.UriString);
            }
            return domain;
        }

        private List<WEBProfile> ReadCards(string domain)
        {
            List<WEBProfile> cards = new List<WEBProfile>();
            // An empty domain, a failed read or a null list all give an empty list, so callers
            // only test Count.
            if (string.IsNullOrEmpty(domain) || !_bioLayer.GetProfile(domain, ref cards) || cards == null)
            {
                return new List<WEBProfile>();
            }
            return cards;
        }

        /// <summary>
        /// The key is the lower-cased domain and account joined by a newline, so case differences
        /// map to one id. Ids count up from 1 in order of first sight across all domains and are
        /// not stored. Example: "example.com"/"Ann" first gets 1, "other.org"/"bob" gets 2, and
        /// "EXAMPLE.COM"/"ann" gets 1 again.
        /// </summary>
        private static int CardId(string domain, string account)
        {
            string key = domain.ToLowerInvariant() + "\n" + (account ?? string.Empty).ToLowerInvariant();
            // Locked because the dictionary is static and shared by every instance.
            lock (_cardIds)
            {
                int id;
                if (!_cardIds.TryGetValue(key, out id))
                {
                    id = _cardIds.Count + 1;
                    _cardIds.Add(key, id);
                }
                return id;
            }
        }

        private WEBProfile FindCard(string domain, int cardId)
        {
            if (string.IsNullOrEmpty(domain))
            {
                return null;
            }
            // The account is found by recomputing each one's id, so after a rename the account
            // gets a new id and the old id no longer finds it.
            return ReadCards(domain).FirstOrDefault(c => CardId(domain, c.Account) == cardId);
        }

        internal List<int> GetCardIDs(ShortcutItem item)
        {
            string domain = DomainOf(item);
            // One id per account in store order; empty when the item has no domain or the site has
            // no accounts.
            return ReadCards(domain).Select(c => CardId(domain, c.Account)).ToList();
        }

        /// <summary>
        /// The site's single-sign-on account, or its first account; -1 when it has none.
        /// </summary>
        internal int GetDefaultCardID(ShortcutItem item)
        {
            string domain = DomainOf(item);
            List<WEBProfile> cards = ReadCards(domain);
            if (cards.Count == 0)
            {
                return -1;
            }
            WEBProfile defaultCard = new WEBProfile();
            // The store's single-sign-on account is used only if it is still among the site's
            // accounts, matched by name ignoring case; otherwise the first account is used.
            if (_bioLayer.GetSOAccount(domain, ref defaultCard) && defaultCard != null &&
                cards.Any(c => string.Equals(c.Account, defaultCard.Account, StringComparison.OrdinalIgnoreCase)))
            {
                return CardId(domain, defaultCard.Account);
            }
            return CardId(domain, cards[0].Account);
        }

        internal string GetCardUsername(ShortcutItem item, int cardId)
        {
            WEBProfile card = FindCard(DomainOf(item), cardId);
            // Empty when no account of the site has that id.
            return (card != null) ? card.Account : string.Empty;
        }

        internal string GetCardPassword(ShortcutItem item, int cardId)
        {
            WEBProfile card = FindCard(DomainOf(item), cardId);
            return (card != null) ? card.Password : string.Empty;
        }

        /// <summary>
        /// Stores an account for the item's site and makes it the default. An account of the
        /// same name is updated; the only account of a site is renamed; otherwise a new account
        /// is added. A null password keeps the stored one.
        /// </summary>
        internal bool CreateOrUpdateIdentity(ShortcutItem item, string userName, string password)
        {
            string domain = DomainOf(item);
            if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(userName))
            {
                return false;
            }

            List<WEBProfile> cards = ReadCards(domain);
            WEBProfile card = cards.FirstOrDefault(c => string.Equals(c.Account, userName, StringComparison.OrdinalIgnoreCase));
            // With exactly one account and no name match, that account is renamed instead of a
            // second one being added. Example: a site holding "old@x" given "new@x" ends with one
            // account, "new@x", which gets a new card id.
            if (card == null && cards.Count == 1)
            {
                card = cards[0];
            }
            if (card == null)
            {
                // A new account starts with form id "0", the item's login address or else its main
                // address, a fresh sync id, no OTP and an empty password.
                card = new WEBProfile();
                card.FormId = "0";
                card.FullAddr = item.LoginUriString ?? item.UriString ?? string.Empty;
                card.SyncGuid = Guid.NewGuid().ToString();
                card.OTPType = OTPSTATUSType.NONE_FP_OTP;
                card.Password = string.Empty;
                cards.Add(card);
            }
            card.Account = userName;
            if (password != null)
            {
                card.Password = password;
            }

            // All the site's accounts are written in one call, then the chosen account becomes the
            // single-sign-on one; if the first write fails, the second is not tried.
            if (!_bioLayer.SetProfiles(domain, cards, 1))
            {
                return false;
            }
            return _bioLayer.SetSOAccount(domain, ref card);
        }

        internal bool UpdateCardPassword(ShortcutItem item, int cardId, string password)
        {
            string domain = DomainOf(item);
            List<WEBProfile> cards = ReadCards(domain);
            WEBProfile card = cards.FirstOrDefault(c => CardId(domain, c.Account) == cardId);
            if (card == null)
            {
                return false;
            }
            // A null password is stored as empty here, while CreateOrUpdateIdentity keeps the old
            // password on null.
            card.Password = password ?? string.Empty;
            return KeepCards(domain, cards);
        }

        internal bool DeleteCard(ShortcutItem item, int cardId)
        {
            string domain = DomainOf(item);
            List<WEBProfile> cards = ReadCards(domain);
            // Removes every account with that id; when none matched it returns false without
            // writing.
            if (cards.RemoveAll(c => CardId(domain, c.Account) == cardId) == 0)
            {
                return false;
            }
            return KeepCards(domain, cards);
        }

        internal bool DeleteIdentity(ShortcutItem item)
        {
            string domain = DomainOf(item);
            if (string.IsNullOrEmpty(domain))
            {
                return false;
            }
            // Writing an empty account list removes all of the site's accounts at once.
            return _bioLayer.SetProfiles(domain, new List<WEBProfile>(), 1);
        }

        internal bool ChangeDefaultCard(ShortcutItem item, int cardId)
        {
            string domain = DomainOf(item);
            WEBProfile card = FindCard(domain, cardId);
            if (card == null)
            {
                return false;
            }
            return _bioLayer.SetSOAccount(domain, ref card);
        }

        /// <summary>
        /// Writes a site's accounts back, keeping its single-sign-on account.
        /// </summary>
        private bool KeepCards(string domain, List<WEBProfile> cards)
        {
            // The single-sign-on account is read before the write and set again afterwards only if
            // an account of that name is still listed; deleting it therefore leaves no call to set
            // it again. The result reflects only the account write.
            WEBProfile defaultCard = new WEBProfile();
            bool hasDefault = _bioLayer.GetSOAccount(domain, ref defaultCard);
            if (!_bioLayer.SetProfiles(domain, cards, 1))
            {
                return false;
            }
            if (hasDefault && cards.Any(c => string.Equals(c.Account, defaultCard.Account, StringComparison.OrdinalIgnoreCase)))
            {
                _bioLayer.SetSOAccount(domain, ref defaultCard);
            }
            return true;
        }

        #endregion

        #region Site logon settings

        internal bool GetSiteFlag(ShortcutItem item, SiteFlag flag)
        {
            uint loginType = 0;
            string domain = DomainOf(item);
            // False when the item has no domain or the store has no login type for it, the same as
            // a clear bit.
            if (string.IsNullOrEmpty(domain) || !_bioLayer.GetLoginType(domain, ref loginType))
            {
                return false;
            }
            return (loginType & (uint)flag) != 0;
        }

        internal bool SetSiteFlag(ShortcutItem item, SiteFlag flag, bool value)
        {
            string domain = DomainOf(item);
            // The site entry is created first, since the login type is kept with it.
            if (!EnsureSite(domain))
            {
                return false;
            }
            uint loginType = 0;
            // A failed read leaves 0, so only the given bit ends up set. Example: with 0x1 stored,
            // setting VIPSuppressed gives 0x3; clearing AuthenticationSuppressed after that gives
            // 0x2.
            _bioLayer.GetLoginType(domain, ref loginType);
            loginType = value ? (loginType | (uint)flag) : (loginType & ~(uint)flag);
            return _bioLayer.SetLoginType(domain, loginType);
        }

        internal bool SetAuthenticationDisplay(ShortcutItem item, AuthenticationDisplayType displayType)
        {
            string domain = DomainOf(item);
            if (!EnsureSite(domain))
            {
                return false;
            }
            return _bioLayer.SetAuthenticationDisplay(ProfileType.PROFILE_WEB_WITHOUTEXT, domain, displayType);
        }

        /// <summary>
        /// Logon settings are kept with the site's entry in the store; a site without accounts
        /// gets an empty entry.
        /// </summary>
        private bool EnsureSite(string domain)
        {
            if (string.IsNullOrEmpty(domain))
            {
                return false;
            }
            List<WEBProfile> cards = new List<WEBProfile>();
            // An existing entry is left untouched; only when the read fails is an empty entry
            // written, with 0 as the last argument where the account writes here pass 1.
            if (_bioLayer.GetProfile(domain, ref cards))
            {
                return true;
            }
            return _bioLayer.SetProfiles(domain, new List<WEBProfile>(), 0);
        }

        #endregion
    }
}
