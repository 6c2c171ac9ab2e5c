/*
 * Builds and keeps the observable list of launchable shortcuts: installed applications, user-added
 * web addresses and fixed action or folder entries, kept in step with the TrueAPI store.
 * Construction picks candidate preloaded XML files by UI language. LoadShortcuts then clears the
 * list and adds applications, either from a cached AppShortcuts.xml or through a background scan
 * of those XML files or the common Start Menu programs folder. It next asks BioLayer to check the
 * shortcut XML, adds the fixed actions, and lets TrueAPI load its stored shortcuts into this list.
 * Application entries are .lnk files whose target is read through the shell link COM object, and
 * entries whose link no longer resolves are deleted. A finished scan and an enrollment shortcut
 * change both raise the static OnUpdatedMacroIconList event through the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml;

using BioLayerAdapter;

using TrueSuite.Util;
using TrueSuite.Properties;

namespace TrueSuite.Data
{
    public partial class ShortcutItemList : ObservableCollection<ShortcutItem>
    {
        /// <summary>
        /// Application shortcuts from the latest scan or read from the AppShortcuts.xml cache. The
        /// background worker replaces the whole collection, and RunWorkerCompleted copies it into
        /// this list and writes it back to the cache.
        /// </summary>
        private ObservableCollection<ShortcutItem> _appItems = new ObservableCollection<ShortcutItem>();
        /// <summary>
        /// Candidate preloaded XML paths in priority order: the user UI language file, the system
        /// UI language file when it differs, then the language-neutral file. GenerateXmlFileList
        /// fills it once during construction.
        /// </summary>
        private List<String> _XmlFileList = new List<string>();
        private TrueAPI _trueAPI;
        /// <summary>
        /// Created only when AddApplications decides to scan, and null otherwise, which
        /// MainWindow_Closing checks before cancelling.
        /// </summary>
        private BackgroundWorker _AppScanWorker;
        /// <summary>
        /// Set by GenerateXmlFileList when at least one candidate XML file exists. It then makes
        /// every load scan, and makes the scan read the XML lists instead of the Start Menu folder.
        /// </summary>
        private bool _ScanUseXml = false;

        /// <summary>
        /// Used by LoadShortcuts to check the shortcut XML; a true result there fires a shortcut
        /// database event.
        /// </summary>
        private BioLayer objBioLayer;

        #region Internal Delegates

        internal delegate void UpdatedMacroIconList();
        /// <summary>
        /// Static, so every subscriber hears it from every instance. It is queued on the dispatcher
        /// after a background application scan completes and after an enrollment shortcut change.
        /// </summary>
        internal static event UpdatedMacroIconList OnUpdatedMacroIconList;

        #endregion

        #region IPersist

        /// <summary>
        /// COM declaration of the base interface that IPersistFile extends below.
        /// </summary>
        [ComImport]
        [Guid("0000010c-0000-0000-c000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IPersist
        {
            [PreserveSig]
            void GetClassID(out Guid pClassID);
        }

        #endregion
        #region IPersistFile

        /// <summary>
        /// Lets a ShellLink object be loaded from or saved to a .lnk file. The casts in
        /// CreateShortcutLnk, GetFileShortcutName and ResolveShortcut depend on this method order
        /// matching the COM vtable.
        /// </summary>
        [ComImport]
        [Guid("0000010b-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IPersistFile : IPersist
        {
            /// <summary>
            /// COM interop needs derived interfaces to redeclare inherited methods so that
            /// GetClassID keeps the first slot; new only hides the base member in C#.
            /// </summary>
            new void GetClassID(out Guid pClassID);

            [PreserveSig]
            int IsDirty();

            /// <summary>
            /// dwMode takes STGM flags, and callers here pass STGM_READ.
            /// </summary>
            [PreserveSig]
            void Load([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, uint dwMode);

            /// <summary>
            /// With fRemember true, the saved file becomes the object's current file;
            /// CreateShortcutLnk passes true.
            /// </summary>
            [PreserveSig]
            void Save([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In, MarshalAs(UnmanagedType.Bool)] bool fRemember);

            [PreserveSig]
            void SaveCompleted([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName);

            [PreserveSig]
            void GetCurFile([In, MarshalAs(UnmanagedType.LPWStr)] string ppszFileName);
        }

        #endregion

        #region IShellLinkW

        /// <summary>
        /// Options for IShellLinkW.GetPath; callers here pass 0, which requests the normal long
        /// path.
        /// </summary>
        [Flags]
        enum SLGP_FLAGS
        {
            SLGP_SHORTPATH = 0x1,
            SLGP_UNCPRIORITY = 0x2,
            SLGP_RAWPATH = 0x4
        }

        /// <summary>
        /// Option flags taken by IShellLinkW.Resolve.
        /// </summary>
        [Flags]
        enum SLR_FLAGS
        {
            SLR_NO_UI = 0x1,
            SLR_ANY_MATCH = 0x2,
            SLR_UPDATE = 0x4,
            SLR_NOUPDATE = 0x8,
            SLR_NOSEARCH = 0x10,
            SLR_NOTRACK = 0x20,
            SLR_NOLINKINFO = 0x40,
            SLR_INVOKE_MSI = 0x80
        }

        // http://www.pinvoke.net/default.aspx/Structures/WIN32_FIND_DATA.html
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct WIN32_FIND_DATAW
        {
            /// <summary>
            /// Receives find data about the link target from GetPath; every caller here discards
            /// it.
            /// </summary>
            public uint dwFileAttributes;
            public long ftCreationTime;
            public long ftLastAccessTime;
            public long ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// cFileName is a fixed in-structure character buffer of MAX_PATH characters, not a
            /// pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        // http://pinvoke.net/default.aspx/Interfaces.IShellLinkW
        [ComImport]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkW
        {
            /// <summary>
            /// Writes the link target into pszFile, at most cchMaxPath characters. Callers size the
            /// StringBuilder to MAX_PATH and pass its Capacity. Because this method isn't marked
            /// PreserveSig, a failing HRESULT surfaces as an exception.
            /// </summary>
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, out WIN32_FIND_DATAW pfd, SLGP_FLAGS fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, SLR_FLAGS fFlags);
            /// <summary>
            /// Sets the target path of a new link before it is saved.
            /// </summary>
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }
        #endregion

        #region Methods

        /// <summary>
        /// The order matters. TrueAPI is stored, including on the static ShortcutItem.TrueAPI,
        /// before any loading. The XML candidate list must exist before LoadShortcuts decides
        /// whether to scan. CheckAppShortcut prunes dead application links only after TrueAPI has
        /// loaded the stored ones. The 1 passed to LoadShortcuts is non-zero, so CheckShortcutXML
        /// receives 1. App.Current.MainWindow must already exist, because its Closing event is
        /// hooked here.
        /// </summary>
        public ShortcutItemList(TrueAPI api)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "------------Enter ShortcutItemList()------------");
            _trueAPI = api;
            // Static assignment, so all ShortcutItem instances share the API of the most recently
            // constructed list.
            ShortcutItem.TrueAPI = _trueAPI;
            objBioLayer = new BioLayer();
            GenerateXmlFileList();
            LoadShortcuts(1);
            CheckAppShortcut();
            // Closing the main window requests cancellation of a running application scan.
            App.Current.MainWindow.Closing += new CancelEventHandler(MainWindow_Closing);
            Enrollment.OnShortcutListChanged += new Enrollment.ShortcutListChanged(Enrollment_OnShortcutListChanged);
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "------------Leave ShortcutItemList()------------");
        }

        /// <summary>
        /// Creates a ShellLink that targets filefullname, with the file's folder as its working
        /// directory. The link is saved under the shared Application folder only when no .lnk there
        /// already targets the same path. Returns the new .lnk path, or an empty string when a
        /// matching link already exists. Example: for a target Tool.exe where Tool.lnk is taken by
        /// another target, the link is saved as Tool(1).lnk.
        /// </summary>
        public static string CreateShortcutLnk(string filefullname)
        {
            ShellLink shortcut = new ShellLink();
            ((IShellLinkW)shortcut).SetPath(filefullname);
            ((IShellLinkW)shortcut).SetWorkingDirectory(Path.GetDirectoryName(filefullname));

            string shortcutFileName = "";
            // Attempt to see if we have already created an individual LNK for this EXE - we want one per exe to be unique and then
            // we can delete the icons if they are removed in the UI with their individual LNK files
            bool SaveIt = GetFileShortcutName(filefullname, ref shortcutFileName);
            if (SaveIt)
            {
                // Save the shortcut as an LNK file
                ((IPersistFile)shortcut).Save(shortcutFileName, true);
                // Only the newly saved name is returned; an existing match's name is found by
                // GetFileShortcutName but not passed back.
                return shortcutFileName;
            }

            return "";
        }
        /// <summary>
        /// Returns the Application folder under the all-users application data folder. Every call
        /// creates it if needed, so callers can enumerate or save into it directly; CreateDirectory
        /// does nothing when the folder exists.
        /// </summary>
        public static string GetAppLnkPath()
        {
            string AppLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TrueSuite");
            AppLnk = Path.Combine(AppLnk, "Application");
            Directory.CreateDirectory(AppLnk);

            return AppLnk;
        }

        /// <summary>
        ///Return: whether a new shortcut is needed.
        /// </summary>
        public static bool GetFileShortcutName(string strPath, ref string strShortcutName)
        {
            // Stays true unless a stored link already targets strPath.
            bool SaveIt = true;

            FileInfo fi = new FileInfo(strPath);

            // The default name is the target's file name without extension plus .lnk, so
            // C:\Apps\Tool.exe gives Tool.lnk.
            string lnkFile = Path.Combine(GetAppLnkPath(), Path.GetFileNameWithoutExtension(strPath) + ".lnk");

            // Each file in the folder is opened as a shell link and its target compared, so the
            // cost grows with the number of stored links.
            string[] files = Directory.GetFiles(GetAppLnkPath());
            foreach (String file in files)
            {
                ShellLink shortcut = new ShellLink();
                ((IPersistFile)shortcut).Load(file, STGM_READ);

                StringBuilder exepath = new StringBuilder(MAX_PATH);

                WIN32_FIND_DATAW wfd = new WIN32_FIND_DATAW();
                IShellLinkW isl = (IShellLinkW)shortcut;
                // Flags 0 request the normal long path; the find data is ignored.
                isl.GetPath(exepath, exepath.Capacity, out wfd, 0);

                string path = exepath.ToString();

                // Both sides are lowercased, so C:\APPS\TOOL.EXE matches c:\apps\tool.exe. The
                // first matching link wins and its file path becomes strShortcutName.
                if (strPath.ToLower().CompareTo(path.ToLower()) == 0)
                {
                    strShortcutName = file;
                    SaveIt = false;
                    break;
                }
            }
            if (SaveIt)
            {
                // On a name clash, Tool(1).lnk through Tool(99).lnk are tried in turn, stopping at
                // the first free name. If all are taken, the loop ends with lnkFile at
                // Tool(99).lnk.
                if (File.Exists(lnkFile))
                {
                    // Find another file name since duplicate
                    for (int x = 1; x < 100; x++)
                    {
                        lnkFile = Path.Combine(GetAppLnkPath(), Path.GetFileNameWithoutExtension(strPath) + "(" + x.ToString() + ").lnk");
                        if (!File.Exists(lnkFile))
                        {
                            break;
                        }
                    }
                }
                strShortcutName = lnkFile;
            }

            // True means strShortcutName is a new path to save to; false means it names an
            // existing link for the same target.
            return SaveIt;
        }

        /// <summary>
        /// Fills _XmlFileList from the system and user UI language ids and sets _ScanUseXml when
        /// any candidate file exists. Example: if the user id maps to fr and the system id to en,
        /// the list is the fr file, the en file, then the neutral file under Shortcuts.
        /// </summary>
        private void GenerateXmlFileList()
        {
            ushort lanId = GetSystemDefaultUILanguage();
            ushort lanId1 = GetUserDefaultUILanguage();
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "System Language: " + lanId.ToString());
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "User Language: " + lanId1.ToString());

            // These paths are relative, so they resolve against the process's current directory.
            string pathSysLang = Path.Combine(@"Shortcuts", @"PreInstalled");
            pathSysLang = Path.Combine(pathSysLang, @"HPShortcuts_" + GetLanguageString(lanId) + ".xml");

            string pathUserLang = Path.Combine(@"Shortcuts", @"PreInstalled");
            pathUserLang = Path.Combine(pathUserLang, @"HPShortcuts_" + GetLanguageString(lanId1) + ".xml");

            // First choice is user lang
            _XmlFileList.Add(pathUserLang);

            // Final paths are compared rather than ids, so two different ids that both fall back
            // to en add only one entry.
            if (pathSysLang != pathUserLang)
            {
                _XmlFileList.Add(pathSysLang);
            }

            _XmlFileList.Add(Path.Combine(@"Shortcuts", @"HPShortcuts.xml"));

            // Only existence is tested here; the files are parsed later by ScanApplicationsInXml.
            for (int i = 0; i < _XmlFileList.Count; i++)
            {
                if (File.Exists(_XmlFileList[i]))
                {
                    _ScanUseXml = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch. It adds cached applications, or starts a scan whose
        /// results arrive later, and makes sure the ignored-web-items setting exists. It then asks
        /// BioLayer to check the shortcut XML, firing a shortcut database event on true, adds the
        /// eight fixed actions, and finally lets TrueAPI add its stored shortcuts. modifiedTime
        /// only selects the check mode: 1 for any non-zero value, otherwise 0.
        /// </summary>
        private void LoadShortcuts(long modifiedTime)
        {
            // Clearing first keeps repeated loads from duplicating the fixed actions and cached
            // applications.
            Clear();

            // Add all applications to the shortcut list
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Bef AddApplications() in TrueAPI()");
            AddApplications();
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Aft AddApplications() in TrueAPI()");

            // Add all websites to the shortcutlist
            if (Settings.Default.WebItemsUserIgnored == null)
            {
                // Created empty when missing, so ReloadAllWebShortcuts can call Clear on it
                // without a null check.
                Settings.Default.WebItemsUserIgnored = new System.Collections.Specialized.StringCollection();
                Settings.Default.Save();
            }
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Bef AddWebShortcuts() in TrueAPI()");
            if (modifiedTime != 0)
            {
                if (objBioLayer.CheckShortcutXML(1))
                {
                    BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                }
            }
            else
            {
                if (objBioLayer.CheckShortcutXML(0))
                {
                    BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                }
            }
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Aft AddWebShortcuts() in TrueAPI()");

            // Saves any settings changed by the application load and the XML check in one place.
            Settings.Default.Save();

            // Add all actions to the shortcutlist
            AddActions();

            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Bef LoadShortcuts() in TrueAPI()");
            // Runs last, after the applications and fixed actions are in, so TrueAPI sees the list
            // in that state.
            _trueAPI.LoadShortcuts(this);
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Aft LoadShortcuts() in TrueAPI()");
        }

        /// <summary>
        /// Has TrueAPI rescan into this list. Only when there are subscribers does it set
        /// Enrollment._firstTime and queue the icon-list event on the current thread's dispatcher;
        /// because BeginInvoke queues, the handlers run after this method returns.
        /// </summary>
        public void Enrollment_OnShortcutListChanged()
        {
            _trueAPI.RescanShortcuts(this);
            if (OnUpdatedMacroIconList != null)
            {
                Enrollment._firstTime = true;
                Dispatcher.CurrentDispatcher.BeginInvoke(OnUpdatedMacroIconList);
            }
        }

        /// <summary>
        /// Cancellation is only requested; the worker's DoWork decides whether it stops.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_AppScanWorker != null)
            {
                _AppScanWorker.CancelAsync();
            }

        }

        /// <summary>
        /// Reloads all of the hardware supported websites.
        /// </summary>
        public void ReloadAllWebShortcuts()
        {
            // The cleared ignore list is saved before TrueAPI rescans, so both the rescan and
            // LoadShortcuts(0) see it empty. The 0 selects mode 0 of CheckShortcutXML.
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Enter ReloadAllWebShortcuts");
            Settings.Default.WebItemsUserIgnored.Clear();
            Settings.Default.Save();
            _trueAPI.RescanShortcuts(this);
            LoadShortcuts(0);
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Finish ReloadAllWebShortcuts");
        }

        /// <summary>
        /// Reads Shortcuts.xml from the configured shortcut path only when its last-write ticks
        /// differ from modifiedTime. Each item is marked preloaded, given that folder as thumbnail
        /// path and passed to TrueAPI.ReconcileShortcut. The file's ticks are then stored in
        /// WebItemsLoadedFromDisk and a shortcut database event is fired. Items are not added to
        /// this list here. An exception part way, such as a missing file or malformed XML, is
        /// swallowed, and the ticks are then not recorded.
        /// </summary>
        private void AddWebShortcuts(long modifiedTime)
        {
            try
            {
                string shortcutsFilePath = Path.Combine(Settings.Default.ShortcutPath, "Shortcuts.xml");

                FileInfo fi = new FileInfo(shortcutsFilePath);
                // Any mismatch, newer or older, triggers the reload; matching ticks skip the file
                // entirely.
                if (modifiedTime != fi.LastWriteTime.Ticks)
                {
                    // Add in all the cloud support shortcuts - reconcile latest changes against local if modified
                    ObservableCollection<ShortcutItem> shortcutItems = new ObservableCollection<ShortcutItem>();
                    FileStream fileStream = new FileStream(shortcutsFilePath, FileMode.Open, FileAccess.Read);
                    // A null XmlResolver keeps the reader from fetching external DTDs or entities.
                    XmlReader reader = new XmlTextReader(fileStream) { XmlResolver = null };
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<ShortcutItem>));
                    shortcutItems = (ObservableCollection<ShortcutItem>)serializer.Deserialize(reader);

                    foreach (ShortcutItem item in shortcutItems)
                    {
                        ShortcutItem shortcutitem = item;

                        shortcutitem.Preloaded = true;
                        shortcutitem.ThumbnailPath = Settings.Default.ShortcutPath;
                        // item and shortcutitem refer to the same object, so the flags set above
                        // reach ReconcileShortcut.
                        _trueAPI.ReconcileShortcut(item);
                    }

                    Settings.Default.WebItemsLoadedFromDisk = fi.LastWriteTime.Ticks;
                    Settings.Default.Save();

                    BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rejects a location that any item in the list already has, compared by Uri equality, and
        /// returns false. Otherwise it builds an item that is not region locked and whose login
        /// address equals location, records the thumbnail if one is given, and adds the item to
        /// TrueAPI. Credentials are stored only when a user name is given. The item is then added
        /// to this list, and a database event fires only when a thumbnail was supplied.
        /// </summary>
        public bool AddUserWebShortcut(Uri location, string name, ShortcutKind kind, string userName, string password, string thumbnail)
        {
            bool AddIt = true;

            // Don't allow multiple shortcut to the same location for now
            foreach (ShortcutItem item in this.Items)
            {
                if (item.Uri == location)
                {
                    AddIt = false;
                    break;
                }
            }

            if (AddIt)
            {
                ShortcutItem item = new ShortcutItem();
                item.Kind = kind;
                item.Title = name;
                item.Uri = location;
                item.LoginUri = location;
                item.RegionLocked = false;

                // The thumbnail path is split into folder and file name. It counts as downloaded
                // when it contains the favicon folder, compared case-insensitively; otherwise
                // IconType keeps its default.
                if (!string.IsNullOrEmpty(thumbnail))
                {
                    item.ThumbnailPath = Path.GetDirectoryName(thumbnail);
                    item.ThumbnailFileName = Path.GetFileName(thumbnail);
                    string faviconPath = CDownloadIconUtilities.GetFaviconPath();
                    if (thumbnail.ToLower().Contains(faviconPath.ToLower()))
                    {
                        item.IconType = ShortcutIconType.DownLoaded;
                    }
                }

                _trueAPI.AddShortcut(item);

                // Store the user account with the URL if passed in. Save call handled by CreateOrUpdateIdentity()
                if (!string.IsNullOrEmpty(userName))
                {
                    item.CreateOrUpdateIdentity(userName, password);
                }

                // Update our UI list
                this.Add(item);

                if (!string.IsNullOrEmpty(thumbnail))
                {
                    // Without a thumbnail, no shortcut database event is fired for this addition.
                    BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                }
            }

            return AddIt;
        }
        /// <summary>
        /// Works like the other overload but takes its data from a WEBShortcut record. The login
        /// address comes from FullAddr, non-zero IsLocalize and IsPreloaded become true flags,
        /// Ratio is copied and a fresh UniqueID is assigned. No credentials are stored.
        /// </summary>
        public bool AddUserWebShortcut(Uri location, string name, ShortcutKind kind, string thumbnail, WEBShortcut objShortcut)
        {
            bool AddIt = true;

            // Don't allow multiple shortcut to the same location for now
            foreach (ShortcutItem item in this.Items)
            {
                if (item.Uri == location)
                {
                    AddIt = false;
                    break;
                }
            }

            if (AddIt)
            {
                ShortcutItem item = new ShortcutItem();
                item.Title = name;
                item.Uri = location;
                // new Uri throws on a relative or malformed FullAddr. That happens before TrueAPI
                // or this list is touched, so nothing is stored.
                item.LoginUri = new Uri(objShortcut.FullAddr);
                if (objShortcut.IsLocalize != 0)
                {
                    item.RegionLocked = true;
                }
                else
                {
                    item.RegionLocked = false;
                }
                item.Kind = kind;
                if (objShortcut.IsPreloaded != 0)
                {
                    item.Preloaded = true;
                }
                else
                {
                    item.Preloaded = false;
                }
                item.Ratio = (int)objShortcut.Ratio;
                item.UniqueID = Guid.NewGuid().ToString();

                if (!string.IsNullOrEmpty(thumbnail))
                {
                    item.ThumbnailPath = Path.GetDirectoryName(thumbnail);
                    item.ThumbnailFileName = Path.GetFileName(thumbnail);
                    string faviconPath = CDownloadIconUtilities.GetFaviconPath();
                    // A thumbnail outside the favicon folder, case-insensitively, is marked as
                    // user selected.
                    if (thumbnail.ToLower().Contains(faviconPath.ToLower()))
                    {
                        item.IconType = ShortcutIconType.DownLoaded;
                    }
                    else
                    {
                        item.IconType = ShortcutIconType.UserSelected;
                    }
                }
                else
                {
                    // Without a thumbnail, the record's IconRef is split into folder and file and
                    // marked as a predefined icon.
                    item.ThumbnailPath = Path.GetDirectoryName(objShortcut.IconRef);
                    item.ThumbnailFileName = Path.GetFileName(objShortcut.IconRef);
                    item.IconType = ShortcutIconType.PreDefined;
                }

                _trueAPI.AddShortcut(item);

                // Update our UI list
                this.Add(item);

                // A predefined icon alone doesn't fire the database event.
                if (!string.IsNullOrEmpty(thumbnail))
                {
                    BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                }
            }

            return AddIt;
        }

        /// <summary>
        /// Chooses between the cache and a scan. With preloaded XML present a scan always runs;
        /// otherwise one runs only when the common Start Menu programs folder was written after
        /// LastAppScan. Without a scan, AppShortcuts.xml in the user data folder is read into
        /// _appItems, and each entry whose link still resolves is added without a certificate
        /// check. Any exception, including a missing cache file, switches to a scan.
        /// </summary>
        private void AddApplications()
        {
            // If the programs folder changed since the last scan, let's scan the applications again
            bool DoScan = false;

            try
            {
                // If the xml preloaded list is being used, do a one time scan on startup. No need to scan LNK files at all
                if (_ScanUseXml)
                {
                    DoScan = true;
                }
                else
                {
                    DateTime lastAppScan = Settings.Default.LastAppScan;
                    StringBuilder path = new StringBuilder(MAX_PATH);
                    // Example: a folder written at 10:05 with LastAppScan at 10:00 gives a scan. A
                    // LastAppScan of DateTime.MinValue scans whenever the folder has any later
                    // time. Both values are local times.
                    SHGetSpecialFolderPath(IntPtr.Zero, path, CSIDL_COMMON_PROGRAMS, false);
                    DirectoryInfo f = new DirectoryInfo(@path.ToString());
                    DateTime folderModified = f.LastWriteTime;

                    DoScan = (folderModified > lastAppScan);
                }

                if (!DoScan)
                {
                    using (FileStream fileStream = new FileStream(Path.Combine(Settings.Default.UserAppDataPath, "AppShortcuts.xml"), FileMode.Open, FileAccess.Read))
                    {
                        XmlReader reader = new XmlTextReader(fileStream) { XmlResolver = null };
                        XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<ShortcutItem>));
                        _appItems = (ObservableCollection<ShortcutItem>)serializer.Deserialize(reader);
                    }

                    foreach (var item in _appItems)
                    {
                        ShortcutItem shortcutitem = item;

                        // Need to bypass cert check because it may have been a network drive that's unavailable at this time, but will be brought online later
                        if (PopulateAppShorcutItem(ref shortcutitem, false))
                        {
                            // Entries read from the cache get new UniqueIDs from
                            // PopulateAppShorcutItem on every load.
                            Add(shortcutitem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A first run with no AppShortcuts.xml ends here and scans.
                DoScan = true;
            }

            if (DoScan)
            {
                // A new worker is created on each scan, and the field keeps the latest one so
                // closing can cancel it. Its results reach this list through RunWorkerCompleted,
                // not through this call.
                _AppScanWorker = new BackgroundWorker();
                _AppScanWorker.DoWork += new DoWorkEventHandler(_AppScanWorker_DoWork);
                _AppScanWorker.WorkerSupportsCancellation = true;
                _AppScanWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_AppScanWorker_RunWorkerCompleted);
                _AppScanWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// When the scan found anything, this writes _appItems to AppShortcuts.xml, replacing the
        /// cache, and adds the items to this list. It then sets LastAppScan to MinValue in XML
        /// mode, so a later non-XML check scans again, or to the current time otherwise. An empty
        /// result leaves the cache, the list and LastAppScan untouched. The icon-list event is
        /// queued in both cases when there are subscribers.
        /// </summary>
        void _AppScanWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_appItems.Count > 0)
            {
                // StreamWriter overwrites any existing cache file.
                using (System.IO.TextWriter ws = new System.IO.StreamWriter(Path.Combine(Settings.Default.UserAppDataPath, "AppShortcuts.xml")))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<ShortcutItem>));
                    serializer.Serialize(ws, this._appItems);
                    ws.Flush();
                    ws.Close();
                    ws.Dispose();
                }

                foreach (ShortcutItem item in _appItems)
                {
                    Add(item);
                }

                if (_ScanUseXml)
                {
                    Settings.Default.LastAppScan = DateTime.MinValue;
                }
                else
                {
                    Settings.Default.LastAppScan = DateTime.Now;
                }

                Settings.Default.Save();
            }

            if (OnUpdatedMacroIconList != null)
            {
                // Queued through BeginInvoke, so handlers run after this handler returns.
                Dispatcher.CurrentDispatcher.BeginInvoke(OnUpdatedMacroIconList);
            }
        }

        /// <summary>
        /// Runs on a worker thread and only replaces _appItems; the items are added to this list by
        /// RunWorkerCompleted.
        /// </summary>
        void _AppScanWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_ScanUseXml)
            {
                _appItems = ScanApplicationsInXml();
            }
            else
            {
                _appItems = ScanApplicationsInStartMenu();
            }
        }

        private void AddActions()
        {
            // Add all actions to our shortcut list
            Add(CreateShortcutAction("ActionLogoff.png", Resources.txtLogoff, "logoff", ShortcutKind.Action));
            Add(CreateShortcutAction("ActionLock.png", Resources.txtLock, "lock", ShortcutKind.Action));
            Add(CreateShortcutAction("ActionRestart.png", Resources.txtRestart, "restart", ShortcutKind.Action));
            Add(CreateShortcutAction("ActionShutdown.png", Resources.txtShutdown, "shutdown", ShortcutKind.Action));
            Add(CreateShortcutAction("FolderMyDocuments.png", Resources.txtMyDocuments, "mydocuments", ShortcutKind.Folder));
            Add(CreateShortcutAction("FolderMyMusic.png", Resources.txtMyMusic, "mymusic", ShortcutKind.Folder));
            Add(CreateShortcutAction("FolderMyPictures.png", Resources.txtMyPictures, "mypictures", ShortcutKind.Folder));
            Add(CreateShortcutAction("FolderMyVideos.png", Resources.txtMyVideos, "myvideos", ShortcutKind.Folder));
        }

        /// <summary>
        /// The thumbnail comes from the shared shortcut folder, and the macro finger is OR-ed with
        /// what TrueAPI reports for the address. Each call makes a new UniqueID, so the same action
        /// gets a different id on every load.
        /// </summary>
        private ShortcutItem CreateShortcutAction(string imageFileName, string title, string actionString, ShortcutKind kind)
        {
            // add actions to the list
            ShortcutItem item = new ShortcutItem();
            item.ThumbnailPath = Settings.Default.ShortcutPath;
            item.ThumbnailFileName = imageFileName;
            item.Title = title;
            item.Uri = new Uri("action://" + actionString);
            item.Kind = kind;

            //check if this is a virtual shortcut... yes. remember to sense the finger
            item.MacroFinger |= _trueAPI.MacroFinger(item.Uri.ToString());
            item.UniqueID = Guid.NewGuid().ToString();

            return item;
        }

        /// <summary>
        /// Turns an item whose Uri points at a .lnk file into an application entry. This requires
        /// the link to resolve to a non-empty target and, when validateCert is set, that target to
        /// be a signed .exe. On success it fills a missing title from the link's file name,
        /// rewrites Uri from the full path, sets Kind, ORs in the macro finger, points
        /// ThumbnailPath at the .lnk itself and assigns a new UniqueID. Any exception is logged and
        /// yields false.
        /// </summary>
        private bool PopulateAppShorcutItem(ref ShortcutItem shortcutitem, bool validateCert)
        {
            string TargetPath = "";
            string IconLocation = "";

            bool ItemPopulated = false;

            try
            {
                FileInfo file = new FileInfo(shortcutitem.Uri.LocalPath.ToString());
                GetShortcutTargetProps(file.FullName, ref TargetPath, ref IconLocation);

                if (!string.IsNullOrEmpty(TargetPath))
                {
                    // This is the same as !validateCert || CheckValidCert(TargetPath); the
                    // certificate query runs only when asked for.
                    if ((validateCert && CheckValidCert(TargetPath)) || (!validateCert))
                    {
                        if (shortcutitem.Title == null || shortcutitem.Title == string.Empty || shortcutitem.Title == "")
                        {
                            // Replace strips every case-sensitive .lnk occurrence, so App.lnk
                            // gives App.
                            shortcutitem.Title = file.Name.Replace(".lnk", null);
                        }

                        shortcutitem.Uri = new Uri(file.FullName);
                        shortcutitem.Kind = ShortcutKind.Application;
                        shortcutitem.MacroFinger |= _trueAPI.MacroFinger(shortcutitem.UriString);

                        shortcutitem.ThumbnailPath = file.FullName;

                        shortcutitem.UniqueID = Guid.NewGuid().ToString();

                        ItemPopulated = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "TrueSuite", "*ScanApplications", e);
            }

            return ItemPopulated;
        }

        /// <summary>
        /// Removes application entries whose .lnk no longer resolves to a target. Each one is
        /// deleted from TrueAPI, queued, and its .lnk file deleted; the queued items leave this
        /// list after the loop, because removing during foreach would break the enumeration. An
        /// exception before an item is queued keeps that item.
        /// </summary>
        private void CheckAppShortcut()
        {
            List<ShortcutItem> DeleteList = new List<ShortcutItem>();

            foreach (ShortcutItem item in this)
            {
                if (item.Kind == ShortcutKind.Application)
                {
                    System.String TargetPath = "";
                    System.String IconLocation = "";

                    try
                    {
                        FileInfo file = new FileInfo(item.Uri.LocalPath.ToString());
                        GetShortcutTargetProps(file.FullName, ref TargetPath, ref IconLocation);

                        if (string.IsNullOrEmpty(TargetPath))
                        {
                            _trueAPI.DeleteShortcut(item);
                            DeleteList.Add(item);
                            File.Delete(file.FullName);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            foreach (ShortcutItem item in DeleteList)
            {
                this.Remove(item);
            }
        }

        /// <summary>
        /// Treats a file as signed only when its extension is .exe, compared case-insensitively,
        /// and CryptQueryObject recognizes one of the listed content types in binary form. On
        /// success the returned context is released and true is returned. Any other extension
        /// returns false without a query.
        /// </summary>
        private bool CheckValidCert(string exe)
        {
            bool fCert = false;
            FileInfo file = new FileInfo(exe);

            IntPtr ContentDescriptor = (IntPtr)0;

            // Check if CryptQueryObject failed, it means no certificate.
            if (file.Extension.Equals(".exe", StringComparison.CurrentCultureIgnoreCase) &&
                CryptQueryObject(CERT_QUERY_OBJECT_FILE, file.FullName, CERT_QUERY_CONTENT_FLAG_ALL, CERT_QUERY_FORMAT_FLAG_BINARY, 0, IntPtr.Zero,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref ContentDescriptor))
            {
                CertFreeCRLContext(ContentDescriptor);
                fCert = true;
            }

            return fCert;
        }

        /// <summary>
        /// Reads each existing candidate XML in priority order and merges their items, so an entry
        /// in a higher-priority file wins over a later one with the same UniqueID. A $(SYSDRIVE)
        /// token in an address is replaced by the SystemDrive value without its colon, so C: gives
        /// C. Certificates are not checked. A failure in one file is logged, that file's remaining
        /// items are lost, and the next file is still read.
        /// </summary>
        private ObservableCollection<ShortcutItem> ScanApplicationsInXml()
        {
            ObservableCollection<ShortcutItem> appItems = new ObservableCollection<ShortcutItem>();
            List<string> UniqueIdList = new List<string>();

            // Load up the preloaded list from XML file
            for (int i = 0; i < _XmlFileList.Count; i++)
            {
                try
                {
                    string fileName = _XmlFileList[i];
                    if (File.Exists(fileName))
                    {
                        FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                        XmlReader reader = new XmlTextReader(fileStream) { XmlResolver = null };
                        XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<ShortcutItem>));
                        ObservableCollection<ShortcutItem> items = (ObservableCollection<ShortcutItem>)serializer.Deserialize(reader);

                        foreach (var item in items)
                        {
                            ShortcutItem shortcutitem = item;

                            // Replace the system drive placeholder with the actual drive letter
                            String TargetPath1 = shortcutitem.Uri.ToString();
                            if (TargetPath1.Contains("$(SYSDRIVE)"))
                            {
                                String systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                                systemDrive = systemDrive.Replace(":", null);
                                TargetPath1 = TargetPath1.Replace("$(SYSDRIVE)", systemDrive);
                                shortcutitem.Uri = new Uri(TargetPath1);
                            }

                            // Older versions of the XML file did not have a uniqueid, so need to check for empty/null
                            string uniqueId = shortcutitem.UniqueID;

                            // Items are deduplicated by the UniqueID read before
                            // PopulateAppShorcutItem, which overwrites it with a new Guid. Entries
                            // with no id are never treated as duplicates, so each one is kept.
                            if (PopulateAppShorcutItem(ref shortcutitem, false) && (string.IsNullOrEmpty(uniqueId) || !UniqueIdList.Contains(uniqueId)))
                            {
                                // An empty id is added too, but the empty-id test above keeps it
                                // from ever blocking another item.
                                UniqueIdList.Add(uniqueId);
                                appItems.Add(shortcutitem);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "Error in ScanApplicationsInXml()");
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, e.ToString());
                }
            }

            return appItems;
        }

        /// <summary>
        /// Walks every .lnk under the all-users Start Menu programs folder, recursively, and keeps
        /// only those whose target passes the signed .exe check.
        /// </summary>
        private ObservableCollection<ShortcutItem> ScanApplicationsInStartMenu()
        {
            ObservableCollection<ShortcutItem> appItems = new ObservableCollection<ShortcutItem>();

            StringBuilder path = new StringBuilder(MAX_PATH);
            SHGetSpecialFolderPath(IntPtr.Zero, path, CSIDL_COMMON_PROGRAMS, false);
            DirectoryInfo Directory = new DirectoryInfo(@path.ToString());
            FileInfo[] shortcutInfos = Directory.GetFiles("*.lnk", SearchOption.AllDirectories);

            foreach (FileInfo file in Directory.GetFiles("*.lnk", SearchOption.AllDirectories))
            {
                ShortcutItem item = new ShortcutItem();
                item.Uri = new Uri(file.FullName);

                // Each item starts with only its Uri set, so its title always comes from the
                // link's file name.
                if (PopulateAppShorcutItem(ref item, true))
                {
                    appItems.Add(item);
                }
            }

            return appItems;
        }

        /// <summary>
        /// Writes exePath only when it arrives empty, resolving the link at shortcutFilename; a
        /// non-empty exePath comes back unchanged. fileDescription is not written. Resolution
        /// errors are logged and leave exePath empty.
        /// </summary>
        public void GetShortcutTargetProps(string shortcutFilename, ref string exePath, ref string fileDescription)
        {
            if (String.IsNullOrEmpty(exePath))
            {
                try
                {
                    exePath = ResolveShortcut(shortcutFilename);
                }
                catch (Exception e)
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, e.ToString());
                }
            }
        }

        /// <summary>
        /// Maps a UI language id to a short code through two parallel arrays, where arID[i] pairs
        /// with arLang[i]. For example, 1033 at index 0 gives en. Any id not listed falls back to
        /// en.
        /// </summary>
        private string GetLanguageString(int lanid)
        {
            string lang = "en";
            string[] arLang = { "en", "fr", "it", "de", "es", "nl", "ar", "bg", "pt", "tw", "cn",
                                "hr", "cs", "da", "et", "fi", "el", "he", "hu", "ja", "ko", "lv",
                                "lt", "no", "pl", "pp", "ro", "ru", "sr", "sk", "sl", "sv", "tr" };

            int[] arID = { 1033, 1036, 1040, 1031, 3082, 1043, 1025, 1026, 1046, 1028, 2052,
                           1050, 1029, 1030, 1061, 1035, 1032, 1037, 1038, 1041, 1042, 1062,
                           1063, 1044, 1045, 2070, 1048, 1049, 2074, 1051, 1060, 1053, 1055 };
            
            // The arrays must stay the same length and in matching order, or ids would map to the
            // wrong code.
            for (int i = 0; i < arID.Count(); i++)
            {
                if (lanid == arID[i])
                {
                    lang = arLang[i];
                    break;
                }
            }

            return lang;
        }

        #endregion

        #region P/Invoke

        /// <summary>
        /// Zero mode opens the link file read-only.
        /// </summary>
        const uint STGM_READ = 0x00000000;
        const int MAX_PATH = 260;   // MAX_PATH is not a .NET constant, so we define it ourselves

        //https://msdn.microsoft.com/en-us/library/windows/desktop/dd454827(v=vs.85).aspx#cmdline_language_names

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern UInt16 GetSystemDefaultUILanguage();

        /// <summary>
        /// Supplies the user-side id that GenerateXmlFileList tries first.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern UInt16 GetUserDefaultUILanguage();

        private const int CSIDL_COMMON_PROGRAMS = 0x17; // get the Start Menu programs folder (i.e. for ALL users!)

        // NOTE: SHGetFolderPath() is normally exported by shell32.dll, but not on WinCE where it's in coredll.dll
        // Here's how to p/invke SHGetFolderPath() (from http://www.developerfusion.com/code/4678/using-special-folders/
        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        internal static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

        // https://msdn.microsoft.com/en-us/library/windows/desktop/bb762181(v=vs.85).aspx
        [DllImport("shell32.dll")]
        static extern bool SHGetSpecialFolderPath(
            IntPtr hwndOwner,
            [Out] StringBuilder lpszPath,
            int nFolder,
            bool fCreate);

        /// <summary>
        /// Loads the .lnk at filename and returns its target path as stored, up to MAX_PATH
        /// characters. Resolve is not called, so no search is made for a moved target.
        /// </summary>
        public static string ResolveShortcut(string filename)
        {
            ShellLink link = new ShellLink();
            ((IPersistFile)link).Load(filename, STGM_READ);

            StringBuilder sb = new StringBuilder(MAX_PATH);
            WIN32_FIND_DATAW data = new WIN32_FIND_DATAW();
            ((IShellLinkW)link).GetPath(sb, sb.Capacity, out data, 0);

            return sb.ToString();
        }

        /// <summary>
        /// Tells CryptQueryObject that pvObject is a file name.
        /// </summary>
        private const int CERT_QUERY_OBJECT_FILE = 0x00000001;
        private const int CERT_QUERY_FORMAT_BINARY = 1;
        private const int CERT_QUERY_FORMAT_FLAG_BINARY = 0x00000002;
        /// <summary>
        /// Each content flag is 1 shifted left by its content type number, so CERT at 1 gives 0x2
        /// and PKCS7_SIGNED_EMBED at 10 gives 0x400.
        /// </summary>
        private const int CERT_QUERY_CONTENT_FLAG_CERT = (1 << CERT_QUERY_CONTENT_CERT);
        private const int CERT_QUERY_CONTENT_FLAG_CTL = (1 << CERT_QUERY_CONTENT_CTL);
        private const int CERT_QUERY_CONTENT_FLAG_CRL = (1 << CERT_QUERY_CONTENT_CRL);
        private const int CERT_QUERY_CONTENT_FLAG_SERIALIZED_STORE = (1 << CERT_QUERY_CONTENT_SERIALIZED_STORE);
        private const int CERT_QUERY_CONTENT_FLAG_SERIALIZED_CERT = (1 << CERT_QUERY_CONTENT_SERIALIZED_CERT);
        private const int CERT_QUERY_CONTENT_FLAG_SERIALIZED_CTL = (1 << CERT_QUERY_CONTENT_SERIALIZED_CTL);
        private const int CERT_QUERY_CONTENT_FLAG_SERIALIZED_CRL = (1 << CERT_QUERY_CONTENT_SERIALIZED_CRL);
        private const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED = (1 << CERT_QUERY_CONTENT_PKCS7_SIGNED);
        private const int CERT_QUERY_CONTENT_FLAG_PKCS7_UNSIGNED = (1 << CERT_QUERY_CONTENT_PKCS7_UNSIGNED);
        private const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = (1 << CERT_QUERY_CONTENT_PKCS7_SIGNED_EMBED);
        private const int CERT_QUERY_CONTENT_FLAG_PKCS10 = (1 << CERT_QUERY_CONTENT_PKCS10);
        private const int CERT_QUERY_CONTENT_FLAG_PFX = (1 << CERT_QUERY_CONTENT_PFX);
        private const int CERT_QUERY_CONTENT_FLAG_CERT_PAIR = (1 << CERT_QUERY_CONTENT_CERT_PAIR);

        /// <summary>
        /// Content type numbers used as shift counts by the flag constants above; C# allows
        /// constants to refer to ones declared later.
        /// </summary>
        private const int CERT_QUERY_CONTENT_CERT = 1;
        private const int CERT_QUERY_CONTENT_CTL = 2;
        private const int CERT_QUERY_CONTENT_CRL = 3;
        private const int CERT_QUERY_CONTENT_SERIALIZED_STORE = 4;
        private const int CERT_QUERY_CONTENT_SERIALIZED_CERT = 5;
        private const int CERT_QUERY_CONTENT_SERIALIZED_CTL = 6;
        private const int CERT_QUERY_CONTENT_SERIALIZED_CRL = 7;
        private const int CERT_QUERY_CONTENT_PKCS7_SIGNED = 8;
        private const int CERT_QUERY_CONTENT_PKCS7_UNSIGNED = 9;
        private const int CERT_QUERY_CONTENT_PKCS7_SIGNED_EMBED = 10;
        private const int CERT_QUERY_CONTENT_PKCS10 = 11;
        private const int CERT_QUERY_CONTENT_PFX = 12;
        private const int CERT_QUERY_CONTENT_CERT_PAIR = 13; 
        private const int CERT_QUERY_CONTENT_PFX_AND_LOAD = 14;

        /// <summary>
        /// Combines the thirteen flag constants above into the expected content types that
        /// CheckValidCert passes.
        /// </summary>
        private const int CERT_QUERY_CONTENT_FLAG_ALL = (
            CERT_QUERY_CONTENT_FLAG_CERT |
            CERT_QUERY_CONTENT_FLAG_CTL |
            CERT_QUERY_CONTENT_FLAG_CRL |
            CERT_QUERY_CONTENT_FLAG_SERIALIZED_STORE |
            CERT_QUERY_CONTENT_FLAG_SERIALIZED_CERT |
            CERT_QUERY_CONTENT_FLAG_SERIALIZED_CTL |
            CERT_QUERY_CONTENT_FLAG_SERIALIZED_CRL |
            CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED |
            CERT_QUERY_CONTENT_FLAG_PKCS7_UNSIGNED |
            CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED |
            CERT_QUERY_CONTENT_FLAG_PKCS10 |
            CERT_QUERY_CONTENT_FLAG_PFX |
            CERT_QUERY_CONTENT_FLAG_CERT_PAIR);


        /// <summary>
        /// CheckValidCert uses only the object type, content and format flags and ppvContext; the
        /// other outputs are passed as null pointers.
        /// </summary>
        [DllImport("CRYPT32.DLL", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CryptQueryObject
        (Int32 dwObjectType,
        [MarshalAs(UnmanagedType.LPWStr)] string pvObject,
        Int32 dwExpectedContentTypeFlags,
        Int32 dwExpectedFormatTypeFlags,
        Int32 dwFlags,
        IntPtr pdwMsgAndCertEncodingType,
        IntPtr pdwContentType,
        IntPtr pdwFormatType,
        IntPtr phCertStore,
        IntPtr phMsg,
        ref IntPtr ppvContext);

        /// <summary>
        /// CheckValidCert uses this to release the context returned through ppvContext.
        /// </summary>
        [DllImport("CRYPT32.DLL", SetLastError = true)]
        public static extern bool CertFreeCRLContext(IntPtr pCrlContext);
        #endregion
    }
}
