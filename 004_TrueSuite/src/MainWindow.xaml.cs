/*
 * Main window of a WPF launcher. The constructor turns away the Guest role and the built-in
 * Administrator account, sets right-to-left layout for Arabic or Hebrew UI cultures, starts an
 * update checker, and copies identity fields into application settings. It then wires finger,
 * enrollment, sensor and search events, loads shortcuts into a filtered CollectionViewSource, and
 * queues HandleStartupAuthentication on the dispatcher. That method chooses a view from sensor
 * presence and enrollment state, and the View dependency property's change callback sets the
 * visibility of the child controls for each ViewState. Enrollment, sensor and finger notifications
 * are posted to the dispatcher before they touch controls, and OnClosed gives focus back to a
 * launching browser window and removes the session and device hooks.
 */
#define DOTNET45

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using TrueSuite.Util;
using TrueSuite.Data;
using Microsoft.Win32;

using TrueSuite.Controls;
using TrueSuite.Controls.Hand;
using TrueSuite.Controls.QuickLaunch;
using TrueSuite.Dialogs;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Documents;
using System.Printing;
using Forms = System.Windows.Forms;
using DownloadManager;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Globalization;
using BioLayerAdapter;

namespace TrueSuite
{
    /// <summary>
    /// A simple main window for the QuickLaunch application
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        #region Variables
        //to identify whether the type of switching user is Fast user switching or desktop switching
        //user switching type Flag is 0==>for this session selected
        private const int NOTIFY_FOR_THIS_SESSION = 0;
        /// <summary>
        /// Set to true by Enrollment_OnEnrollmentCompleted only when the result is Failed, and
        /// cleared again when the next enrollment starts. While it is true, UpdateView forces
        /// showHand on, so the hand or hot-key panel replaces the enrollment video even for calls
        /// that asked to keep the video.
        /// </summary>
        private bool _EnrollmentFailed;

        //to store the quick launch icons form Db
        private ShortcutItemList _QuickLaunchList;
        /// <summary>
        /// Created by LoadShortcuts over _QuickLaunchList and null until then. It also stays null
        /// if TrueAPI failed to initialise. The search and filter handlers test it for null before
        /// calling UpdateQuickLaunchList, which dereferences it without a check.
        /// </summary>
        public CollectionViewSource QuickLaunchView;
        /// <summary>
        /// Nullable, so null is a legal value. It starts as Personal in the constructor and is
        /// replaced whenever the enrollment control raises OnFilterChanged while QuickLaunchView
        /// exists.
        /// </summary>
        internal ShortcutKind? ShortcutKindFilter;
        /// <summary>
        /// Created anew in FirstEnrollment each time a browser hand-over is stored; it is null
        /// until that happens.
        /// </summary>
        private BioLayerAdapter.BioLayer objBioLayer;
        private TrueSuite.Data.TrueAPI _trueAPI;
        /// <summary>
        /// The full command line from Environment.GetCommandLineArgs, so index 0 is the program
        /// itself. Exactly five entries mark a browser launch. FirstEnrollment then reads [1] as
        /// the account, [2] as the password and [3] as the URL, and OnClosed reads [4] as a decimal
        /// window handle.
        /// </summary>
        private string[] strParameters;
        /// <summary>
        /// Set when the command line has exactly five entries. OnClosed reads it to hand focus back
        /// to the browser window, and any click on the enrollment control's buttons clears it,
        /// which cancels that hand-back.
        /// </summary>
        public bool _LaunchFromBrowser;
        /// <summary>
        /// Kept in a static field so the delegate given to the native InstallDeviceConnectionHook
        /// stays referenced while native code may call it. A delegate reachable only from unmanaged
        /// code can be collected by the garbage collector.
        /// </summary>
        private static BioLayConvert.ConversationCallbackDelegate _deviceConnectionCallback;
        /// <summary>
        /// The finger control that most recently entered FingerEnrolling, set in
        /// FingerStatusCallback before DoEnrolment runs. DoEnrollmentComplete writes the final
        /// status onto it, so it must be non-null by the time a completion is processed.
        /// </summary>
        private FingerControl _enrollingFinger;
        /// <summary>
        /// Set to true when the FirstEnrollment view callback starts enrollment of the right index
        /// finger by itself. SetEnrollmentStartText then shows the right-index prompt instead of
        /// the generic one, and every completed enrollment resets it to false.
        /// </summary>
        public bool _DefaultFingerIndex;
        /// <summary>
        /// Written only by _SearchTextBox_OnSearchModeChanged together with _SearchBoxText. The
        /// filter reads only the text, not this mode.
        /// </summary>
        internal TextBoxMode _SearchBoxMode;
        /// <summary>
        /// A snapshot of the search box text, taken when the search mode changes rather than on
        /// every keystroke. An empty or null value turns off text matching in
        /// QuickLaunchView_Filter.
        /// </summary>
        internal string _SearchBoxText;
        /// <summary>
        /// Set to true in OnClosed. HandleStartupAuthentication checks it so that it does not call
        /// Application.Shutdown for a window that has already closed; when it is true, an
        /// authentication failure falls through to the Launch view instead.
        /// </summary>
        private bool _bClosed;
        /// <summary>
        /// Static, so all windows share one value. It is written by HandleStartupAuthentication and
        /// by UpdateUI on sensor arrival or removal. ShowHand and the Launch case of the view
        /// callback read it to choose between the hand control (sensor present) and the hot-key
        /// control (no sensor).
        /// </summary>
        public static bool _sensorConnected = false;
        #endregion

        #region Imports
        /// <summary>
        /// To get the current active window
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Registers a window handle for terminal-services session change notifications;
        /// MainWindow_Loaded calls it with flag 0, meaning only this session. OnClosed undoes it
        /// with WTSUnRegisterSessionNotification on the same handle.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        protected static extern bool WTSRegisterSessionNotification(IntPtr hWnd, int dwFlags);//注册会话登录，登出通知

