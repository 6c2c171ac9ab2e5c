/*
 * Runs a dialog that asks a native update library which features can be updated, lets the user
 * tick them, and hands the chosen indexes back to the library to download and install. The
 * constructor prepares the window and starts a background thread that initializes the library with
 * a static callback. Every status code the library reports passes through UpdateCallBack and
 * UpdateUI onto the window's dispatcher thread, where _UpdateUI drives the progress bar, buttons
 * and feature list. A run that is not the ProgramData copy copies its own files into that folder
 * and relaunches the copy elevated, passing the selection on the command line; the copy parses it
 * and reapplies it once the feature list arrives. Scheduled and IPC runs start hidden and report
 * back to another process through named events and an application mutex. Much of the state is
 * static, so a second dialog would replace m_pThisWindow, the window every callback updates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Timers;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using System.Management;
using System.Drawing;
using System.Windows.Interop;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for Updates.xaml
    /// </summary>
    public partial class Updates : DialogBase
    {
        /// <summary>
        /// Enables or disables the title bar's close button (off while an update installs).
        /// </summary>
        public bool EnableCloseButton
        {
            // Reads the template's close button. When the template has no such child, or has not
            // been applied yet, it reports true, so callers see the button as enabled by default.
            get
            {
                Button closeButton = GetTemplateChild("_Close") as Button;
                return closeButton == null || closeButton.IsEnabled;
            }
            set
            {
                // ApplyTemplate makes sure template children exist even before the first layout
                // pass. Without it, GetTemplateChild could return null and the new value would not
                // be applied.
                ApplyTemplate();
                Button closeButton = GetTemplateChild("_Close") as Button;
                if (closeButton != null)
                    closeButton.IsEnabled = value;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        #region instance data and types...
        private const uint BCM_SETSHIELD = 0x0000160c;
        private const int MAX_PATH = 260;
        /// <summary>
        /// The callback delegate is kept in a field so it stays reachable while the native library
        /// holds it. EndASU keeps it alive until ASU_Uninitialize has returned. It wraps the static
        /// UpdateCallBack, which depends on m_pThisWindow.
        /// </summary>
        private Updates.DelegateNotifyCallBack m_CallBack = new Updates.DelegateNotifyCallBack(UpdateCallBack);
        /// <summary>
        /// Set in the constructor before the check thread starts. The static callback sends every
        /// notification to this window.
        /// </summary>
        private static Updates m_pThisWindow;
        /// <summary>
        /// Dispatcher of the thread that built the window. UpdateUI compares the current thread
        /// against it to decide whether to marshal.
        /// </summary>
        private static Dispatcher m_primaryDispatcher;
        /// <summary>
        /// Simulates installer progress. Once the installer starts, it steps the bar by one every
        /// 300 ms until the bar reaches 80.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _InstallProgressTimer;
        /// <summary>
        /// Acts as a one-shot delay after INFO_ALL_DONE, before OnAllDone replaces the progress
        /// area with the completion text.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _OnFinishTimer;
        /// <summary>
        /// Each entry is a feature index followed by ';', such as "2;", kept in the order the boxes
        /// were ticked. Joined together, the entries form the selection string sent to the library.
        /// </summary>
        private List<string> m_strSelectedUpdateList = new List<string>();
        /// <summary>
        /// Prefix used for each feature check box's Name and Tag; the Checked and Unchecked
        /// handlers strip it to recover the index.
        /// </summary>
        const string checkboxNamePrefix = "FeatureCheckBox";
        //identify invoke types
        private static BitmapSource _shieldSource = null;
        /// <summary>
        /// These flags are copied from App once, in the constructor. They decide whether the window
        /// starts hidden, whether IPC events are signalled, and whether an elevated copy reapplies
        /// a selection.
        /// </summary>
        private static bool _bisScheduledInvoking = false;
        private static bool _bisIpcInvoking = false;
        private static bool _bisElevatedInvoking = false;   // elevated invoking
        private static bool _bisAdminstrator = false;       // current user is an adminstrator
        /// <summary>
        /// Holds the raw '%%'-separated feature list from the server. _countDataFeatures holds its
        /// entry count, which bounds the indexes reapplied from the command line.
        /// </summary>
        private static string _dataFeaturesAvailable = null;
        private static int _countDataFeatures = 0;
        /// <summary>
        /// Holds the joined selection, such as "0;2;". It is filled from the check boxes or, in an
        /// elevated run, from the command line before the check starts. RunElevated appends it only
        /// when _countFeaturesSelected is above zero.
        /// </summary>
        private static string _dataFeaturesSelected = null;
        private static int _countFeaturesSelected = 0;

        // the list of the avatars
        private static string[] avatarsList = {
                                                  "\\TSLog.dll",
                                                  "\\EnumWindowsUsers.dll",
                                                  "\\AutoSoftwareUpdate.dll",
                                                  "\\TokenMachine.dll",
                                                  "\\DataManager.dll",
                                                  "\\CheckUpdate.exe",
                                                  "\\CheckUpdate.exe.config",
                                                  "\\BioLayer.dll",
                                                  "\\IXVEVO.Theme.dll",
                                                  "\\HighContrast.Theme.dll",
                                                  "\\LogConfigure.xml",
                                              };
        #endregion
        /// <summary>
        /// Order matters here. The App flags are read before InitializeUI and the visibility
        /// choice. m_pThisWindow and the dispatcher are set before the check thread starts, because
        /// that thread's callbacks use both.
        /// </summary>
        public Updates()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            (App.Current as App).LoadDefaultTheme();
            // The default theme is loaded first so the DialogBase style resource can be found and
            // applied as this window's style.
            var windowStyle = Application.Current.FindResource(typeof(DialogBase)) as Style;

            Style = windowStyle;

            Title = Properties.Resources.txtRenviniaUpdater;
            _bisScheduledInvoking = (App.Current as App).isScheduledInvoking();
            _bisIpcInvoking = (App.Current as App).isIpcInvoking();
            _bisElevatedInvoking = (App.Current as App).isElevatedInvoking();
            _bisAdminstrator = (App.Current as App).isAdmin();

            InitializeUI();

            m_pThisWindow = this;

            // Scheduled and IPC runs start hidden and show themselves only if updates turn out to
            // be available. An elevated run starts hidden only for an administrator; an elevated
            // run by a non-administrator stays visible.
            if (_bisScheduledInvoking || _bisIpcInvoking)
            {
                m_pThisWindow.Visibility = System.Windows.Visibility.Hidden;
            }
            // If the current user is adminstrator, allow Windows to start download
            else if (_bisElevatedInvoking)
            {
                if (_bisAdminstrator)
                {
                    m_pThisWindow.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            // The bar works in percent, 0 to 100, matching the download progress codes. The whole
            // progress area stays hidden until a feature is ticked or a download starts.
            m_pUpdateProgress.Minimum = 0.0;
            m_pUpdateProgress.Maximum = 100.0;
            m_pUpdateProgress.Value = 0.0;
            m_SWUpdater.Visibility = System.Windows.Visibility.Hidden;
            m_pUpdateProgress.Visibility = System.Windows.Visibility.Hidden;
            m_pUpdateProgressText.Visibility = System.Windows.Visibility.Hidden;

            m_primaryDispatcher = Dispatcher.CurrentDispatcher;
            // Closing the window by any route shuts the native library down through EndASU.
            this.Closed += new EventHandler(ASUWindowClosed);

            // start the install progress timer
            _InstallProgressTimer = new System.Windows.Threading.DispatcherTimer();
            // At 300 ms per step, the bar climbs from 0 to 80 in 80 ticks, about 24 seconds, after
            // which the tick handler stops the timer.
            _InstallProgressTimer.Interval = TimeSpan.FromMilliseconds(300); ;
            _InstallProgressTimer.Tick += new EventHandler(_InstallProgressTimer_Tick);

            _OnFinishTimer = new System.Windows.Threading.DispatcherTimer();
            // The tick handler stops this timer on its first tick, so it works as a single
            // 2-second delay.
            _OnFinishTimer.Interval = TimeSpan.FromMilliseconds(2000); ;
            _OnFinishTimer.Tick += new EventHandler(_OnFinishTimer_Tick);

            // The native initialize and check calls run on their own thread so the dispatcher is
            // not blocked. Their results come back only through the callback.
            System.Threading.Thread asuThread = new System.Threading.Thread(StartCheckForUpdate);
            asuThread.Start();
        }

        #region shield icon on the update button
        /// <summary>
        /// Shows the elevation shield on the Install button only for non-administrators. On Windows
        /// with major version 6 or later, the stock shield icon is fetched from the shell.
        /// Otherwise the System.Drawing shield icon is converted into _shieldSource instead.
        /// </summary>
        private void setShieldIcon()
        {
            if (_bisAdminstrator == true) return;

            if (Environment.OSVersion.Version.Major >= 6)
            {
                SHSTOCKICONINFO sii;
                sii = new SHSTOCKICONINFO();
                // cbSize must hold the marshaled struct size before the call, as the shell
                // function requires.
                sii.cbSize = (UInt32)Marshal.SizeOf(typeof(SHSTOCKICONINFO));

                // A failing HRESULT becomes an exception here. There is no catch in this method,
                // so it propagates to InitializeUI and then to the constructor.
                Marshal.ThrowExceptionForHR(SHGetStockIconInfo(SHSTOCKICONID.SIID_SHIELD, SHGSI.SHGSI_ICON, ref sii));

                _shieldSource = Imaging.CreateBitmapSourceFromHIcon(
                    sii.hIcon,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                // The bitmap source is built from the handle first, and then the icon handle the
                // shell returned is freed.
                DestroyIcon(sii.hIcon);

                if (_shieldSource != null)
                {
                    _shieldIcon.Source = _shieldSource;
                }
            }
            else
            {
                _shieldSource = Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Shield.Handle,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>
        /// Signature the native library calls back with. The first argument is a status code from
        /// UpdateStatus; the second is a data string whose meaning depends on the code, such as a
        /// feature list or a percentage.
        /// </summary>
        public delegate void DelegateNotifyCallBack(int iStatus, string data);
        /// <summary>
        /// Codes 0 to 17 are check results and errors, 1000 to 1006 are progress notices, and 9999
        /// marks the end of installation. _UpdateUI handles some codes directly and passes every
        /// other value, including numbers not named here, to handleDownloadError.
        /// </summary>
        public enum UpdateStatus
        {
            ERROR_RETURNUPDATE = 0,         // Connected to server, update available
            ERROR_NOUPDATE = ERROR_RETURNUPDATE + 1,         // Connected to server, no update available
            ERROR_NOCONNECTION = ERROR_RETURNUPDATE + 2,         // No connection to the server
            ERROR_SERVER = ERROR_RETURNUPDATE + 3,         // Server error
            ERROR_FILENOTFOUND = ERROR_RETURNUPDATE + 4,         // File not found
            ERROR_COPYFILE = ERROR_RETURNUPDATE + 5,         // Copy file error
            ERROR_DOWNLOADFILE = ERROR_RETURNUPDATE + 6,         // Downloading File Error
            ERROR_DELETEFILE = ERROR_RETURNUPDATE + 7,         // Error Deleting File
            ERROR_RUNFILE = ERROR_RETURNUPDATE + 8,         // Error running File 
            ERROR_CLOSEAPP = ERROR_RETURNUPDATE + 9,         // Could not close application 
            ERROR_FILECORRUPT = ERROR_RETURNUPDATE + 10,     // Downloaded File is corrupt 
            ERROR_NONEWVERSION = ERROR_RETURNUPDATE + 11,     // No new version available
            ERROR_WRITEFILE = ERROR_RETURNUPDATE + 12,     // Could not write to downloaded file
            ERROR_UNZIPFILE = ERROR_RETURNUPDATE + 13,     // Unzip failed
            ERROR_PROTECTION = ERROR_RETURNUPDATE + 14,     // Could not protect files
            ERROR_POSTCONFIGURATION = ERROR_RETURNUPDATE + 15,     // Could not update configuration files after downloading all the files
            ERROR_NODISKSPACE = ERROR_RETURNUPDATE + 16,     // No disk space availalble
            ERROR_UNKNOWN = ERROR_RETURNUPDATE + 17,     // Unknown Error
            INFO_DOWNLOADSTART = 1000,  //Start downloading file
            INFO_DOWNLOADCOMPLETE = INFO_DOWNLOADSTART + 1,  //Completed downloading file
            INFO_DOWNLOADPROGRESS = INFO_DOWNLOADSTART + 2,  //Downloading progress, value = 0-100
            INFO_DOWLOADTOTALPROGRESS = INFO_DOWNLOADSTART + 3,  //total download progress
            INFO_INSTALLER_LAUNCHED = INFO_DOWNLOADSTART + 4,  //install launched
            INFO_RUN_INSTALLER_START = INFO_DOWNLOADSTART + 5,  //install launched
            INFO_RUN_INSTALLER_END = INFO_DOWNLOADSTART + 6,  //install launched
            INFO_ALL_DONE = 9999   //there is no update to download
        }

        /// <summary>
        /// ASU_Initialize registers the callback; StartCheckForUpdate treats a return of 0 as
        /// success. ASU_CheckForUpdate gets the system description and ASU_DownloadUpdate the
        /// selection string. ASU_Uninitialize is called from EndASU.
        /// </summary>
        [DllImport("AutoSoftwareUpdate.dll")]
        internal static extern int ASU_Initialize(Updates.DelegateNotifyCallBack delCallBack, object context);

        [DllImport("AutoSoftwareUpdate.dll")]
        internal static extern void ASU_CheckForUpdate(string param);

        [DllImport("AutoSoftwareUpdate.dll")]
        internal static extern void ASU_DownloadUpdate(string param);

        [DllImport("AutoSoftwareUpdate.dll")]
        internal static extern void ASU_Uninitialize();

        /// <summary>
        /// The sequential Unicode layout mirrors the shell's stock icon info structure, with szPath
        /// as a fixed 260-character buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public UInt32 cbSize;
            public IntPtr hIcon;
            public Int32 iSysIconIndex;
            public Int32 iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        /// <summary>
        /// Flag values for SHGetStockIconInfo. This dialog passes only SHGSI_ICON, which asks for
        /// an icon handle in hIcon.
        /// </summary>
        public enum SHGSI : uint
        {
            SHGSI_ICONLOCATION = 0,
            SHGSI_ICON = 0x000000100,
            SHGSI_SYSICONINDEX = 0x000004000,
            SHGSI_LINKOVERLAY = 0x000008000,
            SHGSI_SELECTED = 0x000010000,
            SHGSI_LARGEICON = 0x000000000,
            SHGSI_SMALLICON = 0x000000001,
            SHGSI_SHELLICONSIZE = 0x000000004
        }

        /// <summary>
        /// Stock icon identifiers for the shell call; only SIID_SHIELD is requested here.
        /// </summary>
        public enum SHSTOCKICONID : uint
        {
            SIID_DOCNOASSOC = 0,
            SIID_DOCASSOC = 1,
            SIID_APPLICATION = 2,
            SIID_FOLDER = 3,
            SIID_FOLDEROPEN = 4,
            SIID_DRIVE525 = 5,
            SIID_DRIVE35 = 6,
            SIID_DRIVEREMOVE = 7,
            SIID_DRIVEFIXED = 8,
            SIID_DRIVENET = 9,
            SIID_DRIVENETDISABLED = 10,
            SIID_DRIVECD = 11,
            SIID_DRIVERAM = 12,
            SIID_WORLD = 13,
            SIID_SERVER = 15,
            SIID_PRINTER = 16,
            SIID_MYNETWORK = 17,
            SIID_FIND = 22,
            SIID_HELP = 23,
            SIID_SHARE = 28,
            SIID_LINK = 29,
            SIID_SLOWFILE = 30,
            SIID_RECYCLER = 31,
            SIID_RECYCLERFULL = 32,
            SIID_MEDIACDAUDIO = 40,
            SIID_LOCK = 47,
            SIID_AUTOLIST = 49,
            SIID_PRINTERNET = 50,
            SIID_SERVERSHARE = 51,
            SIID_PRINTERFAX = 52,
            SIID_PRINTERFAXNET = 53,
            SIID_PRINTERFILE = 54,
            SIID_STACK = 55,
            SIID_MEDIASVCD = 56,
            SIID_STUFFEDFOLDER = 57,
            SIID_DRIVEUNKNOWN = 58,
            SIID_DRIVEDVD = 59,
            SIID_MEDIADVD = 60,
            SIID_MEDIADVDRAM = 61,
            SIID_MEDIADVDRW = 62,
            SIID_MEDIADVDR = 63,
            SIID_MEDIADVDROM = 64,
            SIID_MEDIACDAUDIOPLUS = 65,
            SIID_MEDIACDRW = 66,
            SIID_MEDIACDR = 67,
            SIID_MEDIACDBURN = 68,
            SIID_MEDIABLANKCD = 69,
            SIID_MEDIACDROM = 70,
            SIID_AUDIOFILES = 71,
            SIID_IMAGEFILES = 72,
            SIID_VIDEOFILES = 73,
            SIID_MIXEDFILES = 74,
            SIID_FOLDERBACK = 75,
            SIID_FOLDERFRONT = 76,
            SIID_SHIELD = 77,
            SIID_WARNING = 78,
            SIID_INFO = 79,
            SIID_ERROR = 80,
            SIID_KEY = 81,
            SIID_SOFTWARE = 82,
            SIID_RENAME = 83,
            SIID_DELETE = 84,
            SIID_MEDIAAUDIODVD = 85,
            SIID_MEDIAMOVIEDVD = 86,
            SIID_MEDIAENHANCEDCD = 87,
            SIID_MEDIAENHANCEDDVD = 88,
            SIID_MEDIAHDDVD = 89,
            SIID_MEDIABLURAY = 90,
            SIID_MEDIAVCD = 91,
            SIID_MEDIADVDPLUSR = 92,
            SIID_MEDIADVDPLUSRW = 93,
            SIID_DESKTOPPC = 94,
            SIID_MOBILEPC = 95,
            SIID_USERS = 96,
            SIID_MEDIASMARTMEDIA = 97,
            SIID_MEDIACOMPACTFLASH = 98,
            SIID_DEVICECELLPHONE = 99,
            SIID_DEVICECAMERA = 100,
            SIID_DEVICEVIDEOCAMERA = 101,
            SIID_DEVICEAUDIOPLAYER = 102,
            SIID_NETWORKCONNECT = 103,
            SIID_INTERNET = 104,
            SIID_ZIPFILE = 105,
            SIID_SETTINGS = 106,
            SIID_DRIVEHDDVD = 132,
            SIID_DRIVEBD = 133,
            SIID_MEDIAHDDVDROM = 134,
            SIID_MEDIAHDDVDR = 135,
            SIID_MEDIAHDDVDRAM = 136,
            SIID_MEDIABDROM = 137,
            SIID_MEDIABDR = 138,
            SIID_MEDIABDRE = 139,
            SIID_CLUSTEREDDRIVE = 140,
            SIID_MAX_ICONS = 174
        }

        /// <summary>
        /// Returns an HRESULT, which setShieldIcon turns into an exception on failure.
        /// </summary>
        [DllImport("Shell32.dll", SetLastError = false)]
        public static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        /// <summary>
        /// Frees an icon handle.
        /// </summary>
        /// <param name="handle">An <see cref="IntPtr"/> that specifies the handle to an unmanaged icon.</param>
        /// <returns>true if no exceptions, otherwise false if the SetLastError API method returns an error value.</returns>
        /// <remarks>http://msdn.microsoft.com/en-us/library/ms648075.aspx</remarks>
        [System.Runtime.InteropServices.DllImport("User32.dll", SetLastError = true)]
        internal static extern bool DestroyIcon(IntPtr handle);
        #endregion

        #region Button Click actions
        /// <summary>
        /// Close raises Closed, so cancelling also runs EndASU.
        /// </summary>
        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void ASUWindowClosed(object sender, EventArgs e)
        {
            EndASU();
        }

        private void StartProgressTimer()
        {
            _InstallProgressTimer.Start();
        }

        /// <summary>
        /// No installer percentage is handled between INFO_RUN_INSTALLER_START and
        /// INFO_RUN_INSTALLER_END. The bar therefore creeps up to 80 and stays there until the end
        /// code sets it to 100.
        /// </summary>
        private void _InstallProgressTimer_Tick(object sender, EventArgs e)
        {
            if (m_pUpdateProgress.Value < 80) m_pUpdateProgress.Value += 1.0;
            else _InstallProgressTimer.Stop();
        }

        /// <summary>
        /// Stopping the timer first makes this tick fire only once per Start.
        /// </summary>
        private void _OnFinishTimer_Tick(object sender, EventArgs e)
        {
            _OnFinishTimer.Stop();
            OnAllDone();
        }

        /// <summary>
        /// Runs after INFO_ALL_DONE and again from Closed, so it can run twice in one session.
        /// GC.KeepAlive keeps m_CallBack reachable until ASU_Uninitialize has returned. Any
        /// exception from the native calls is swallowed.
        /// </summary>
        private void EndASU()
        {
            try
            {
                ASU_Uninitialize();
                GC.KeepAlive(m_CallBack);
            }
            catch (Exception asuEx)
            {
            }
        }

        /// <summary>
        /// run executable file elevated
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool RunElevated(string fileName)
        {
            // Example: with the selection "0;2;", the arguments become "Elevated"**0;2; with the
            // quotes around Elevated. StartCheckForUpdate in the new process takes everything
            // after the last '*'. With nothing selected, only the quoted marker is passed.
            string cmdArgs = "\"" + "Elevated" + "\"";
            ProcessStartInfo info = new ProcessStartInfo();
            // The runas verb asks the shell to start the process elevated, which can bring up the
            // consent prompt. A refusal or a failed launch surfaces as Win32Exception and yields
            // false.
            info.Verb = "runas";
            info.FileName = fileName;
            if (_countFeaturesSelected > 0)
            {
                info.Arguments = cmdArgs + "**" + _dataFeaturesSelected;
            }
            else
            {
                info.Arguments = cmdArgs;
            }
            try
            {
                Process.Start(info);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the running assembly is the CheckUpdate.exe copy in the ProgramData
        /// updater folder, or when its path contains that folder name anywhere. OnStartInstalling
        /// treats true as leave to download here instead of relaunching elevated.
        /// </summary>
        private bool isAvatar()
        {
            string dest = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RenviniaUpdater\\CheckUpdate.exe";
            string runningpath = Assembly.GetExecutingAssembly().Location;
            // CompareTo is a culture-aware comparison of the two full paths; a result of 0 means
            // they are equal.
            int r = dest.CompareTo(runningpath);

            if (r == 0)
            {
                return true;
            }
            else
            {
                if (runningpath.Contains("RenviniaUpdater"))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Copies the running executable's dependencies into the updater folder under ProgramData
        /// and returns the path of the target CheckUpdate.exe. Failures on single files or on the
        /// resource folder are logged and skipped, so the returned path may name a file that was
        /// not copied; OnStartInstalling checks that it exists.
        /// </summary>
        private string copyAvatar()
        {
            // 1. create folder under ProgramData\RenviniaUpdater folder
            string dest = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RenviniaUpdater\\CheckUpdate.exe";
            string runningpath = Assembly.GetExecutingAssembly().Location;

            System.IO.FileInfo fileOrg = new System.IO.FileInfo(runningpath);

            System.IO.FileInfo fileAvatar = new System.IO.FileInfo(dest);
            string strMsg;
            // check the original path could not be the same as target path.
            if (fileOrg.DirectoryName.Equals(fileAvatar.DirectoryName))
            {
                // Running from the destination folder would make source and target identical, so
                // the copy is refused. The IOException is caught by OnStartInstalling, which then
                // launches the running executable instead. The folder comparison with Equals is
                // ordinal and case-sensitive.
                strMsg = "unable to copy file to itself.";
                Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace, strMsg);
                throw new System.IO.IOException(strMsg);
            }
            // check the path exists
            if (fileAvatar.Directory != null && !fileAvatar.Directory.Exists)
            {
                // Refresh re-reads the directory state so that Exists reflects the Create call.
                fileAvatar.Directory.Create();
                fileAvatar.Directory.Refresh();
                // succeed to create?
                if (!fileAvatar.Directory.Exists)
                {
                    strMsg = "unable to create the destination path.";
                    Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace, strMsg);
                    throw new System.IO.IOException(strMsg);
                }
            }

            // 2. copy all dependent files to the new folder
            foreach (string fileItem in avatarsList)
            {
                // Each list entry begins with a backslash, so it appends directly to the folder
                // name, as in <folder>\TSLog.dll. CheckUpdate.exe and its config are in the list,
                // which is how the executable itself reaches the target.
                string avatarOrg = fileOrg.DirectoryName + fileItem;
                string avatarTarget = fileAvatar.DirectoryName + fileItem;

                System.IO.FileInfo fileItemOrg = new System.IO.FileInfo(avatarOrg);
                System.IO.FileInfo fileItemTarget = new System.IO.FileInfo(avatarTarget);
                // continue to copy if any of them fails
                try
                {
                    // Copies with file dates preserved and existing targets overwritten.
                    // CopyFile's FileNotFoundException and IOException both derive from
                    // SystemException, so each failure is logged and the loop moves on to the next
                    // file.
                    CopyFile(fileItemOrg, fileItemTarget, true, true);
                }
                catch (SystemException copyEx)
                {
                    Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace,
                        "Failed to copy " + fileItemOrg + " to " + fileItemTarget);
                    continue;
                }
            }
            // 3. copy resource files
            // the resources are copied from the folder of the neutral UI culture;
            // for a specific culture its parent culture is used.
            string currCulture = 
                System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture ?
                    System.Globalization.CultureInfo.CurrentUICulture.Name
                    : System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
            // Example: for the UI culture fr-FR, the fr folder is copied, and for the neutral
            // culture fr it is the same folder. If that folder does not exist, CopyFolder throws
            // ArgumentException, also a SystemException, which the catch below logs.
            string resourceOrg = fileOrg.DirectoryName + "\\" + currCulture;
            string resourceTarget = fileAvatar.DirectoryName + "\\" + currCulture;
            System.IO.DirectoryInfo dirOrg = new System.IO.DirectoryInfo(resourceOrg);
            System.IO.DirectoryInfo dirTarget = new System.IO.DirectoryInfo(resourceTarget);
            // continue to copy if any of them fails
            try
            {
                CopyFolder(dirOrg, dirTarget);
            }
            catch (SystemException copyEx)
            {
                Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace,
                    "Failed to copy " + dirOrg.FullName + " to " + dirTarget.FullName);
            }
            return dest;
        }
        /// <summary>
        /// Recursively mirrors source into destination, creating the destination tree as needed. It
        /// throws ArgumentException when the source folder is missing at any level.
        /// </summary>
        private void CopyFolder(
            System.IO.DirectoryInfo source, System.IO.DirectoryInfo destination)
        {
            if (!source.Exists)
            {
                // directory does not exist
                throw new System.ArgumentException(
                    "Source directory '" + source + "' does not exist");
            }
            // create the destination if needed
            if (!destination.Exists)
            {
                destination.Create();
            }
            // Copy all files
            System.IO.FileInfo[] files = source.GetFiles();
            foreach (System.IO.FileInfo file in files)
            {
                // Overwrite is true, so files already present in the target are replaced.
                file.CopyTo(destination.FullName + @"\" + file.Name, true);
            }

            //recursive part, i.e. call into all subsequent sub directorys with
            //the scheme below, recursively.
            System.IO.DirectoryInfo[] dirs = source.GetDirectories();
            foreach (System.IO.DirectoryInfo dir in dirs)
            {
                // CreateDirectory returns the new or already existing folder, which becomes the
                // destination of the recursive call.
                System.IO.DirectoryInfo nextTargetSubDir =
                    System.IO.Directory.CreateDirectory(destination.FullName + @"\" + dir.Name);
                CopyFolder(dir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Checks run in this order: source present, target folder created, target not read-only,
        /// source and target in different folders. Then it copies, checks the length and optionally
        /// copies the timestamp. Every failure is reported as an exception rather than a return
        /// value.
        /// </summary>
        private void CopyFile(
            System.IO.FileInfo source, System.IO.FileInfo destination,
            bool preserveFileDate,
            bool overwriteIfExists)
        {
            if (!source.Exists)
            {
                string msg = "File '" + source.FullName + "' does not exist";
                throw new System.IO.FileNotFoundException(msg);
            }
            // make sure the directory exists
            if (destination.Directory != null && !destination.Directory.Exists)
            {
                destination.Directory.Create();
            }
            // check if file is read-only
            if (destination.Exists &&
                (destination.Attributes & System.IO.FileAttributes.ReadOnly)
                    == System.IO.FileAttributes.ReadOnly)
            {
                string msg = "Unable to open file '" + destination.FullName + "' for writing.";
                throw new System.IO.IOException(msg);
            }
            // Comparing folders rather than full names rejects any copy within one folder, not
            // just a copy onto the same file.
            if (source.DirectoryName.Equals(destination.DirectoryName))
            {
                string msg = "Unable to write file '" + source + "' on itself.";
                throw new System.IO.IOException(msg);
            }
            // copy
            System.IO.File.Copy(source.FullName, destination.FullName, overwriteIfExists);
            // check the length and preserve the time if needed
            destination.Refresh();
            // The FileInfo was created before the copy, so the Refresh above is needed for Length
            // to describe the new file. A size mismatch is treated as a partial copy.
            if (source.Length != destination.Length)
            {
                string msg = "Failed to copy full contents from " + source.FullName + " to " +
                    destination.FullName;
                throw new System.IO.IOException(msg);
            }
            if (preserveFileDate)
            {
                // Only the last-write time is carried over; the other timestamps are those of the
                // new copy.
                destination.LastWriteTime = source.LastWriteTime;
            }
        }
        private void _Update_Click(object sender, RoutedEventArgs e)
        {
            OnStartInstalling();
        }

        /// <summary>
        /// Builds the selection string from m_strSelectedUpdateList; entries "2;" and "0;" give
        /// "2;0;". A process that is not the ProgramData copy relaunches the copy elevated with
        /// that selection and closes. The copy itself disables the controls and asks the library to
        /// download. Any exception ends silently in the outer catch.
        /// </summary>
        private void OnStartInstalling()
        {
            try
            {
                _countFeaturesSelected = m_strSelectedUpdateList.Count;
                string strSelectedList = null;
                for (int cnt = 0; cnt < _countFeaturesSelected; cnt++ )
                {
                    Util.LogFile.LogLine(
                        Util.LogFile.LogLevel.LogLevel_Trace,
                        string.Format("m_strSelectedUpdateList[{0}] = {1}", cnt, m_strSelectedUpdateList[cnt]));

                    // strSelectedList starts as null, and concatenation treats null as empty. With
                    // no entries it stays null, so the download branch below is skipped.
                    strSelectedList +=  m_strSelectedUpdateList[cnt];
                }
                _dataFeaturesSelected = strSelectedList;

                Util.LogFile.LogLine(
                    Util.LogFile.LogLevel.LogLevel_Trace,
                    string.Format("selected features are #{0}, total {1}", 
                                    _dataFeaturesSelected, _countFeaturesSelected));

                // Re-run the program with elevated mode
                if (!isAvatar())
                {
                    string appPath;

                    // create or copy avatar to restore
                    try
                    {
                        Util.LogFile.LogLine(
                            Util.LogFile.LogLevel.LogLevel_Trace,
                            "Creating avatar...");
                        // If the copy throws or the returned file is missing, the running
                        // executable itself is launched elevated instead.
                        appPath = copyAvatar();
                        System.IO.FileInfo file = new System.IO.FileInfo(appPath);
                        if (!file.Exists)
                        {
                            Util.LogFile.LogLine(
                                Util.LogFile.LogLevel.LogLevel_Trace,
                                "fatal: can not create avatar.");
                            appPath = Assembly.GetExecutingAssembly().Location;
                        }
                    }
                    catch (SystemException copyEx)
                    {
                        Util.LogFile.LogLine(
                            Util.LogFile.LogLevel.LogLevel_Trace,
                            "fatal: exception catched when creating avatar.");
                        appPath = Assembly.GetExecutingAssembly().Location;
                    }
                    Util.LogFile.LogLine(
                        Util.LogFile.LogLevel.LogLevel_Trace,
                        "Launching avatar...");
                    // release mutex acquired by the main thread
                    (App.Current as App).ReleaseVisibleMutex();

                    // The visible mutex is released just before the launch. If the launch fails,
                    // the mutex is taken back and this window stays open for another try.
                    if (RunElevated(appPath))
                    {
                        Util.LogFile.LogLine(
                            Util.LogFile.LogLevel.LogLevel_Trace,
                            "Avatar started.");
                        // wait until the installer raise its event
                        (App.Current as App).waitForVisibleElevatedAvatar(5000);

                        // The App helper is given 5000 for the elevated copy to report it is
                        // visible. This window then closes, and its Closed handler shuts the
                        // library down.
                        Close();

                    }
                    else
                    {
                        // acquire mutex again
                        (App.Current as App).AcquireVisibleMutex();
                    }

                    // Whether or not the launch worked, this process does not download anything
                    // itself.
                    return;
                }

                // This branch runs only in the ProgramData copy with a non-empty selection. The
                // string, such as "0;2;", goes to the library unchanged, and progress returns
                // through the callback as INFO_DOWNLOAD codes.
                if (!string.IsNullOrEmpty(_dataFeaturesSelected))
                 {
                    _Update.IsEnabled = false;
                    foreach (CheckBox checkFeatureItem in m_ListBox.Items)
                    {
                        checkFeatureItem.IsEnabled = false;
                    }
                    m_pUpdateProgressText.Visibility = System.Windows.Visibility.Visible;
                    ASU_DownloadUpdate(_dataFeaturesSelected);
                    _Update.IsEnabled = false;
                }
            }
            catch (Exception innerEx)
            {
            }
        }
        /// <summary>
        /// Static so it can be bound to the field delegate during field initialization, before the
        /// constructor body runs. It forwards to the current window and may run on the check thread
        /// or on a thread of the native library.
        /// </summary>
        static void UpdateCallBack(int iStatus, string data)
        {
            m_pThisWindow.UpdateUI(iStatus, data);
        }
        #endregion

        #region UI Update Thread
        public delegate void DelegateUpdateUI(int iStatus, string data);
        /// <summary>
        /// BeginInvoke queues the work and returns at once, so notifications from other threads are
        /// handled later, in arrival order, on the window's thread.
        /// </summary>
        public void UpdateUI(int iStatus, string data)
        {
            // when the call back function is not invoked in the original thread of this dialog,
            // need to use primary dispatcher to invoke _UpdateUI to update UI
            if (m_primaryDispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                m_primaryDispatcher.BeginInvoke(
                    new Updates.DelegateUpdateUI(_UpdateUI), iStatus, data);
            }
            else
            {
                _UpdateUI(iStatus, data);
            }
        }
        /// <summary>
        /// Handles one status code per call. An exception inside any case, such as a non-numeric
        /// progress string, ends in the empty catch and leaves the window as it was.
        /// </summary>
        private void _UpdateUI(int iStatus, string data)
        {
            try
            {
                Util.LogFile.LogLine(
                    Util.LogFile.LogLevel.LogLevel_Trace,
                    string.Format("_UpdateUI(int iStatus = {0}, string data).", iStatus));

                switch (iStatus)
                {
                    case (int)UpdateStatus.INFO_DOWNLOADSTART:
                        UpdateProgress(0, string.Format(Properties.Resources.txtUpdateProgressText, "0"));
                        _Update.IsEnabled = false;
                        break;
                    case (int)UpdateStatus.INFO_DOWNLOADCOMPLETE:
                        UpdateProgress(100, string.Format(Properties.Resources.txtUpdateProgressText, "100"));
                        break;
                    case (int)UpdateStatus.INFO_DOWNLOADPROGRESS:
                        // Convert.ToInt32 returns 0 for null data. Values outside the bar's 0 to
                        // 100 range are ignored, so 150 changes nothing.
                        int iProgress = System.Convert.ToInt32(data);
                        if ((iProgress <= m_pUpdateProgress.Maximum) && (iProgress >= m_pUpdateProgress.Minimum))
                        {
                            string progressText = string.Format(Properties.Resources.txtUpdateProgressText, iProgress.ToString());
                            UpdateProgress(iProgress, progressText);
                        }
                        break;
                    case (int)UpdateStatus.ERROR_RETURNUPDATE:
                        OnReturnUpdateAvailable(data);
                        break;
                    case (int)UpdateStatus.ERROR_NOUPDATE:
                        // The no-update screen is set up first. Scheduled and IPC runs then signal
                        // the waiting process and close, while an interactive run keeps the window
                        // open with the message.
                        OnNoUpdateFoundSetUI();

                        if (_bisScheduledInvoking || _bisIpcInvoking)
                        {
                            OnNoUpdateFoundIPC();

                            // close the main window now
                            Util.LogFile.LogLine(
                                Util.LogFile.LogLevel.LogLevel_Trace,
                                "Closing the main window...");
                            m_pThisWindow.Close();
                        }
                        break;
                    case (int)UpdateStatus.INFO_RUN_INSTALLER_START:
                        m_SWUpdater.Text = Properties.Resources.txtInstallUpdate;
                        UpdateProgress(0, "");

                        // From here the user cannot cancel or close. Update, Cancel and the
                        // title-bar close button stay disabled until OnAllDone or an installer
                        // error re-enables them.
                        StartProgressTimer();

                        _Update.IsEnabled = false;
                        _Cancel.IsEnabled = false;
                        EnableCloseButton = false;
                        break;

                    case (int)UpdateStatus.INFO_RUN_INSTALLER_END:
                        UpdateProgress(100, "");
                        break;

                    case (int)UpdateStatus.INFO_ALL_DONE:
                        // The library is shut down straight away. OnAllDone runs when
                        // _OnFinishTimer fires 2 seconds later, so the full bar stays visible
                        // during that time.
                        _InstallProgressTimer.Stop();
                        m_pThisWindow.EndASU();

                        UpdateProgress(100, "");

                        // delay a short while for closing the progress bar
                        _OnFinishTimer.Start();
                        break;
                    // Total progress and installer-launch notices are accepted and ignored.
                    case (int)UpdateStatus.INFO_DOWLOADTOTALPROGRESS:
                        break;
                    case (int)UpdateStatus.INFO_INSTALLER_LAUNCHED:
                        break;
                    // Every other code, whether a named error or an unknown number, is shown as an
                    // error. Scheduled and IPC runs then signal and close, just as when no update
                    // is found.
                    default:    // handle the error
                        handleDownloadError(iStatus, data);
                        if (_bisScheduledInvoking || _bisIpcInvoking)
                        {
                            OnNoUpdateFoundIPC();

                            // close the main window now
                            Util.LogFile.LogLine(
                                Util.LogFile.LogLevel.LogLevel_Trace,
                                "Closing the main window...");
                            m_pThisWindow.Close();
                        }
                        break;

                }
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Sets up the final screen: the completion text, Cancel relabelled as Close, and the
        /// title-bar close button enabled again. The list, the progress area and Install are
        /// hidden.
        /// </summary>
        private void OnAllDone()
        {
            UpdateProgress(0, "");
            m_SWupdateHint.Text = Properties.Resources.txtComplete;
            m_SWupdateHint.Visibility = System.Windows.Visibility.Visible;
            _Update.Visibility = System.Windows.Visibility.Hidden;
            m_ScrollViewer.Visibility =
                System.Windows.Visibility.Hidden;

            m_pUpdateProgress.Visibility =
                 System.Windows.Visibility.Hidden;
            m_pUpdateProgressText.Visibility =
                 System.Windows.Visibility.Hidden;
            m_SWUpdater.Visibility =
                  System.Windows.Visibility.Hidden;

            _Cancel.Visibility = System.Windows.Visibility.Visible;
            _Cancel.Content = Properties.Resources.txtClose;
            _Cancel.IsEnabled = true;
            EnableCloseButton = true;
        }

        /// <summary>
        /// data holds feature names separated by '%%'; "A%%B" gives two boxes named
        /// FeatureCheckBox0 and FeatureCheckBox1. An empty list returns early, before anything is
        /// stored and without showing the window.
        /// </summary>
        private void OnReturnUpdateAvailable(string data)
        {
            Util.LogFile.LogLine(
                Util.LogFile.LogLevel.LogLevel_Trace,
                "Update available on the server.");

            m_SWupdateHint.Text = Properties.Resources.txtSelectUpdate;
            string[] Features = SplitFeatures(data);
            if (Features.Length == 0)
            {
                return;
            }

            _dataFeaturesAvailable = data;
            _countDataFeatures = Features.Length;
#region prepare checkbox group
            CheckBox[] checkBoxGroup = new CheckBox[Features.Length];
            for (int k = 0; k < Features.Length; k++)
            {
                Util.LogFile.LogLine(
                    Util.LogFile.LogLevel.LogLevel_Trace,
                    string.Format("SplitFeatures: Features[{0}] = {1}.", k, Features[k]));
                checkBoxGroup[k] = new CheckBox();
                checkBoxGroup[k].Content = Features[k];
                // Name and Tag both carry the index suffix; the Checked and Unchecked handlers
                // read Tag.
                checkBoxGroup[k].Name = checkboxNamePrefix + k;
                checkBoxGroup[k].Tag = checkboxNamePrefix + k;
                checkBoxGroup[k].Checked += new RoutedEventHandler(UpgradeTruesuiteFeatures_Checked);
                checkBoxGroup[k].Unchecked += new RoutedEventHandler(UpgradeTruesuiteFeatures_Unchecked);
                m_ListBox.Items.Add(checkBoxGroup[k]);
            }
#endregion
            // monitoring download progress in the elevated app
            if (_bisElevatedInvoking)
            {
                // In an elevated relaunch, the indexes from the command line are reapplied.
                // Setting IsChecked raises Checked, which refills m_strSelectedUpdateList, so
                // OnStartInstalling sends the same selection. Indexes outside 0 to count-1 are
                // skipped, so "0;5;" with three features ticks only box 0.
                if (!string.IsNullOrEmpty(_dataFeaturesSelected))
                {
                    string[] SelectedFeatures = 
                        SplitSelectedFeatures(_dataFeaturesSelected);
                    if (SelectedFeatures.Length > 0)
                    {
                        for (int iItem = 0; iItem < SelectedFeatures.Length; iItem++)
                        {
                            int iChecked = Convert.ToInt32(SelectedFeatures[iItem]);

                            if (iChecked >= 0 && iChecked < _countDataFeatures)
                            {
                                checkBoxGroup[iChecked].IsChecked = true;
                            }
                        }
                        if (_bisElevatedInvoking && _bisAdminstrator)
                        {
                            (App.Current as App).notifyElevatedAvatarVisible();
                        }
                        OnStartInstalling();
                    }
                }
            }
            
            // enable IPC updater-UI return
            if (!OnUpdatesAvailableIPC())
            {
                // A false result means the return event was already set or the 21-second wait ran
                // out, so the window closes instead of showing.
                Util.LogFile.LogLine(
                    Util.LogFile.LogLevel.LogLevel_Trace,
                    "Closing the main window...");
                m_pThisWindow.Close();

                return;
            }

            // if it is invoked by scheduler, need to check: 
            // if it was already invoked by user by someone minutes earlier
            if (_bisScheduledInvoking || _bisIpcInvoking)
            {
                // A scheduled or IPC run shows itself only if AcquireVisibleMutex succeeds;
                // otherwise it closes.
                if (!(App.Current as App).AcquireVisibleMutex())
                {
                    Util.LogFile.LogLine(
                        Util.LogFile.LogLevel.LogLevel_Trace,
                        "Closing the main window...");
                    m_pThisWindow.Close();  // close the main window now

                    return;
                }
            }
            // Reaching this point shows the window with the list and the Install button. Install
            // stays disabled until a box is ticked.
            _Update.Visibility = System.Windows.Visibility.Visible;
            m_pUpdateProgressText.Text = "";
            m_pThisWindow.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Only IPC runs take part in the handshake. Other modes, and IPC runs whose return event
        /// cannot be opened, return true and show the dialog. Otherwise the method sets the return
        /// event and waits up to 21 seconds on the manual-reset updates-found event. It returns
        /// true if that event is signalled; if not, it sets the event itself and returns false. The
        /// wait runs on the dispatcher thread, so the hidden window is unresponsive meanwhile.
        /// </summary>
        private bool OnUpdatesAvailableIPC()
        {
            if (_bisIpcInvoking)
            {
                EventWaitHandle eventReturnCheckResult = null;
                try
                {
                    eventReturnCheckResult = EventWaitHandle.OpenExisting(
                        "IPC-Return-Check-TrueSuite-Update-Result-Event-TrueSuite5.0");
                }
                catch (WaitHandleCannotBeOpenedException waitEx)
                {
                    // the event should be always there. If not, the server is missing or
                    // can not be created (UAC), let user register the event
                }
                catch (UnauthorizedAccessException unauthEx)
                {
                    // the event should be always there. If not, the server is missing or
                    // can not be created (UAC), let user register the event
                }
                if (eventReturnCheckResult != null)
                {
                    // WaitOne(1) is a near-instant test of the event's state. If the event is
                    // already set, false is returned and the caller closes the window.
                    if (eventReturnCheckResult.WaitOne(1))   // event is in signal state already
                    {
                        Util.LogFile.LogLine(
                            Util.LogFile.LogLevel.LogLevel_Trace,
                            "eventReturnCheckResult was already in signal state. " +
                            "Exit? Or show the dialog?");

                        return false;
                    }
                    else
                    {
                        EventWaitHandle eventUpdatesFound = null;
                        // The constructor opens the named event if it exists, or creates it
                        // unsignalled. Manual reset keeps it set once any process sets it.
                        eventUpdatesFound = new EventWaitHandle(false, EventResetMode.ManualReset,
                            "IPC-TrueSuite-Updates-Found-Event-TrueSuite5.0");

                        if (eventUpdatesFound != null)
                        {
                            // tell ScheduledApp; updates are available
                            eventReturnCheckResult.Set();
                            const int sleepTimeMS = 21000; // the max wait
                            // wait; then close the window
                            if (!eventUpdatesFound.WaitOne(sleepTimeMS))
                            {
                                // On timeout this process sets the event itself, so any later
                                // waiter finds it signalled.
                                eventUpdatesFound.Set();
                                return false;
                            }
                            else
                            {
                                // update is running now; view the progress?
                            }
                        }
                        else
                        {
                            eventReturnCheckResult.Set();
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the list and Install button with the no-updates message. An elevated
        /// administrator run, which started hidden, notifies the App and shows itself.
        /// </summary>
        private void OnNoUpdateFoundSetUI()
        {
            Util.LogFile.LogLine(
                Util.LogFile.LogLevel.LogLevel_Trace,
                "OnNoUpdateFoundSetUI: No update found.");

            UpdateProgress(0, "");
            m_SWupdateHint.Text = Properties.Resources.txtNoUpdates;
            m_SWupdateHint.Visibility = System.Windows.Visibility.Visible;
            _Update.Visibility = System.Windows.Visibility.Hidden;
            m_ScrollViewer.Visibility =
                System.Windows.Visibility.Hidden;
            // If the current user is adminstrator, show the updater to
            // hint ScheduleApp closes the updater now
            if (_bisElevatedInvoking)
            {
                if (_bisAdminstrator)
                {
                    (App.Current as App).notifyElevatedAvatarVisible();
                    m_pThisWindow.Visibility = System.Windows.Visibility.Visible;
                }
            }            
        }

        /// <summary>
        /// In IPC mode, sets the return event if it can be opened, so the waiting process learns
        /// the check has finished. Returns false in IPC mode and true otherwise.
        /// </summary>
        private bool OnNoUpdateFoundIPC()
        {
            if (_bisIpcInvoking)
            {
                EventWaitHandle eventReturnCheckResult = null;
                try
                {
                    eventReturnCheckResult = EventWaitHandle.OpenExisting(
                        "IPC-Return-Check-TrueSuite-Update-Result-Event-TrueSuite5.0");
                }
                catch (WaitHandleCannotBeOpenedException waitEx)
                {
                    // the event should be always there. If not, the server is missing or
                    // can not be created (UAC), let user register the event
                }
                catch (UnauthorizedAccessException unauthEx)
                {
                    // the event should be always there. If not, the server is missing or
                    // can not be created (UAC), let user register the event
                }
                if (eventReturnCheckResult != null)
                {
                    eventReturnCheckResult.Set();
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the code to a message. ERROR_NOCONNECTION and ERROR_SERVER share one text, and
        /// unlisted codes such as ERROR_COPYFILE get the generic text. The layout is then chosen by
        /// whether the progress bar is visible.
        /// </summary>
        private void handleDownloadError(int iStatus, string data)
        {
            string statusText;
            switch (iStatus)
            {

                case (int)UpdateStatus.ERROR_NOCONNECTION:
                    statusText = Properties.Resources.txtUpdateFailedConnect;
                    break;
                case (int)UpdateStatus.ERROR_SERVER:
                    statusText = Properties.Resources.txtUpdateFailedConnect;
                    break;
                case (int)UpdateStatus.ERROR_FILENOTFOUND:
                    statusText = Properties.Resources.txtUpdateFailedFile;
                    break;
                case (int)UpdateStatus.ERROR_DOWNLOADFILE:
                    statusText = Properties.Resources.txtUpdateFailedDownload;
                    break;
                case (int)UpdateStatus.ERROR_DELETEFILE:
                    statusText = Properties.Resources.txtUpdateFailedDeleteFile;
                    break;
                case (int)UpdateStatus.ERROR_RUNFILE:
                    statusText = Properties.Resources.txtUpdateFailedRunFile;
                    break;
                case (int)UpdateStatus.ERROR_FILECORRUPT:
                    statusText = Properties.Resources.txtUpdateFailedFileCorrupt;
                    break;
                case (int)UpdateStatus.ERROR_NODISKSPACE:
                    statusText = Properties.Resources.txtUpdateFailedDiskSpace;
                    break;
                case (int)UpdateStatus.ERROR_WRITEFILE:
                    statusText = Properties.Resources.txtUpdateFailedWriteFile;
                    break;
                default:
                    statusText = Properties.Resources.txtUpdateFailedGeneric;
                    break;

            }
            // If the current user is adminstrator, show the updater to
            // hint ScheduleApp closes the updater now
            if (_bisElevatedInvoking)
            {
                if (_bisAdminstrator)
                {
                    (App.Current as App).notifyElevatedAvatarVisible();
                    m_pThisWindow.Visibility = System.Windows.Visibility.Visible;
                }
            }
            // the main window shows dialog that discribes the error
            // choices are updated accordingly
            if (m_pUpdateProgress.Visibility == System.Windows.Visibility.Hidden)
            {
                // main window is browsing the support files
                m_SWupdateHint.Text = statusText;
                m_SWupdateHint.Visibility = System.Windows.Visibility.Visible;
                // Connection and server failures leave nothing to choose from, so the list and
                // Install are hidden. Other errors keep the list for another try.
                if (iStatus == (int)UpdateStatus.ERROR_NOCONNECTION
                    || iStatus == (int)UpdateStatus.ERROR_SERVER)
                {
                    m_ScrollViewer.Visibility = System.Windows.Visibility.Hidden;
                    _Update.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                // browsing support files
                UpdateProgress(0, statusText);
                // With the progress area visible, the error text goes into the progress label. A
                // connection failure also replaces the hint and hides the list.
                if (iStatus == (int)UpdateStatus.ERROR_NOCONNECTION
                    || iStatus == (int)UpdateStatus.ERROR_SERVER)
                {
                    m_SWupdateHint.Text = Properties.Resources.txtUpdateFailedConnect;
                    m_SWupdateHint.Visibility = System.Windows.Visibility.Visible;
                    m_ScrollViewer.Visibility =
                        System.Windows.Visibility.Hidden;
                }
                else   // installing required software
                {
                    // Any other failure returns to the selection state: the timer stops, the boxes
                    // are enabled again, the bar goes back to 0, and Install, Cancel and the close
                    // button are usable again. The ticks and m_strSelectedUpdateList are left as
                    // they were, so a retry sends the same selection.
                    m_SWupdateHint.Text = Properties.Resources.txtSelectUpdate;
                    _InstallProgressTimer.Stop();
                    foreach (CheckBox checkFeatureItem in m_ListBox.Items)
                    {
                        checkFeatureItem.IsEnabled = true;
                    }
                    UpdateProgress(0, "");

                    _Update.Visibility = System.Windows.Visibility.Visible;
                    m_ScrollViewer.Visibility =
                        System.Windows.Visibility.Visible;

                    m_pUpdateProgress.Visibility =
                         System.Windows.Visibility.Visible;
                    m_pUpdateProgressText.Visibility =
                         System.Windows.Visibility.Visible;
                    m_SWUpdater.Visibility =
                        System.Windows.Visibility.Visible;

                    _Cancel.Visibility = System.Windows.Visibility.Visible;
                    _Cancel.IsEnabled = true;
                    EnableCloseButton = true;

                    _Update.Visibility = System.Windows.Visibility.Visible;
                    _Update.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Splits "0;2;" into {"0","2"}; RemoveEmptyEntries drops the empty piece after the
        /// trailing ';'.
        /// </summary>
        private string[] SplitSelectedFeatures(string words)
        {
            string[] splitoperator = { ";" };
            string[] splitWords;
            splitWords = null;
            splitWords = words.Split(splitoperator, StringSplitOptions.RemoveEmptyEntries);
            return splitWords;
        }

        /// <summary>
        /// Splits on the two-character "%%" separator. "A%%%%B" gives {"A","B"}, because the empty
        /// piece between the separators is dropped.
        /// </summary>
        private string[] SplitFeatures(string words)
        {
            string[] splitoperator = { "%%" };
            string[] splitWords;
            splitWords = null;
            splitWords = words.Split(splitoperator, StringSplitOptions.RemoveEmptyEntries);
            return splitWords;
        }

        /// <summary>
        /// Sets the bar value and its label together; callers pass values from 0 to 100.
        /// </summary>
        private void UpdateProgress(int progressValue, string progressStatus)
        {
            m_pUpdateProgress.Value = progressValue;
            m_pUpdateProgressText.Text = progressStatus;
        }

        private void UpgradeTruesuiteFeatures_Checked(object sender, RoutedEventArgs e)
        {
            // A Tag of "FeatureCheckBox3" minus the 15-character prefix gives "3", which is stored
            // as "3;".
            string selectFeature = ((CheckBox)sender).Tag.ToString();
            string selectIndex = selectFeature.Remove(0, checkboxNamePrefix.Length);

            m_strSelectedUpdateList.Add(selectIndex + ";");

            UpdateButtonStatus();
        }

        private void UpgradeTruesuiteFeatures_Unchecked(object sender, RoutedEventArgs e)
        {
            string selectFeature = ((CheckBox)sender).Tag.ToString();
            string selectIndex = selectFeature.Remove(0, checkboxNamePrefix.Length);

            // List.Remove drops only the first matching entry. Each Checked event adds one entry
            // and each Unchecked event removes one, so the list mirrors the ticked boxes.
            m_strSelectedUpdateList.Remove(selectIndex + ";");

            UpdateButtonStatus();
        }

        /// <summary>
        /// Enables Install while at least one entry exists. When there is a selection, the progress
        /// area is shown for administrators and hidden for non-administrators; with no selection it
        /// is always hidden.
        /// </summary>
        private void UpdateButtonStatus()
        {
            if (m_strSelectedUpdateList.Count > 0)
            {
                _Update.IsEnabled = true;
                if (_bisAdminstrator)
                {
                    m_SWUpdater.Visibility = System.Windows.Visibility.Visible;
                    m_pUpdateProgress.Visibility = System.Windows.Visibility.Visible;
                    m_pUpdateProgressText.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_SWUpdater.Visibility = System.Windows.Visibility.Hidden;
                    m_pUpdateProgress.Visibility = System.Windows.Visibility.Hidden;
                    m_pUpdateProgressText.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                _Update.IsEnabled = false;
                m_SWUpdater.Visibility = System.Windows.Visibility.Hidden;
                m_pUpdateProgress.Visibility = System.Windows.Visibility.Hidden;
                m_pUpdateProgressText.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        #endregion Update UI

        #region Inialize UI
        /// <summary>
        /// Runs from the constructor while the window is still hidden. It sets the logos, the
        /// shield icon, the checking message and the button texts, and keeps Install disabled until
        /// a feature is ticked.
        /// </summary>
        private void InitializeUI()
        {
            _AboutLogo.Visibility = System.Windows.Visibility.Visible;
            _AboutPELogo.Visibility = System.Windows.Visibility.Collapsed;
            setShieldIcon();

            _Update.IsEnabled = false;

            m_SWupdateHint.Text = Properties.Resources.txtUpdateChecking;

            m_SWupdateHint.Visibility = System.Windows.Visibility.Visible;

            m_SWUpdater.Text = Properties.Resources.txtDownloadProgress;

            _Cancel.Content = Properties.Resources.txtCancel;
            _updateButtonText.Text = Properties.Resources.txtInstall;
            m_pUpdateProgressText.Text = string.Format(Properties.Resources.txtUpdateProgressText, "0");
        }
        #endregion Inialize UI

        #region Check for update
        /// <summary>
        /// Entry point of the background thread. A non-zero ASU_Initialize result, or any
        /// exception, is reported through m_CallBack as ERROR_NOUPDATE. That way hidden scheduled
        /// and IPC runs still signal and close instead of staying hidden.
        /// </summary>
        private void StartCheckForUpdate()
        {
            try
            {
                int iret = ASU_Initialize(m_CallBack, null);
                if (iret == 0)
                {
                    CSystemInfo pSystemInfo = new CSystemInfo();
                    // The encrypted system description from CSystemInfo is the only argument to
                    // the check call.
                    string strSysInfo = pSystemInfo.GetEncryptedInfo(); ;

                    if (_bisElevatedInvoking)
                    {
                        // elevated mode; get the features selected last time
                        string strCmdLine = Environment.CommandLine;
                        // The selection is read before ASU_CheckForUpdate, so it is already in
                        // place when ERROR_RETURNUPDATE arrives and OnReturnUpdateAvailable
                        // reapplies it.
                        if (Environment.CommandLine.Contains("**"))
                        {
                            // get the string after the last "*"
                            try
                            {
                                const string terminator = "*";
                                if (strCmdLine.Length > 0)
                                {
                                    // Searches backward from the last character across the whole
                                    // string for '*'. For a command line ending in
                                    // "Elevated"**0;2;, this finds the second '*', and the
                                    // substring after it is "0;2;".
                                    int StartIndex = strCmdLine.LastIndexOf(terminator,
                                                                            strCmdLine.Length - 1,
                                                                            strCmdLine.Length);
                                    StartIndex++;
                                    _dataFeaturesSelected =
                                        strCmdLine.Substring(StartIndex, strCmdLine.Length - StartIndex);
                                }
                            }
                            catch (Exception innerEx)
                            {
                            }
                        }
                    }
                    ASU_CheckForUpdate(strSysInfo);

                    Util.LogFile.LogLine(
                        Util.LogFile.LogLevel.LogLevel_Trace,
                        "ASU_CheckForUpdate() called.");
                }
                else
                {
                    Util.LogFile.LogLine(
                        Util.LogFile.LogLevel.LogLevel_Trace,
                        string.Format("ASU_Initialize() failed with {0}.", iret));
                    m_CallBack((int)UpdateStatus.ERROR_NOUPDATE, null);
                }
            }
            catch (Exception e)
            {
                Util.LogFile.LogLine(
                    Util.LogFile.LogLevel.LogLevel_Trace,
                    string.Format("StartCheckForUpdate() failed."));
                m_CallBack((int)UpdateStatus.ERROR_NOUPDATE, null);
            }
        }
        #endregion check for update
        private void DialogBase_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