        [DllImport("wtsapi32.dll", SetLastError = true)]
        protected static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd); //Request removal from receiving notifications

        [DllImport("user32.dll")]
        static extern bool EndDialog(IntPtr hDlg, out IntPtr nResult);

        [DllImport("user32.dll")]
        static extern int GetWindowRect(IntPtr hwnd, ref Rect lpRect);

        /// <summary>
        /// Used with BringWindowToTop in OnClosed to move the browser window, whose handle arrives
        /// as the fifth command-line entry, back to the front.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        static extern int BringWindowToTop(IntPtr hwnd);
        #endregion

        #region QuickLaunchListLoaded Event
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);
        /// <summary>
        /// Whether the Quick Launch icons CollectionViewSource has been loaded or not
        /// </summary>
        internal delegate void QuickLaunchListLoaded(CollectionViewSource QuickLaunchList);
        /// <summary>
        /// Raised once, at the end of LoadShortcuts, with the newly built view source. Handlers
        /// attached after that call are not given the view by this event.
        /// </summary>
        internal event QuickLaunchListLoaded OnQuickLaunchListLoaded;
        #endregion

        /// <summary>
        /// Dispatcher.BeginInvoke takes a System.Delegate, and a C# method group cannot be
        /// converted to that type directly. These private delegate types give each posted method a
        /// concrete type to be wrapped in.
        /// </summary>
        private delegate void VoidDelegate();
        private delegate void UpdateUIDelegate(bool status);
        private delegate void UpdateViewDelegate(ViewState view, bool rePlayVideo, bool showHand);
        private delegate void SetEnrollmentStartTextDelegate();

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the TrueSuite application class
        /// </summary>
        public MainWindow()
        {
            // The constructor order matters. TrueAPI is created first, then InitializeComponent
            // creates the named controls that every later step uses. Event wiring comes before
            // LoadShortcuts, and the closing of the splash screen and the startup authentication
            // are posted to the dispatcher, so they run only after this constructor returns.
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "------------Enter MainWindow()------------");
            try
            {
                // A failed TrueAPI start is logged and leaves _trueAPI null. The window is still
                // built, but the `_trueAPI != null` block below is skipped, so no events, theme or
                // shortcuts are set up, and the end of the constructor posts Close.
                try
                {
                    // Store a reference to our shared trusted data
                    _trueAPI = new TrueSuite.Data.TrueAPI();
                }
                catch (TrueAPIInitFailedException)
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Fatal, @"TrueSuite", @"TrueAPI failed initialization.");
                    _trueAPI = null;
                }
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Bef InitializeComponent() in MainWindow()");
                // This call must come before the account check and the right-to-left block,
                // because both use named controls such as _MenuBar, _QuickLaunch and _Grid that
                // exist only after it runs.
                InitializeComponent();
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Aft InitializeComponent() in MainWindow()");
                #region whether the owner of process is Guest
                //check whether the owner of process is Guest 
                WindowsPrincipal wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // A SID ends with the relative identifier 500 only for the machine's built-in
                // Administrator account. The suffix test below therefore rejects that single
                // account and not other members of the Administrators group.
                String strUserSid = WindowsIdentity.GetCurrent().User.ToString();
                // For either rejected account, the splash is told to close before the modal
                // message box is shown. Close is posted rather than called, so the rest of this
                // constructor still runs; the queued Close uses Normal priority, which runs before
                // the Input-priority startup authentication posted later.
                if (wp.IsInRole(WindowsBuiltInRole.Guest))
                {
                    // If the user is guest, Quit
                    CloseSplashScreen();
                    Forms.MessageBox.Show(Properties.Resources.txtNotAllowGuestAndAdminEnroll, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand);
                    this.Dispatcher.BeginInvoke(new VoidDelegate(Close));
                }
                else
                {
                    //if system administrator login, then cannot be enrolled
                    //judge whether the user is system administrator, 
                    //t&is only valid for unmanaged account, for managed mode, 
                    //the management console deny admin enrollment
                    if (strUserSid.EndsWith("-500"))
                    {
                        // If the user is administrator, Quit
                        CloseSplashScreen();
                        Forms.MessageBox.Show(Properties.Resources.txtNotAllowGuestAndAdminEnroll, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand);
                        this.Dispatcher.BeginInvoke(new VoidDelegate(Close));
                    }
                }
                #endregion
                // Takes the language part of the UI culture. For a specific culture such as
                // "he-IL", the parent gives "he"; a neutral culture such as "ar" is used as it is.
                // Only "ar" and "he" switch these six elements to right-to-left.
                String languageDesignation = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                if (languageDesignation == "ar" || languageDesignation == "he")
                {
                    _MenuBar.FlowDirection = FlowDirection.RightToLeft;
                    _QuickLaunchEnrollment._RightVideoViewer.FlowDirection = FlowDirection.RightToLeft;
                    _QuickLaunchEnrollment._DetailViewer.FlowDirection = FlowDirection.RightToLeft;
                    _QuickLaunch.FlowDirection = FlowDirection.RightToLeft;
                    _QuickLaunchGrid.FlowDirection = FlowDirection.RightToLeft;
                    _Grid.FlowDirection = FlowDirection.RightToLeft;
                }
                BioLayConvert.RecordOperationTime();
                // The command-line array is saved for the whole window lifetime, because
                // FirstEnrollment and OnClosed read it long after construction.
                strParameters = Environment.GetCommandLineArgs();
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Environment.GetCommandLineArgs()");
                if (null != strParameters && 5 == strParameters.Length)
                {
                    _LaunchFromBrowser = true;
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Launch From Browser");
                }
                // This runs before the `_trueAPI != null` test, so the update checker is started
                // even when TrueAPI failed and the window is about to close.
                CheckSoftwareUpdate(true);
                ShortcutKindFilter = ShortcutKind.Personal;
                if (_trueAPI != null)
                {
                    // Get the HCard information
                    UpdateHCard();
                    #region Load Application Theme
                    // Start with default theme

                    if (Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Title = Properties.Settings.Default.AppPEName;
                    }
                    else
                    {
                        Title = Properties.Settings.Default.AppName;
                    }
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Bef LoadDefaultTheme() in MainWindow()");
                    ((App)System.Windows.Application.Current).LoadDefaultTheme();
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Aft LoadDefaultTheme() in MainWindow()");
                    #endregion
                    #region Event Load
                    // Pass finger status notifications on toward quick launch enrollment control
                    FingerControl.OnFingerStatusChanged += new FingerControl.FingerStatusChanged(FingerControl_OnFingerStatusChanged);
                    // Pass button clicks on toward quick launch detail control
                    _QuickLaunchEnrollment._DetailViewer.OnButtonClickedEvent += new DetailViewer.ButtonClickedEvent(_DetailViewer_OnButtonClickedEvent);
                    // Button clicks from the enrollment control reach
                    // _QuickLaunchEnrollment_OnButtonClickedEvent, which clears _LaunchFromBrowser
                    // on every click.
                    _QuickLaunchEnrollment.OnButtonClickedEvent += new QuickLaunchEnrollment.ButtonClickedEvent(_QuickLaunchEnrollment_OnButtonClickedEvent);

                    // Subscribe to enrollment events
                    Enrollment.OnEnrollmentStarted += new Enrollment.EnrollmentStarted(Enrollment_OnEnrollmentStarted);
                    // The progress, start and completion handlers only post work to the
                    // dispatcher; all control updates happen in the Do… and SetEnrollmentStartText
                    // methods on the window's thread.
                    Enrollment.OnEnrollmentProgress += new Enrollment.EnrollmentProgress(Enrollment_OnEnrollmentProgress);
                    Enrollment.OnEnrollmentCompleted += new Enrollment.EnrollmentCompleted(Enrollment_OnEnrollmentCompleted);

                    // OnSensorStatusChanged is static. This subscription therefore keeps the
                    // window referenced from a static event for the rest of the process, and
                    // DeviceConnectionCallback reaches this instance through it.
                    OnSensorStatusChanged += new SensorStatusChanged(MainWindow_OnSensorStatusChanged);
                    _QuickLaunchEnrollment.OnFilterChanged += new QuickLaunchEnrollment.FilterChangedEvent(_QuickLaunch_OnFilterChanged);

                    // Only the delegate is created here. The native hook is installed later, in
                    // HandleStartupAuthentication, and removed in OnClosed.
                    _deviceConnectionCallback = new BioLayConvert.ConversationCallbackDelegate(DeviceConnectionCallback);

                    _QuickLaunchGrid._SearchTextBox.OnSearchModeChanged += new SearchTextbox.SearchModeChanged(_SearchTextBox_OnSearchModeChanged);

                    #endregion

                    // Load the ClickIcons
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Bef LoadShortcuts() in MainWindow()");
                    // Runs after the handlers above are attached, so the filter handlers find
                    // QuickLaunchView ready when they are first raised by the user.
                    LoadShortcuts();
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "Aft LoadShortcuts() in MainWindow()");
                    #region Close Splash Screen

                    // Posted at Loaded priority, so the splash is signalled only after pending
                    // layout and rendering work at higher priorities has run and the window can be
                    // seen.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                                                    new System.Windows.Threading.DispatcherOperationCallback(delegate(object d)
                                                    {
                                                        CloseSplashScreen();
                                                        return null;
                                                    }), this);

                    #endregion
                    // ShortcutItem.OnItemDeleted is a static event raised for any item. The
                    // handler removes the item from this window's list only if the list holds it.
                    ShortcutItem.OnItemDeleted += new ShortcutItem.HiddenChangedDelegate(ShortcutItem_OnItemDeleted);
                    // The dependency property's default is Launch, so PreLaunch is assigned here
                    // to get a real change. The callback then hides every panel until startup
                    // authentication chooses a view, and a later assignment of Launch fires the
                    // callback again.
                    View = ViewState.PreLaunch;
                    // Wait for the interface to settle and then do the initial authentication and launch logic.
                    this.Dispatcher.BeginInvoke(new VoidDelegate(HandleStartupAuthentication), System.Windows.Threading.DispatcherPriority.Input);
                    this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
                }
            }
            catch (Exception exception)
            {
                // Any failure in construction is logged and then thrown again, so the caller
                // creating the window still sees the exception.
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, @"TrueSuite", @"MainWindow", exception);
                throw exception;
            }
            // Attached outside the try block and outside the TrueAPI test, so Enrollment.Destroy
            // runs on closing even when TrueAPI failed to start.
            Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Information, "------------Leave MainWindow()------------");
            // Without TrueAPI none of the window's features were wired up, so a Close is queued
            // and runs once the dispatcher processes it.
            if (_trueAPI == null)
            {
                this.Dispatcher.BeginInvoke(new VoidDelegate(Close));
            }
        }
        #endregion

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Releases the enrollment layer while the window is still closing, before OnClosed
            // removes the hooks.
            Enrollment.Destroy();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The HWND exists only once the window has been loaded, which is why session
            // registration happens here and not in the constructor. The result is only logged; a
            // failed registration does not stop the window.
            bool result = WTSRegisterSessionNotification(this._HwndSource.Handle, NOTIFY_FOR_THIS_SESSION);
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"WTSRegisterSessionNotification return " + result.ToString());
        }
        #region  maintain software update
        /// <summary>
        /// Check whether the new version software is avalible by Checkupdate.exe
        /// </summary>
        public void CheckSoftwareUpdate(bool bScheduled)
        {
            // Runs the external update checker without waiting for it. The path comes from the
            // TBA_HOME value under the product's HKLM key; a missing key, an empty value or a
            // missing executable is logged or skipped and nothing is started.
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\RenviNia\TrueSuite");
                if (key != null)
                {

                    // Convert.ToString turns a missing value (null) into an empty string, so the
                    // empty-string test below covers an absent value too.
                    string path = Convert.ToString(key.GetValue(@"TBA_HOME"));
                    if (path != null && "" != path)
                    {
                        //NextNotificationCounter Check if the software Can be updated
                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Software\RenviNia\TrueSuite\TBA_HOME found");
                        // The file name is appended to the stored path with no separator added, so
                        // the value must already end in a backslash. For example, "C:\App\"
                        // becomes "C:\App\CheckUpdate.exe".
                        string str = path + @"CheckUpdate.exe";
                        if (File.Exists(str))
                        {

                            ProcessStartInfo info = new ProcessStartInfo(@str);
                            info.WindowStyle = ProcessWindowStyle.Hidden;
                            if (bScheduled)
                            {
                                // Scheduled calls, which are every call shown here, pass the
                                // single argument "Scheduled"; the checker decides what that
                                // means.
                                info.Arguments = @"Scheduled";
                            }
                            // Only a Win32Exception from starting the process is caught below. Any
                            // other exception, including one from the registry calls, goes to the
                            // caller, and in that case the key is not closed.
                            System.Diagnostics.Process.Start(info);
                        }
                        else
                        {
                            LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, str + @"not exist");
                        }
                    }
                    key.Close();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Failed to launch
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, @"MainWindow.CheckSoftwareUpdate", @"threw", ex);
            }
        }
        #endregion
        #region  maintain the H-Card

        /// <summary>
        /// Copies identity properties from TrueAPI into application settings and saves them. It
        /// then derives first and last names, the Registered flag, the Windows-password flag and
        /// the status bar's visibility. It must run after InitializeComponent, because it sets
        /// _StatusBorder and _MainMenu directly.
        /// </summary>
        public void UpdateHCard()
        {
            //FullName is chang to 'First LastName'
            Properties.Settings.Default.FullName = _trueAPI.GetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_FullName);
            int comma = 0;
            if (Properties.Settings.Default.FullName != string.Empty)
            {
                // The name is split at the first comma when that comma is neither the first nor
                // the last character. For example, "Doe,John" gives FirstName "Doe", LastName
                // "John" and FullName "Doe John". With "Doe, John", LastName is " John" with a
                // leading space, and FullName becomes "Doe  John" with two spaces.
                comma = Properties.Settings.Default.FullName.IndexOf(@",");
                //fullname's format is "LastName, FirstName"
                if ((comma > 0) && (comma < Properties.Settings.Default.FullName.Length - 1))
                {
                    Properties.Settings.Default.FirstName = Properties.Settings.Default.FullName.Substring(0, comma);
                    Properties.Settings.Default.LastName = Properties.Settings.Default.FullName.Substring(comma + 1);
                    Properties.Settings.Default.FullName = Properties.Settings.Default.FullName.Replace(@",", @" ");
                }
                else
                {
                    // With no usable comma, the first space is tried in the same way: "John Smith"
                    // gives FirstName "John" and LastName "Smith". A single word such as "John",
                    // or a space only at the start or end, clears both parts. An empty FullName
                    // leaves both settings as they were saved before.
                    comma = Properties.Settings.Default.FullName.IndexOf(@" ");
                    if (comma > 0 && comma < Properties.Settings.Default.FullName.Length - 1)
                    {
                        Properties.Settings.Default.FirstName = Properties.Settings.Default.FullName.Substring(0, comma);
                        Properties.Settings.Default.LastName = Properties.Settings.Default.FullName.Substring(comma + 1);
                    }
                    else
                    {
                        Properties.Settings.Default.FirstName = string.Empty;
                        Properties.Settings.Default.LastName = string.Empty;
                    }
                }
            }
            Properties.Settings.Default.Country = _trueAPI.GetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_Country);
            Properties.Settings.Default.Zip = _trueAPI.GetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_ZIP);
            Properties.Settings.Default.Email = _trueAPI.GetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_Email);
            // A non-empty name or e-mail counts as registered. In that case the status bar is
            // hidden, it is turned off for later runs, and the settings are saved at once.
            if (Properties.Settings.Default.FullName != string.Empty || Properties.Settings.Default.Email != string.Empty)
            {
                _MainWindow._StatusBorder.Visibility = Visibility.Collapsed;
                _MainWindow._StatusBorder.Height = 0;
                Properties.Settings.Default.Registered = true;
                Properties.Settings.Default.ShowStatusBar = false;
                Properties.Settings.Default.Save();
            }
            else
            {
                Properties.Settings.Default.Registered = false;
            }

            
            // default value is no windows password, because sometime user might remove windows password externally.
            BioLayConvert.WINBIO_CREDENTIAL_STATE winbio_credential_state;
            // Only the two definite states change IsSetWindowsPW. Any other state reported leaves
            // the value that was saved earlier.
            BioLayConvert.GetWinlogonCredentialState(out winbio_credential_state);
            if (winbio_credential_state == BioLayConvert.WINBIO_CREDENTIAL_STATE.WINBIO_CREDENTIAL_SET)
                Properties.Settings.Default.IsSetWindowsPW = true;
            else if (winbio_credential_state == BioLayConvert.WINBIO_CREDENTIAL_STATE.WINBIO_CREDENTIAL_NOT_SET)
                Properties.Settings.Default.IsSetWindowsPW = false;
            // The radio button's Tag carries the password state as the string "on" or "off".
            _MainMenu._SetUpWinPwdRadioButton.Tag = Properties.Settings.Default.IsSetWindowsPW ? @"on" : @"off";



            Properties.Settings.Default.Save();


            // This also covers users who are not registered but turned the bar off with the "do
            // not show again" checkbox.
            if (!Properties.Settings.Default.ShowStatusBar)
            {
                _MainWindow._StatusBorder.Visibility = Visibility.Collapsed;
                _MainWindow._StatusBorder.Height = 0;
            }

        }
        #endregion  maintain the H-Card
        #region Closed
        /// <summary>
        /// Opens the named manual-reset event, or creates it unsignalled if it does not exist yet,
        /// and sets it for the splash screen process to see. Calling it twice, from an account
        /// rejection and from the posted close, only sets an event that is already signalled.
        /// </summary>
        void CloseSplashScreen()
        {
            using (EventWaitHandle startedEvent = new EventWaitHandle(
                false, EventResetMode.ManualReset, @"CloseSplashScreenEvent-TrueSuite5.0-SplashScreen"))
            {
                // Set the event
                startedEvent.Set();
            }
        }
        #endregion
        #region whether the hardware connected
        internal delegate void SensorStatusChanged(bool status);
        internal static event SensorStatusChanged OnSensorStatusChanged;

        /// <summary>
        /// The only native message value that DeviceConnectionCallback acts on; every other message
        /// is ignored.
        /// </summary>
        const uint BIOLAY_ON_DEVICE_SNIFFER = 0x0020;
        /// <summary>
        /// Called by the native device hook, possibly outside the UI thread. The action code in
        /// wParam is mapped to the static OnSensorStatusChanged event: arrival raises true and
        /// removal raises false, while other actions and messages raise nothing. It returns 0 in
        /// every case.
        /// </summary>
        public static int DeviceConnectionCallback(IntPtr pCallbackContext, UInt32 uiMessage, UIntPtr wParam, IntPtr lParam)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, String.Format("DeviceConnectionCallback (uiMessage,wParam,lParam) {0} {1} {2}", uiMessage, wParam, lParam));
            switch (uiMessage)
            {
                case BIOLAY_ON_DEVICE_SNIFFER:
                    BioLayConvert.teTM_ACTION_REQUEST deviceChange = (BioLayConvert.teTM_ACTION_REQUEST)wParam.ToUInt32();
                    switch (deviceChange)
                    {
                        case BioLayConvert.teTM_ACTION_REQUEST.TM_ACTION_REQ_DEVICE_ARRIVAL:
                            if (null != OnSensorStatusChanged)
                            {
                                OnSensorStatusChanged(true);
                            }
                            break;
                        case BioLayConvert.teTM_ACTION_REQUEST.TM_ACTION_REQ_DEVICE_REMOVE:
                            if (null != OnSensorStatusChanged)
                            {
                                OnSensorStatusChanged(false);
                            }
                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
            return 0;
        }
        private void MainWindow_OnSensorStatusChanged(bool status)//5.0
        {
            // Moves the sensor change onto the window's dispatcher, because the event may be
            // raised on the hook's thread and UpdateUI sets control visibility.
            this.Dispatcher.BeginInvoke(new UpdateUIDelegate(UpdateUI), new Object[] { status });
        }

        internal delegate void UpdatedUIControl(bool status);
        internal static event UpdatedUIControl OnUpdatedUIControl;
        /// <summary>
        /// Runs on the UI thread. The sensor state and macros are always updated, but the layout is
        /// left alone during Enrollment or FirstEnrollment so an enrollment in progress is not
        /// disturbed, and PreLaunch returns early. In other views, the hand control, FUS and LED
        /// are shown when a sensor is present, and the hot-key control is shown when none is.
        /// </summary>
        private void UpdateUI(bool status)//5.0
        {
            Enrollment._firstTime = status;
            _sensorConnected = status;
            _trueAPI.LoadMacros();
            if (View != ViewState.Enrollment && ViewState.FirstEnrollment != View)
            {
                if (View == ViewState.PreLaunch)
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"receiving SensorStatusChanged when the ViewState is PreLaunch, ignore it.");
                    return;//If the current state is PreLaunch, ignore sensor status changed event.
                }
                //Hard code these UI changes here is not a best way, but I'm lazy : - )
                _QuickLaunchEnrollment._HandControl.Visibility = status ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                _QuickLaunchEnrollment._HotKeyControl.Visibility = status ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;

                _QuickLaunch._QuickLaunchSetting._FUS.Visibility = status ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                _QuickLaunch._QuickLaunchSetting._LED.Visibility = status ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

                // only show hints when sensor isn't connected and no user movement.
                if (!status && !Properties.Settings.Default.IsUserDragedIcon)
                {
                    _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtQuickLaunchHint, DetailViewer.MessageFlags.None);
                }

                if (null != OnUpdatedUIControl)
                {
                    // This method runs on the window's thread, so CurrentDispatcher is the
                    // window's dispatcher. Subscribers are therefore called after UpdateUI
                    // returns, not inside it.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new UpdatedUIControl(OnUpdatedUIControl), new Object[] { status });
                }
            }
        }
        #endregion

        #region Initial Launch
        #region First Time User is detected
        /// <summary>
        /// Save the web login handed over on the command line by the browser
        /// </summary>
        public void FirstEnrollment()
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Start to GetCommandLineArgs");
            if (strParameters != null)
            {
                if (5 == strParameters.Length)
                {
                    string hostName = @"";
                    objBioLayer = new BioLayerAdapter.BioLayer();
                    // The URL in entry 3 is reduced to a host name by GetTLD. That host name is
                    // the key under which SetProfile stores the profile.
                    objBioLayer.GetTLD(strParameters[3], ref hostName);
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Host name in strParameters :" + hostName);
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"URL in strParameters :" + strParameters[3]);
                    List<BioLayerAdapter.WEBProfile> profiles = new List<BioLayerAdapter.WEBProfile>();

                    BioLayerAdapter.WEBProfile item = new BioLayerAdapter.WEBProfile();

                    item.Account = strParameters[1];
                    item.Password = strParameters[2];
                    item.FullAddr = strParameters[3];
                    // Form id "0" and NONE_FP_OTP are fixed for every profile saved from a browser
                    // hand-over.
                    item.FormId = @"0";
                    item.OTPType = BioLayerAdapter.OTPSTATUSType.NONE_FP_OTP;
                    profiles.Add(item);
                    bool bResult = objBioLayer.SetProfile(hostName, profiles, (uint)BioLayerAdapter.LoginType.Lock, (uint)BioLayerAdapter.ScreenType.Login, BioLayerAdapter.AuthenticationDisplayType.AUTH_DISPLAY_TYPE_ALL);
                    if (bResult)
                    {
                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"SetProfile successfully and HostName is :" + hostName);
                    }
                    new ShortcutItem();

                    // Prompts the shortcut list to refresh so the newly stored site can be shown.
                    _MainWindow.QuickLaunchList.Enrollment_OnShortcutListChanged();
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Finish save");
                }
                else
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"NULL strParameters");
                }
            }
        }
        #endregion
        #region prompt and input the password for user switching

        /// <summary>
        /// Remove drops only the first match, so the loop repeats until every copy of the item is
        /// gone. An item that is not in this list leaves the loop at once.
        /// </summary>
        private void ShortcutItem_OnItemDeleted(ShortcutItem item)
        {
            while (_QuickLaunchList.Contains(item))
            {
                _QuickLaunchList.Remove(item);
            }
        }

        /// <summary>
        /// To show the secondary password dialog box in the case of enrollment
        /// exported to take advantage although it is just about internal       
        /// </summary>
        /// <param name="bCreatePswFlag">To indentify whether this is to create new password or verify,
        /// TRUE == CreatePassword | FALSE == VerifyPassword</param>
        /// <returns></returns>
        private bool ShowEnrollmentDialog(bool bCreatePswFlag)
        {
            Password passworddialog = new Password();

            passworddialog.ShowCreatePassword = bCreatePswFlag;
            passworddialog._PasswrodTitle.Visibility = Visibility.Visible;
            passworddialog._PasswordHintText.Visibility = Visibility.Visible;
            passworddialog.Title = "";
            if (bCreatePswFlag)
            {
                passworddialog._PasswrodTitle.Text = TrueSuite.Properties.Resources.txtCreatePassword;
                passworddialog._PasswordHintText.Text = TrueSuite.Properties.Resources.txtCreatePasswordHintText;
            }
            else
            {
                passworddialog._PasswrodTitle.Text = TrueSuite.Properties.Resources.txtVerifyPassword;
            }
            passworddialog.ShowDialog();

            return passworddialog.DialogResult.Value;
        }

        /// <summary>
        /// Show the appropriate view upon startup based on whether the user is enrolled or not.
        /// </summary>
        private void HandleStartupAuthentication()
        {
            // The device hook is installed here, on the UI thread and after the splash has closed,
            // so sensor arrival and removal are reported from now until OnClosed removes it.
            BioLayConvert.InstallDeviceConnectionHook(_deviceConnectionCallback, IntPtr.Zero);
            if (Enrollment.CheckIsSensorConnected())
            {
                //If Sensor Connected
                //When sensor is connected, use bioAPI
                _sensorConnected = true;
                // CheckIsUserEnrolled returns false both for "no fingers enrolled" and after it
                // has itself called Shutdown on an error. Either way, this method then assigns
                // FirstEnrollment.
                if (CheckIsUserEnrolled())
                {
                    //If user is enrolled, do BLT soft verify
                    int iRet = _trueAPI.GetSOAuthentication();
                    if (iRet != 1)
                    {
                        if (iRet == 0)
                        {
                            if (!_bClosed)
                            {
                                Application.Current.Shutdown();
                                return;
                            }
                        }
                        else if (!_trueAPI.GetAuthentication() && !_bClosed)
                        {
                            // Authenticate opn LoginUI
                            Application.Current.Shutdown();
                            return;
                        }
                    }
                    View = ViewState.Launch;
                    // Go ahead and launch quick launch view.
                }
                else
                {
                    View = ViewState.FirstEnrollment;
                }
            }
            else
            {
                //If Sensor Not Connected, Authentication by BLT or WINDOWS PWD
                _sensorConnected = false;

                // Without a sensor, there are three paths. An empty Windows password asks for a
                // new password to be created. A user with no enrolled flag is asked to verify a
                // password. An enrolled user goes through GetAuthentication. Cancelling a dialog,
                // or failing authentication, shuts the application down.
                if (Enrollment.IsEmptyWindowsPassword() == true)
                {
                    //Need to create password, for special mode
                    if (ShowEnrollmentDialog(true) == true)
                    {
                        // A confirmed dialog records the user as enrolled, then stores the browser
                        // hand-over if the command line had five entries.
                        _trueAPI.SetUserEnrolledFlag(true);
                        FirstEnrollment();
                    }
                    else
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }
                else
                {
                    if (_trueAPI.GetUserEnrolledFlag() == false)
                    {
                        if (ShowEnrollmentDialog(false) == true)
                        {
                            _trueAPI.SetUserEnrolledFlag(true);
                            FirstEnrollment();
                        }
                        else
                        {
                            Application.Current.Shutdown();
                            return;
                        }
                    }
                    else
                    {
                        if (!_trueAPI.GetAuthentication() && !_bClosed)
                        {
                            Application.Current.Shutdown();
                            return;
                        }
                    }
                }
                // This point is reached only when the user got past the password steps. The
                // hot-key control replaces the hand because there is no sensor to enroll fingers
                // on.
                View = ViewState.Launch;
                _QuickLaunchEnrollment._HandControl.Visibility = Visibility.Hidden;
                _QuickLaunchEnrollment._HotKeyControl.Visibility = Visibility.Visible;
            }
        }
        #endregion First Time User is detected
        #endregion
        #region Close
        /// <summary>
        /// Cleanup after the window closes. The browser window comes back to the front, the
        /// thumbnail thread is stopped, _bClosed is raised for pending startup code, and the
        /// session notifications and device hook are removed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"OnClosed Enter.");
            if (_LaunchFromBrowser)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"_LaunchFromBrowser");
                // The fifth command-line entry is read as a decimal handle; for example, "65794"
                // becomes IntPtr 65794. A value that is not numeric throws a FormatException here,
                // before the cleanup below runs.
                long hwndValue = Convert.ToInt64(strParameters[4]);
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"hwnd in strParameters :" + hwndValue.ToString());
                IntPtr browserHwnd = new IntPtr(hwndValue);
                SetForegroundWindow(browserHwnd);
                BringWindowToTop(browserHwnd);
                // Cleared so that the browser is brought forward at most once.
                _LaunchFromBrowser = false;
            }
            ShortcutItem.ShutdownThumbnailThread();
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"ThumbnailThread terminated.");
            // Set before the hooks are removed, so a startup authentication that has not yet
            // finished skips its Shutdown calls.
            _bClosed = true;
            // Unregisters the same handle that MainWindow_Loaded registered.
            bool result = WTSUnRegisterSessionNotification(_MainWindow._HwndSource.Handle);
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"WTSUnRegisterSessionNotification return " + result.ToString());
            BioLayConvert.RemoveDeviceConnectionHook();
            // Make sure we're completely done to exit the stub but DO NOT terminate the TBA service because it handles other tasks as well.
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Close current process");
        }
        #endregion


        #region RetHwnd
        #endregion

        #region Print quickLaunch icons
        /// <summary>
        /// Accessors to get at the member variables of MainWindow
        /// </summary>
        public TrueSuite.Data.TrueAPI TrueAPI
        {
            // Exposes the window's TrueAPI instance; it is null when initialisation failed.
            get
            {
                return _trueAPI;
            }
        }
        public ShortcutItemList QuickLaunchList
        {
            // The list that QuickLaunchView wraps; null until LoadShortcuts has run.
            get
            {
                return _QuickLaunchList;
            }
        }


        /// <summary>
        /// Prints the QuickLaunch icons using the default printer
        /// </summary> 
        internal void PrintWebShortcutItems()
        {
            FlowDirection temdir = System.Windows.Application.Current.MainWindow.FlowDirection;
            try
            {
                if (_trueAPI.GetAuthentication())
                {
                    List<UIElement> elements = new List<UIElement>();
                    List<String> macros = new List<string>();
                    bool hasWebsite = false;
                    foreach (ShortcutItem shortcut in QuickLaunchList)
                    {

                        // Only web-type shortcuts with an identity card are kept, and only the
                        // first shortcut for each UriString. For example, two cards for the same
                        // address print once.
                        if (shortcut.Kind != ShortcutKind.Application &&
                                shortcut.Kind != ShortcutKind.Action &&
                                shortcut.Kind != ShortcutKind.Folder)
                        {
                            if (shortcut.HasIdentityCard)
                                if (!macros.Contains(shortcut.UriString))
                                {
                                    macros.Add(shortcut.UriString);
                                    elements.Add(shortcut.GetPrintElement());
                                    hasWebsite = true;
                                }

                        }
                    }

                    PrintDialog printDialog = new PrintDialog();
                    String languageDesignation1 = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                    if (languageDesignation1 == "ar" || languageDesignation1 == "he")
                    {
                        System.Windows.Application.Current.MainWindow.FlowDirection = FlowDirection.RightToLeft;
                    }
                    // The print dialog is shown even when no site was collected; in that case
                    // nothing is sent to the printer.
                    if (printDialog.ShowDialog().GetValueOrDefault())
                    {
                        // Print only into a clip rectangle that is smaller than the physical printable device area
                        // which is sometimes oddly sized or positioned for whatever reason

                        // Find the printable area with 1" margins all the way around
                        PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

                        //Xpf thinks A4 is 210 x 297 mm (mm = 96/25.4 px)
                        // Normal margin is 1 inch all the way around (inch = 96 px)
                        Thickness margins = new Thickness(96);
                        // The fallback is the dialog's printable area with 96-pixel margins, which
                        // is one inch at WPF's 96 units per inch.
                        Size PrintSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);


                        if ((null != capabilities) && (null != capabilities.PageImageableArea))
                        {
                            PrintSize = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                            // When the printer reports an imageable area, its extent becomes the
                            // page size and each margin is its origin plus 10. For example, an
                            // origin of 24 by 30 gives margins of 34 on the left and right and 40
                            // on the top and bottom.
                            margins = new Thickness(capabilities.PageImageableArea.OriginWidth + 10,
                                            capabilities.PageImageableArea.OriginHeight + 10,
                                            capabilities.PageImageableArea.OriginWidth + 10,
                                            capabilities.PageImageableArea.OriginHeight + 10);
                        }

                        // Print the control
                        ShortcutPaginator paginator = new ShortcutPaginator(PrintSize, margins);

                        // The paginator lays out the elements in the order collected, so the
                        // printed order follows the shortcut list.
                        foreach (UIElement element in elements)
                            paginator.AddElement(element);

                        // Initiate printing
                        if (hasWebsite)
                            printDialog.PrintDocument(paginator, Title);
                    }
                    System.Windows.Application.Current.MainWindow.FlowDirection = temdir;
                }
            }
            catch (Exception exception)
            {
                System.Windows.Application.Current.MainWindow.FlowDirection = temdir;
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, @"MainWindow.PrintAllShortcutItems", @"threw", exception);
            }
        }

        #endregion

        #region _QuickLaunch_OnFilterChanged
        /// <summary>
        /// Stores the search box text at the moment the mode changes and reapplies the filter. Text
        /// typed without a mode change is not seen until the next mode change.
        /// </summary>
        void _SearchTextBox_OnSearchModeChanged(TextBoxMode mode)
        {
            _SearchBoxMode = mode;
            _SearchBoxText = _QuickLaunchGrid._SearchTextBox._TextBox.Text;
            if (QuickLaunchView != null)
            {
                UpdateQuickLaunchList();
            }
        }

        void _QuickLaunch_OnFilterChanged(ShortcutKind? newKind)
        {
            if (QuickLaunchView != null)
            {
                // The new kind is stored only when the view exists; an earlier change is dropped.
                ShortcutKindFilter = newKind;
                UpdateQuickLaunchList();
            }
        }

        /// <summary>
        /// Re-attaching a Filter handler on a CollectionViewSource makes it run the filter again
        /// over all items. Removing the handler first leaves exactly one attached, so each item is
        /// tested once per refresh.
        /// </summary>
        public void UpdateQuickLaunchList()
        {
            QuickLaunchView.Filter -= QuickLaunchView_Filter;
            QuickLaunchView.Filter += new FilterEventHandler(QuickLaunchView_Filter);
        }

        /// <summary>
        /// Keeps only ShortcutItems of the seven site kinds: Personal, Finance, Games, NewsMedia,
        /// ServiceProvider, Shopping and Social. With search text, the match is a case-insensitive
        /// substring of the title, or of the top-level domain when the item has a login URI that
        /// yields one. For example, "mail" accepts a Personal item titled "My Mail" but rejects an
        /// Application item with the same title.
        /// </summary>
        void QuickLaunchView_Filter(object sender, FilterEventArgs e)
        {
            bool accepted = e.Item is ShortcutItem;

            if (accepted)
            {
                if (!string.IsNullOrEmpty(_SearchBoxText))
                {
                    string topleveldomain = String.Empty;
                    if (!string.IsNullOrEmpty((e.Item as ShortcutItem).LoginUriString))
                    {
                        // The domain lookup goes through TrueAPI for every item on every refresh,
                        // and only for items that have a login URI.
                        topleveldomain = _MainWindow.TrueAPI.GetTopLevelDomain((e.Item as ShortcutItem).LoginUriString);
                    }
                    if (string.IsNullOrEmpty(topleveldomain))
                    {
                        accepted = ((e.Item as ShortcutItem).Title.ToLower().Contains(_SearchBoxText.ToLower()) && 
                            (((e.Item as ShortcutItem).Kind == ShortcutKind.Personal) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Finance) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Games) || ((e.Item as ShortcutItem).Kind == ShortcutKind.NewsMedia) || ((e.Item as ShortcutItem).Kind == ShortcutKind.ServiceProvider) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Shopping) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Social)));
                        
                    }
                    else
                    {
                        accepted =(((e.Item as ShortcutItem).Title.ToLower().Contains(_SearchBoxText.ToLower()) ||
                            topleveldomain.ToLower().Contains(_SearchBoxText.ToLower())) && 
                            (((e.Item as ShortcutItem).Kind == ShortcutKind.Personal) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Finance) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Games) || ((e.Item as ShortcutItem).Kind == ShortcutKind.NewsMedia) || ((e.Item as ShortcutItem).Kind == ShortcutKind.ServiceProvider) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Shopping) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Social)));
                    }
                }
                else
                {
                    // With no search text, the kind test alone decides the result, so
                    // applications, actions and folders never appear in this view.
                    accepted = ((((e.Item as ShortcutItem).Kind == ShortcutKind.Personal) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Finance) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Games) || ((e.Item as ShortcutItem).Kind == ShortcutKind.NewsMedia) || ((e.Item as ShortcutItem).Kind == ShortcutKind.ServiceProvider) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Shopping) || ((e.Item as ShortcutItem).Kind == ShortcutKind.Social)));
              
                }
            }

            e.Accepted = accepted;
        }
        #endregion _QuickLaunch_OnFilterChanged

        #region Load QuickLaunch icons
        /// <summary>
        /// Initialize the collections that will hold the quick launch folders, categories, and items from data
        /// 
        /// We are loading the full set of data initially.  There may be times that we want to limit the loading
        /// to minimum set and load more as we need it.
        /// </summary>
        private void LoadShortcuts()
        {
            // Load the generic list of shortcuts from data
            _QuickLaunchList = new ShortcutItemList(_trueAPI);

            // The collection view wrapper allows us to sort the items for display
            QuickLaunchView = new CollectionViewSource();
            // Setting Source creates View, so the CollectionChanged subscription on the next line
            // needs this line to come first.
            QuickLaunchView.Source = _QuickLaunchList;
            // For a way to check it listens
            QuickLaunchView.View.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(View_CollectionChanged);
            // Set Filter
            QuickLaunchView.Filter += new FilterEventHandler(QuickLaunchView_Filter);

            // Tell everyone I'm ready
            if (OnQuickLaunchListLoaded != null)
            {
                OnQuickLaunchListLoaded(QuickLaunchView);
            }
        }

        /// <summary>
        /// Receives change notifications from the filtered view and does nothing with them.
        /// </summary>
        public void View_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // For fun and to validate that the collection automatically notifies of changes.
        }
        #endregion

        #region Enrollment and Navigation Methods

        /// <summary>
        /// Check to see if the user has enrolled any fingers
        /// </summary>
        /// <returns></returns>
        private void CheckForAnEnrolledFinger()
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"+CheckForAnEnrolledFinger");

            int count = 10;
            // Room for ten finger indexes. count goes in as the capacity and comes back as the
            // number actually filled.
            BioLayConvert.teTM_FINGER_INDEX[] members = new BioLayConvert.teTM_FINGER_INDEX[10];

            if (BioLayConvert.GetEnrollment(ref count, members) == 0)
            {
                if (count > 0)
                {
                    View = ViewState.Launch;
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Enrolled");
                }
                else
                {
                    View = ViewState.FirstEnrollment;
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Not Enrolled");
                }

            }
            else
            {
                return;
            }
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"-CheckForAnEnrolledFinger");
        }

        /// <summary>
        /// Check to see if the user has enrolled any fingers
        /// </summary>
        private bool CheckIsUserEnrolled()
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"+CheckIsUserEnrolled");
            bool ret = false;
            int count = 10;
            BioLayConvert.teTM_FINGER_INDEX[] members = new BioLayConvert.teTM_FINGER_INDEX[10];
            int iRet = BioLayConvert.GetEnrollment(ref count, members);
            if (iRet == 0)
            {
                if (count > 0)
                {
                    ret = true;
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Enrolled");
                }
                else
                {
                    ret = false;
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Not Enrolled");
                }
            }
            else if (iRet == (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_ENROLLMENT_NOT_ALLOWED)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"-CheckIsUserEnrolled");

                // For Arabic or Hebrew, the message box is right-aligned with right-to-left
                // reading. The title is the PE full name in the biometric-less build, and the
                // normal full name otherwise; the same rule is used for the sensor-error box
                // below.
                String languageDesignation = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                if (languageDesignation == "ar" || languageDesignation == "he")
                {
                    if (Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtNotAllowEnroll, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtNotAllowEnroll, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading);
                    }
                }
                else
                {
                    if (Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtNotAllowEnroll, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand);
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtNotAllowEnroll, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand);
                    }
                }
                Application.Current.Shutdown();
                return false;
            }
            else
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"-CheckIsUserEnrolled");

                String languageDesignation = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                if (languageDesignation == "ar" || languageDesignation == "he")
                {
                    if (Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtSensorError, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtSensorError, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading);
                    }
                }
                else
                {
                    if (Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtSensorError, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand);
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtSensorError, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Hand);
                    }
                }
                Application.Current.Shutdown();
                //To Avoid Close Sensor, the application will be shutdown
                return false;
            }
            // Reached only after a successful GetEnrollment; both error branches return earlier.
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"-CheckIsUserEnrolled");
            return ret;
        }
        #endregion

        #region Start the _QuickLaunchEnrollment
        /// <summary>
        /// Every button click here restores the enrollment panel over the success border and clears
        /// _LaunchFromBrowser, so OnClosed no longer brings the browser forward. Only the
        /// Windows-password setup button also switches to the logon-settings view and starts the
        /// update checker.
        /// </summary>
        private void _QuickLaunchEnrollment_OnButtonClickedEvent(Button button)
        {
            _QuickLaunchEnrollment._EnrollmentSuccessBorder.Visibility = Visibility.Collapsed;
            _QuickLaunchEnrollment._Enrollment.Visibility = Visibility.Visible;
            if (button == _QuickLaunchEnrollment._SetupWinPwdButton)
            {
                //if not set WinPassword show setting view to user to guide user setting windows password
                View = MainWindow.ViewState.WindowLogonSetting;
                CheckSoftwareUpdate(true);
            }
            //if the start is from web browser, exit
            _LaunchFromBrowser = false;
        }

        /// <summary>
        /// Handle the button clicks on the quick launch detail control
        /// </summary>
        private void _DetailViewer_OnButtonClickedEvent(Button button)
        {
            // Yes brings back finger selection. Cancel either stops an enrollment in progress or,
            // when at least one finger is enrolled and none is in progress, moves to the Launch
            // view. No Thanks closes the window.
            if (button == _QuickLaunchEnrollment._DetailViewer._YesButton)
            {
                // Prompt for an enrollment
                _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtSelectAFinger, DetailViewer.MessageFlags.None);
                _QuickLaunchEnrollment._HandControl.Visibility = Visibility.Visible;
                _QuickLaunchEnrollment._RightVideoViewer.Visibility = Visibility.Collapsed;

            }
            else if (button == _QuickLaunchEnrollment._DetailViewer._CancelButton)
            {
                // Enroll failed cancel the current enrollment
                if (_QuickLaunchEnrollment._HandControl.CheckForFingerStatus(FingerStatus.FingerEnrolling) > 0 ||
                    _QuickLaunchEnrollment._HandControl.CheckForFingerStatus(FingerStatus.FingerEnrolled) == 0)
                {
                    // To deal with the situation where cancel and BioExit cab be called at same time
                    // which will cause reference issue.
                    Thread.Sleep(500);
                    Enrollment.CancelEnrollment();
                }
                else
                {
                    CompleteInitialLaunch();
                }
                _QuickLaunchEnrollment._RightVideoViewer.Visibility = Visibility.Collapsed;
                _QuickLaunchEnrollment._HandControl.Visibility = Visibility.Visible;
            }
            else if (button == _QuickLaunchEnrollment._DetailViewer._NoThanksButton)
            {
                Close();
            }
        }

        /// <summary>
        /// It'll move into the  View changed callback, but I'm putting it here
        /// just to separate where I'm moving from pieces and where things
        /// are brand new: - )
        /// </summary>
        private void CompleteInitialLaunch()
        {
            // Goes to the Launch view; the View callback does the layout.
            View = ViewState.Launch;
        }
        #endregion

        #region Bio Enrollment
        private void FingerControl_OnFingerStatusChanged(FingerControl fingerControl, FingerStatus oldStatus, FingerStatus newStatus)
        {
            // Finger status changes are raised through a static event. They are posted at Normal
            // priority so that FingerStatusCallback, and the enrollment it starts, run on the
            // window's thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new FingerStatusCallbackDelegate(FingerStatusCallback), fingerControl, oldStatus, newStatus);
        }

        /// <summary>
        /// Acts only when a finger moves to FingerEnrolling. It chooses FirstEnrollment when no
        /// fingers exist yet, and Enrollment otherwise, then starts enrollment for that finger. Any
        /// result other than Success resets the finger to FingerUnenrolled here; on Success the
        /// final status is set later, by DoEnrollmentComplete.
        /// </summary>
        private void FingerStatusCallback(FingerControl fingerControl, FingerStatus oldStatus, FingerStatus newStatus)
        {
            //if user click any finger, it means finger enrollment started.
            if (newStatus == FingerStatus.FingerEnrolling)
            {
                _QuickLaunchEnrollment._DetailViewer._YesButton.Visibility = Visibility.Collapsed;
                // Must be stored before DoEnrolment, because the completion handler that runs
                // later writes its status through this field.
                _enrollingFinger = fingerControl;
                if (Enrollment.GetEnrollmentCount() == 0)
                {
                    View = ViewState.FirstEnrollment;
                }
                else
                {
                    View = ViewState.Enrollment;
                }
                Enrollment.EnrollReslt enrollResult;
                enrollResult = Enrollment.DoEnrolment(fingerControl.FingerType);

                switch (enrollResult)
                {
                    case Enrollment.EnrollReslt.Success:
                        break;
                    case Enrollment.EnrollReslt.Failed:
                        _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtSensorError, DetailViewer.MessageFlags.None);
                        fingerControl.FingerStatus = FingerStatus.FingerUnenrolled;
                        break;
                    case Enrollment.EnrollReslt.BiometricNotAllowed:
                        _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtErrorBiometricNotAllowed, DetailViewer.MessageFlags.None);
                        fingerControl.FingerStatus = FingerStatus.FingerUnenrolled;
                        break;
                    case Enrollment.EnrollReslt.Cancelled:
                        fingerControl.FingerStatus = FingerStatus.FingerUnenrolled;
                        break;
                    default:
                        fingerControl.FingerStatus = FingerStatus.FingerUnenrolled;
                        break;
                }

            }
        }

        private delegate void FingerStatusCallbackDelegate(FingerControl fingerControl, FingerStatus oldStatus, FingerStatus newStatus);
        #endregion

        #region Handling enrollment
        /// <summary>
        /// The three posts share one priority, so they run in the order queued: message text, then
        /// the progress value, then the view update, which keeps the video and does not force the
        /// hand.
        /// </summary>
        private void Enrollment_OnEnrollmentProgress(int percent, string status)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateMessageText(DoUpdateMessageText), status);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateProgress(DoUpdateProgress), percent);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateViewDelegate(UpdateView), ViewState.Enrollment, false, false);
        }

        private void Enrollment_OnEnrollmentStarted()
        {
            // A new attempt clears the previous failure, so UpdateView stops forcing the hand.
            _EnrollmentFailed = false;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SetEnrollmentStartTextDelegate(SetEnrollmentStartText));
        }

        /// <summary>
        /// Records a failure for UpdateView, ends the default-finger prompt mode, and queues the
        /// result handling before a view update that asks for the hand to be shown.
        /// </summary>
        private void Enrollment_OnEnrollmentCompleted(Enrollment.EnrollReslt success)
        {
            if (success == Enrollment.EnrollReslt.Failed)
            {
                _EnrollmentFailed = true;
            }
            _DefaultFingerIndex = false;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new EnrollmentComplete(DoEnrollmentComplete), success);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateViewDelegate(UpdateView), ViewState.Enrollment, false, true);
        }

        /// <summary>
        /// Picks the right-index prompt only for the automatic first-setup enrollment. The queued
        /// UpdateView afterwards asks for the enrollment video to be replayed.
        /// </summary>
        private void SetEnrollmentStartText()
        {
            if (View == ViewState.FirstEnrollment && _DefaultFingerIndex)
            {
                // Locks on the window itself, the same object used by DoUpdateMessageText,
                // DoUpdateProgress and DoEnrollmentComplete, so these message updates do not
                // overlap each other.
                lock (this)
                {
                    _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtSwipeRightIndex + "\n\n" + TrueSuite.Properties.Resources.txtSwipeHint, DetailViewer.MessageFlags.Progress | DetailViewer.MessageFlags.Cancel);
                }
            }
            else
            {
                lock (this)
                {
                    _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtSlideTheSelectedFinger + "\n\n" + TrueSuite.Properties.Resources.txtSwipeHint, DetailViewer.MessageFlags.Progress | DetailViewer.MessageFlags.Cancel);
                }
            }

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateViewDelegate(UpdateView), ViewState.Enrollment, true, false);
        }

        /// <summary>
        /// A recorded failure forces showHand on. Showing the hand hides the video and detaches its
        /// media handlers. Otherwise, the video stays visible, and it is restarted only when
        /// rePlayVideo is true.
        /// </summary>
        private void UpdateView(ViewState view, bool rePlayVideo, bool showHand)
        {
            if (_EnrollmentFailed)
            {
                showHand = true;
            }
            ShowHand(showHand);

            if (!showHand)
            {
                if (rePlayVideo)
                {
                    //flowdirection parameters of videoplayer is total depended on main window
                    BioLayConvert.sBIO_DEVICE_UNIT_INORMATION device_unit_information;
                    BioLayConvert.GetDeviceInfo(out device_unit_information);
                    // The device description decides which clip is played: any description
                    // containing "Mini" gets mini.wmv, and every other device gets Enrollment.wmv.
                    // Both paths are relative to the current working directory.
                    if (device_unit_information.deviceDescription.Contains(@"Mini"))
                    {
                        _QuickLaunchEnrollment._RightVideoViewer.PlayMedia(@"Resources\Video\mini.wmv");
                    }
                    else
                    {
                        _QuickLaunchEnrollment._RightVideoViewer.PlayMedia(@"Resources\Video\Enrollment.wmv");
                    }
                    // Handlers are attached after playback starts. They detach themselves when the
                    // clip ends or fails and bring the hand back.
                    AddRightHandMediaHandlers();
                }
            }
            else
            {
                RemoveRightHandMediaHandlers();
            }
        }

        private delegate void UpdateMessageText(string message);
        private void DoUpdateMessageText(string message)
        {
            lock (this)
            {
                _QuickLaunchEnrollment._DetailViewer.ShowMessage(message, DetailViewer.MessageFlags.Progress | DetailViewer.MessageFlags.Cancel);
            }
        }

        private delegate void UpdateProgress(int percent);
        private void DoUpdateProgress(int percent)
        {
            lock (this)
            {
                _QuickLaunchEnrollment._DetailViewer.SetProgress(percent);
            }
        }
        #endregion

        #region RightMediaHandlers
        /// <summary>
        /// Each call attaches one more pair of handlers. RemoveRightHandMediaHandlers detaches one
        /// pair, because a new delegate for the same target and method compares equal to an
        /// attached one.
        /// </summary>
        public void AddRightHandMediaHandlers()
        {
            _QuickLaunchEnrollment._RightVideoViewer.OnMediaEnded += new VideoViewer.MediaEvent(_RightVideoViewer_OnMediaEnded);
            _QuickLaunchEnrollment._RightVideoViewer.OnMediaFailed += new VideoViewer.MediaFailedEvent(_RightVideoViewer_OnMediaFailed);
        }

        public void RemoveRightHandMediaHandlers()
        {
            _QuickLaunchEnrollment._RightVideoViewer.OnMediaEnded -= new VideoViewer.MediaEvent(_RightVideoViewer_OnMediaEnded);
            _QuickLaunchEnrollment._RightVideoViewer.OnMediaFailed -= new VideoViewer.MediaFailedEvent(_RightVideoViewer_OnMediaFailed);
        }
        /// <summary>
        /// A clip that fails to load falls back to the hand view, just as a clip that ends does.
        /// </summary>
        private void _RightVideoViewer_OnMediaFailed(Exception errorException)
        {
            RemoveRightHandMediaHandlers();
            // Failed to load, so show the left hand
            ShowHand(true);
        }

        /// <summary>
        /// The video and the finger panel are swapped: with a sensor, the hand control is used, and
        /// without one the hot-key control. Hiding uses Collapsed, so the hidden panel takes no
        /// layout space.
        /// </summary>
        private void ShowHand(bool show)
        {
            if (_sensorConnected)
            {
                _QuickLaunchEnrollment._HandControl.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else
            {
                _QuickLaunchEnrollment._HotKeyControl.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            _QuickLaunchEnrollment._RightVideoViewer.Visibility = show ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void _RightVideoViewer_OnMediaEnded()
        {
            RemoveRightHandMediaHandlers();
            // Just show the left hand
            ShowHand(true);
        }
        #endregion

        #region EnrollMentComplete
        private delegate void EnrollmentComplete(Enrollment.EnrollReslt result);
        /// <summary>
        /// Runs on the window's thread after each enrollment attempt. In FirstEnrollment, it
        /// records the first setup and, for the first enrolled finger, shows the success panel and
        /// saves any browser hand-over; a second or later finger moves to Launch. In other views,
        /// it returns to Launch with a result message. The progress bar is reset to 0 in every
        /// case.
        /// </summary>
        private void DoEnrollmentComplete(Enrollment.EnrollReslt result)
        {
            lock (this)
            {
                // View is read when this posted call runs. FingerStatusCallback sets
                // FirstEnrollment when no finger existed yet, so the very first enrollment takes
                // this branch.
                if (View == TrueSuite.MainWindow.ViewState.FirstEnrollment)
                {
                    if (result == Enrollment.EnrollReslt.Success)
                    {
                        // Save out that one time setup has been completed
                        Properties.Settings.Default.IsFirstSetup = false;
                        Properties.Settings.Default.Save();

                        _enrollingFinger.FingerStatus = FingerStatus.FingerEnrolled;

                        // An enrolled count of exactly 1 means this success was the first finger,
                        // so the success panel with the Windows-password button is shown. With 2
                        // or more, for example a second finger during first setup, the window goes
                        // straight to Launch.
                        if (_QuickLaunchEnrollment._HandControl.CheckForFingerStatus(FingerStatus.FingerEnrolled) == 1)
                        {
                            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Start to GetCommandLineArgs");
                            // Both branches show the same panels. Only a browser launch also
                            // stores the web profile handed over on the command line.
                            if (_LaunchFromBrowser)
                            {
                                _QuickLaunchEnrollment._SetupWinPwdButton.Visibility = Visibility.Visible;
                                _QuickLaunchEnrollment._EnrollmentSuccessBorder.Visibility = Visibility.Visible;
                                _QuickLaunchEnrollment._Enrollment.Visibility = Visibility.Collapsed;
                                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Finish save");
                                FirstEnrollment();
                            }
                            else
                            {
                                _QuickLaunchEnrollment._SetupWinPwdButton.Visibility = Visibility.Visible;
                                _QuickLaunchEnrollment._EnrollmentSuccessBorder.Visibility = Visibility.Visible;
                                _QuickLaunchEnrollment._Enrollment.Visibility = Visibility.Collapsed;
                                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"NULL strParameters");
                            }
                        }
                        else if (_QuickLaunchEnrollment._HandControl.CheckForFingerStatus(FingerStatus.FingerEnrolled) > 1)
                        {
                            CompleteInitialLaunch();
                            //Check Software Update
                            CheckSoftwareUpdate(true);
                        }
                    }
                    else if (result == Enrollment.EnrollReslt.Cancelled)
                    {
                        _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtSelectAFinger, DetailViewer.MessageFlags.None);
                        _enrollingFinger.FingerStatus = FingerStatus.FingerUnenrolled;
                    }
                    else if (result == Enrollment.EnrollReslt.BiometricNotAllowed)
                    {
                        _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtErrorBiometricNotAllowed, DetailViewer.MessageFlags.None);
                        _enrollingFinger.FingerStatus = FingerStatus.FingerUnenrolled;
                    }
                    else
                    {
                        // A duplicate offers Yes to try again. Other failures offer both Yes and
                        // No Thanks, and No Thanks closes the window in
                        // _DetailViewer_OnButtonClickedEvent.
                        if (result == Enrollment.EnrollReslt.Duplicate)
                        {
                            _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtEnrollFingerProblemDuplicateAgain, DetailViewer.MessageFlags.Yes);
                        }
                        else
                        {
                            _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtEnrollProblem, DetailViewer.MessageFlags.Yes | DetailViewer.MessageFlags.NoThanks);
                        }
                        _enrollingFinger.FingerStatus = FingerStatus.FingerUnenrolled;
                    }
                }
                else
                {
                    // Outside first setup, every result hides the progress area and goes back to
                    // Launch, then shows a message. The success message is given a 10-second
                    // TimeSpan.
                    _QuickLaunchEnrollment._DetailViewer._ProgressDock.Visibility = Visibility.Hidden;
                    View = ViewState.Launch;
                    if (result == Enrollment.EnrollReslt.Success)
                    {
                        _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtEnrollSuccess, DetailViewer.MessageFlags.None, TimeSpan.FromSeconds(10));
                        _enrollingFinger.FingerStatus = FingerStatus.FingerEnrolled;
                    }
                    else
                    {
                        if (result == Enrollment.EnrollReslt.Duplicate)
                        {
                            _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtEnrollFingerProblemDuplicate, DetailViewer.MessageFlags.None);
                        }
                        else if (result == Enrollment.EnrollReslt.Cancelled)
                        {
                            _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtCancelEnroll, DetailViewer.MessageFlags.None);
                        }
                        else if (result == Enrollment.EnrollReslt.BiometricNotAllowed)
                        {
                            _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtErrorBiometricNotAllowed, DetailViewer.MessageFlags.None);
                        }
                        else
                        {
                            _QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtEnrollFingerProblem, DetailViewer.MessageFlags.None);
                        }
                        _enrollingFinger.FingerStatus = FingerStatus.FingerUnenrolled;
                    }
                }
                _QuickLaunchEnrollment._DetailViewer._Progress.Value = 0;
            }
        }
        #endregion

        #region ViewState

        internal ViewState View
        {
            // A CLR wrapper over ViewProperty. Assigning the value it already holds does not run
            // OnViewChangedCallback, because a dependency property only calls its changed callback
            // when the effective value changes.
            get { return (ViewState)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }
        /// <summary>
        /// The screens of the window. OnViewChangedCallback maps each one to a fixed set of visible
        /// and hidden child controls.
        /// </summary>
        internal enum ViewState
        {
            FirstEnrollment,
            Enrollment,
            PreLaunch,
            Launch,
            PersonalSetting,
            WindowLogonSetting
        }
        /// <summary>
        /// The default value Launch, and the callback that lays out the child controls on every
        /// change.
        /// </summary>
        public static readonly DependencyProperty ViewProperty =
           DependencyProperty.Register("View", typeof(ViewState), typeof(MainWindow), new UIPropertyMetadata(ViewState.Launch, OnViewChangedCallback));
        internal delegate void ViewStateChanged(ViewState newState, ViewState oldState);
        /// <summary>
        /// Static, and raised through the dispatcher with the new state first and the old state
        /// second.
        /// </summary>
        internal static event ViewStateChanged OnViewStateChanged;
        #region OnViewChangedCallback
        /// <summary>
        /// Runs on the window's thread whenever View changes. Each case sets the visibility of the
        /// enrollment area, grid, detail viewer, hand, settings panel and menu buttons for that
        /// state. Subscribers to OnViewStateChanged are notified afterwards, through a queued call.
        /// </summary>
        private static void OnViewChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainWindow mainWindow = d as MainWindow;
            if (mainWindow != null)
            {
                ViewState newView = (ViewState)e.NewValue;

                mainWindow._QuickLaunchEnrollment._HandControl.Visibility = newView == ViewState.FirstEnrollment ? Visibility.Collapsed : Visibility.Visible;

                switch (newView)
                {
                    case ViewState.PreLaunch:// Pre-launch state
                        mainWindow._QuickLaunchEnrollment.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunchGrid.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunchEnrollment._DetailViewer.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunchEnrollment._HandControl.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunch.Visibility = Visibility.Collapsed;
                        mainWindow._MainMenu._SettingButton.Visibility = Visibility.Hidden;
                        mainWindow._MainMenu._SetUpWinPwdRadioButton.Visibility = Visibility.Hidden;
                        break;
                    case ViewState.FirstEnrollment:
                        mainWindow._QuickLaunchEnrollment.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchEnrollment._DetailViewer.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchEnrollment._HandControl.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchGrid.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunch.Visibility = Visibility.Collapsed;
                        mainWindow._MainMenu._SettingButton.Visibility = Visibility.Hidden;
                        mainWindow._MainMenu._SetUpWinPwdRadioButton.Visibility = Visibility.Hidden;
                        // On first setup, enrollment of the right index finger starts at once if
                        // this window is in the foreground. Setting FingerEnrolling raises the
                        // finger event, which posts FingerStatusCallback and so DoEnrolment.
                        // Otherwise, the resume panel is shown, and _MainWindow_Activated starts
                        // the enrollment when the window gains focus.
                        if (Properties.Settings.Default.IsFirstSetup)
                        {
                            IntPtr hWnd = GetForegroundWindow();
                            if (mainWindow._HwndSource.Handle == hWnd)
                            {
                                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Applicatin has focus, so start enrollment immediately");
                                mainWindow._QuickLaunchEnrollment._HandControl.RightIndex.FingerStatus = FingerStatus.FingerEnrolling;
                                mainWindow._DefaultFingerIndex = true;
                            }
                            else
                            {
                                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Applicatin has no focus, so prompt user to click appliation to let application get focuss");
                                mainWindow._QuickLaunchEnrollment._ResumeBorder.Visibility = Visibility.Visible;
                                mainWindow._QuickLaunchEnrollment._EnrollmentSuccessBorder.Visibility = Visibility.Collapsed;
                                mainWindow._QuickLaunchEnrollment._Enrollment.Visibility = Visibility.Collapsed;
                                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"Waiting for focus");
                            }
                        }
                        else
                        {
                            mainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtSelectAFinger, DetailViewer.MessageFlags.None);
                        }
                        break;
                    case ViewState.Launch:
                        mainWindow._QuickLaunchEnrollment.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchGrid.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchEnrollment._DetailViewer.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunchEnrollment._HandControl.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunch.Visibility = Visibility.Collapsed;
                        mainWindow._MainMenu._SettingButton.Visibility = Visibility.Visible;
                        mainWindow._MainMenu._SetUpWinPwdRadioButton.Visibility = Visibility.Visible;
                        // Only a sensor makes finger enrollment possible, so the Launch view shows
                        // the hand for a connected sensor and the hot-key control otherwise.
                        if (_sensorConnected)
                        {
                            mainWindow._QuickLaunchEnrollment._HandControl.Visibility = Visibility.Visible;
                            mainWindow._QuickLaunchEnrollment._HotKeyControl.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            mainWindow._QuickLaunchEnrollment._HotKeyControl.Visibility = Visibility.Visible;
                            mainWindow._QuickLaunchEnrollment._HandControl.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case ViewState.Enrollment:
                        mainWindow._QuickLaunchEnrollment.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchEnrollment._DetailViewer.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchEnrollment._HandControl.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchGrid.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunch.Visibility = Visibility.Collapsed;
                        mainWindow._MainMenu._SettingButton.Visibility = Visibility.Hidden;
                        mainWindow._MainMenu._SetUpWinPwdRadioButton.Visibility = Visibility.Hidden;
                        mainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtSelectAFinger, DetailViewer.MessageFlags.None);
                        break;
                    case ViewState.PersonalSetting:
                        mainWindow._MainMenu._SettingButton.Visibility = Visibility.Visible;
                        mainWindow._MainMenu._SetUpWinPwdRadioButton.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchEnrollment.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunchEnrollment._DetailViewer.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunchEnrollment._HandControl.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunch.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchGrid.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunch._QuickLaunchSetting._PersonalSettingPanel.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunch._QuickLaunchSetting._WindowsLogonPanel.Visibility = Visibility.Collapsed;
                        // Each time the personal-settings panel is shown, its fields are reset by
                        // ResetPersonalSetting.
                        mainWindow._QuickLaunch._QuickLaunchSetting.ResetPersonalSetting();
                        break;
                    case ViewState.WindowLogonSetting:
                        mainWindow._MainMenu._SettingButton.Visibility = Visibility.Visible;
                        mainWindow._MainMenu._SetUpWinPwdRadioButton.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchEnrollment.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunchEnrollment._DetailViewer.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunchEnrollment._HandControl.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunch.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunchGrid.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunch._QuickLaunchSetting._PersonalSettingPanel.Visibility = Visibility.Collapsed;
                        mainWindow._QuickLaunch._QuickLaunchSetting._WindowsLogonPanel.Visibility = Visibility.Visible;
                        mainWindow._QuickLaunch._QuickLaunchSetting.SetPasswordSetupText();
                        break;
                    default:
                        break;
                }
                if (OnViewStateChanged != null)
                {
                    // CurrentDispatcher is the dispatcher of the thread that changed View, which
                    // is the window's own thread for this DependencyObject. Subscribers therefore
                    // run after the change has finished.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new ViewStateChanged(OnViewStateChanged), new Object[] { e.NewValue, e.OldValue });
                }
            }
        }
        #endregion

        #endregion

        #region Event Handler

        private void _MainWindow_Activated(object sender, EventArgs e)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"******Enter _MainWindow_Activated*******");
            // The resume panel is visible only when first-setup enrollment was postponed because
            // the window lacked focus. Activation hides it and starts right-index enrollment in
            // the same way the view callback would have.
            if (this._QuickLaunchEnrollment._ResumeBorder.Visibility == Visibility.Visible)
            {
                this._QuickLaunchEnrollment._ResumeBorder.Visibility = Visibility.Collapsed;
                this._QuickLaunchEnrollment._HandControl.RightIndex.FingerStatus = FingerStatus.FingerEnrolling;
                this._QuickLaunchEnrollment._Enrollment.Visibility = Visibility.Visible;
            }
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, @"******Leave _MainWindow_Activated*******");
        }

        private void _MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void _MainWindow_Deactivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hides the status bar now and, by saving ShowStatusBar as false, on later starts as well;
        /// UpdateHCard reads that setting.
        /// </summary>
        private void _NotShowAgainCheckbox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            _StatusBorder.Visibility = Visibility.Collapsed;
            _StatusBorder.Height = 0;
            Properties.Settings.Default.ShowStatusBar = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Shows the registration dialog modally. The registered state shown by the status bar is
        /// worked out again only when UpdateHCard runs.
        /// </summary>
        private void _Register_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UserRegistration _UserRegistration = new UserRegistration();
            _UserRegistration.ShowDialog();
        }
        #endregion

    }
}
