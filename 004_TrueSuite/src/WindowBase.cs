/*
 * Borderless window base with custom chrome. The constructor drops the system frame and native
 * resizing, picks a font from the UI culture and binds the close, maximize and minimize commands.
 * OnApplyTemplate then finds the named template parts and hooks their mouse events. Dragging and
 * resizing are handed to Windows by sending messages to the handle captured in SourceInitialized.
 * The static WndProc hook fits the maximized window to the monitor work area and cancels an
 * enrollment when the session locks. MaximizedEventHandler and the StateChanged handler both keep
 * the template in step with the maximize state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Shapes;
using TrueSuite.Util;

namespace TrueSuite
{
    public class WindowBase : Window
    {
        private const int WM_WTSSESSION_CHANGE = 0x02B1;
        private const uint WM_NCLBUTTONDOWN = 0x00A1;
        private const uint WM_NCLBUTTONUP = 0x00A2;
        private const int WM_SYSCOMMAND = 0x0112;

        /// <summary>
        /// Set in MainWindow_SourceInitialized and null until the native window exists. Title bar
        /// dragging and edge resizing both send to its handle.
        /// </summary>
        public HwndSource _HwndSource;

        public enum WindowsSessionChangeMessages
        {
            MSG_WTS_CONSOLE_CONNECT = 0x1,
            MSG_WTS_CONSOLE_DISCONNECT = 0x2,
            MSG_WTS_REMOTE_CONNECT = 0x3,
            MSG_WTS_REMOTE_DISCONNECT = 0x4,
            MSG_WTS_SESSION_LOGON = 0x5,
            MSG_WTS_SESSION_LOGOFF = 0x6,
            MSG_WTS_SESSION_LOCK = 0x7,
            MSG_WTS_SESSION_UNLOCK = 0x8,
            MSG_WTS_SESSION_REMOTE_CONTROL = 0x9,
            MSG_WTS_POWER_AC_TO_DC = 0x65,
            MSG_WTS_POWER_DC_TO_AC = 0x66
        }

        static WindowBase()
        {
            // Makes the default style keyed on typeof(WindowBase) supply the template whose named
            // parts OnApplyTemplate looks up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowBase), new FrameworkPropertyMetadata(typeof(WindowBase)));
        }

        public WindowBase()
        {
            // WPF accepts AllowsTransparency only with WindowStyle.None, so the template draws the
            // title bar and borders itself. NoResize turns off native edges; resizing goes through
            // the edge rectangles and is gated by Resizable.
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            this.Background = null;
            // Seeds _oldState so the first StateChanged has a previous state to compare against.
            _oldState = this.WindowState;

            // A neutral culture's name is used as is, otherwise its parent's: an ar-SA UI gives
            // "ar". The tests run in order and the first match wins. The last three are substring
            // tests on the lowered name.
            string cUiName = System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture ? System.Globalization.CultureInfo.CurrentUICulture.Name : System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
            if (cUiName.ToLower() == "zh-hk" || cUiName.ToLower() == "zh-mo" || cUiName.ToLower() == "zh-sg" || cUiName.ToLower() == "zh-cht" || cUiName.ToLower() == "zh-tw")
            {
                FontFamily = new System.Windows.Media.FontFamily("MingLiu");
            }
            else if (cUiName.ToLower() == "zh-chs" || cUiName.ToLower() == "zh-cn")
            {
                FontFamily = new System.Windows.Media.FontFamily("SimSun");
            }
            else if (cUiName.ToLower().Contains("ko"))
            {
                FontFamily = new System.Windows.Media.FontFamily("Gulim");
            }
            else if (cUiName.ToLower().Contains("ja"))
            {
                FontFamily = new System.Windows.Media.FontFamily("MS Mincho");
            }
            else if (cUiName.ToLower().Contains("ar"))
            {
                FontFamily = new System.Windows.Media.FontFamily("Angsan New");
            }
            else
            {
                FontFamily = new System.Windows.Media.FontFamily("Arial");
            }
            // PreviewMouseMove tunnels from the window before an edge rectangle's MouseMove fires,
            // so this resets to the arrow first and DisplayResizeCursor then overrides it over an
            // edge. While the left button is held the cursor is left alone, so a resize in
            // progress keeps its cursor.
            PreviewMouseMove += ResetCursor;

            // Allow base window to process Win32 windows messages.
            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa363459(v=vs.85).aspx
            this.SourceInitialized += new System.EventHandler(this.MainWindow_SourceInitialized);

            // Bound as routed commands on the window, so any element inside it that raises
            // ApplicationCommands.Close or the static Maximize or Minimize command reaches these
            // handlers.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, args) =>
            {
                this.Close();
            }));
            this.CommandBindings.Add(new CommandBinding(Maximize, MaximizedEventHandler));
            this.CommandBindings.Add(new CommandBinding(Minimize, (sender, args) =>
            {
                this.WindowState = WindowState.Minimized;
            }));
            // Subscribed before a derived constructor body runs, so this handler fires ahead of
            // ones added by subclasses such as DialogBase.
            this.Initialized += WindowBase_Initialized;

            this.StateChanged += WindowBase_StateChanged;
        }
        /// <summary>
        /// Runs on every state change, whether it comes from MaximizedEventHandler, the system menu
        /// or the shell. Going from Maximized to Normal restores the 2-unit margin and the resize
        /// borders. The maximize button's visibility and tooltip then follow the new state.
        /// </summary>
        private void WindowBase_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Normal && (_oldState == WindowState.Maximized))
            {
                if (_MainBorder != null)
                {
                    _MainBorder.Margin = new Thickness(2);
                }
                if (_ResizeBorders != null)
                {
                    _ResizeBorders.Visibility = Visibility.Visible;
                }
            }
            Button maximizeButton = this.GetTemplateChild("_Maximize") as Button;
            if (maximizeButton != null)
            {
                maximizeButton.Visibility = Resizable ? Visibility.Visible : Visibility.Collapsed;

                if (this.WindowState == WindowState.Maximized)
                {
                    maximizeButton.ToolTip = Properties.Resources.txtRestoreDown;
                }
                else
                {
                    maximizeButton.ToolTip = Properties.Resources.txtMaximize;
                }
            }

            // Saved last so the next change can tell whether the window is leaving Maximized.
            _oldState = this.WindowState;
        }

        private void WindowBase_Initialized(object sender, EventArgs e)
        {
            // Initialized fires before the window is shown, while the startup location can still
            // apply. An owner set in a derived constructor is already in place here.
            WindowStartupLocation = this.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Has no change callback. It is read in OnApplyTemplate, StateChanged and
        /// MaximizedEventHandler, so a change after the template is applied only shows once one of
        /// those runs.
        /// </summary>
        public bool Resizable
        {
            get { return (bool)GetValue(ResizableProperty); }
            set { SetValue(ResizableProperty, value); }
        }
        public static readonly DependencyProperty ResizableProperty = DependencyProperty.Register("Resizable",
            typeof(bool), typeof(WindowBase), new UIPropertyMetadata(true, null));

        /// <summary>
        /// Copied onto the title bar's Height only in OnApplyTemplate, so later changes wait for a
        /// new template.
        /// </summary>
        public double TitleBarHeight
        {
            get { return (double)GetValue(TitleBarHeightProperty); }
            set { SetValue(TitleBarHeightProperty, value); }
        }
        public static readonly DependencyProperty TitleBarHeightProperty = DependencyProperty.Register("TitleBarHeight",
            typeof(double), typeof(WindowBase), new UIPropertyMetadata(45.0));

        #region Adornment
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is looked up by name and skipped if it is missing or of another type, so a
            // template may leave any of them out.
            _MainBorder = this.GetTemplateChild("_MainBorder") as Border;
            _TitleBar = this.GetTemplateChild("_TitleBar") as Border;
            // Same culture name as in the constructor; only "ar" and "he" set the title bar to
            // right-to-left.
            string cUiName = System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture ? System.Globalization.CultureInfo.CurrentUICulture.Name : System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
            if (_TitleBar != null)
            {
                _TitleBar.MouseDown += _TitleBar_MouseDown;

                //adjust title bar height
                _TitleBar.SetValue(FrameworkElement.HeightProperty, TitleBarHeight);
                if (cUiName == "ar" || cUiName == "he")
                {
                    _TitleBar.FlowDirection = FlowDirection.RightToLeft;
                }
            }

            _ResizeBorders = this.GetTemplateChild("_ResizeBorders") as Grid;
            if (_ResizeBorders != null)
            {
                //only allow window resizing if Resizable property is "true"
                _ResizeBorders.Visibility = Resizable ? Visibility.Visible : Visibility.Collapsed;
            }
            // The tooltip is set here for the initial state and again in WindowBase_StateChanged
            // after each change.
            Button maximizeButton = this.GetTemplateChild("_Maximize") as Button;
            if (maximizeButton != null)
            {
                //only allow window maximizing if Resizable property is "true"
                maximizeButton.Visibility = Resizable ? Visibility.Visible : Visibility.Collapsed;

                if (this.WindowState == WindowState.Maximized)
                {
                    maximizeButton.ToolTip = TrueSuite.Properties.Resources.txtRestoreDown;
                }
                else
                {
                    maximizeButton.ToolTip = TrueSuite.Properties.Resources.txtMaximize;
                }

            }

            Button minimizeButton = this.GetTemplateChild("_Minimize") as Button;
            if (minimizeButton != null)
            {
                minimizeButton.Visibility = Resizable ? Visibility.Visible : Visibility.Collapsed;
                minimizeButton.ToolTip = TrueSuite.Properties.Resources.txtMinimize;
            }

            Button closeButton = this.GetTemplateChild("_Close") as Button;
            if (closeButton != null)
                closeButton.ToolTip = TrueSuite.Properties.Resources.txtClose;

            // Each of the eight edge rectangles gets the same two handlers, and both switch on the
            // rectangle's Name. The template names must therefore match the strings in Resize and
            // DisplayResizeCursor.
            _Top = this.GetTemplateChild("top") as Rectangle;
            if (_Top != null)
            {
                _Top.MouseLeftButtonDown += Resize;
                _Top.MouseMove += DisplayResizeCursor;
            }

            _Bottom = this.GetTemplateChild("bottom") as Rectangle;
            if (_Bottom != null)
            {
                _Bottom.MouseLeftButtonDown += Resize;
                _Bottom.MouseMove += DisplayResizeCursor;
            }

            _Left = this.GetTemplateChild("left") as Rectangle;
            if (_Left != null)
            {
                _Left.MouseLeftButtonDown += Resize;
                _Left.MouseMove += DisplayResizeCursor;
            }

            _Right = this.GetTemplateChild("right") as Rectangle;
            if (_Right != null)
            {
                _Right.MouseLeftButtonDown += Resize;
                _Right.MouseMove += DisplayResizeCursor;
            }

            _TopLeft = this.GetTemplateChild("topLeft") as Rectangle;
            if (_TopLeft != null)
            {
                _TopLeft.MouseLeftButtonDown += Resize;
                _TopLeft.MouseMove += DisplayResizeCursor;
            }

            _TopRight = this.GetTemplateChild("topRight") as Rectangle;
            if (_TopRight != null)
            {
                _TopRight.MouseLeftButtonDown += Resize;
                _TopRight.MouseMove += DisplayResizeCursor;
            }

            _BottomLeft = this.GetTemplateChild("bottomLeft") as Rectangle;
            if (_BottomLeft != null)
            {
                _BottomLeft.MouseLeftButtonDown += Resize;
                _BottomLeft.MouseMove += DisplayResizeCursor;
            }

            _BottomRight = this.GetTemplateChild("bottomRight") as Rectangle;
            if (_BottomRight != null)
            {
                _BottomRight.MouseLeftButtonDown += Resize;
                _BottomRight.MouseMove += DisplayResizeCursor;
            }
        }

        /// <summary>
        /// A double click toggles maximize through the command's handler, which ignores its event
        /// args, so null is passed. Any other press depends on _HwndSource having been set by
        /// SourceInitialized.
        /// </summary>
        private void _TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                MaximizedEventHandler(sender, null);
            }
            else
            {
                //this forces windows to take over window dragging
                SendMessage(_HwndSource.Handle, WM_NCLBUTTONDOWN, (IntPtr)2, (IntPtr)0);
            }
        }
        #endregion

        #region Maximize

        public static readonly RoutedCommand Maximize = new RoutedCommand();
        /// <summary>
        /// Toggles between Maximized and Normal for resizable windows and does nothing otherwise.
        /// Maximizing squares the border and title bar corners, drops the margin and hides the
        /// resize edges. Restoring puts back the 2-unit margin and the edges.
        /// </summary>
        public void MaximizedEventHandler(object sender, ExecutedRoutedEventArgs e)
        { 
            if (this.Resizable)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = WindowState.Normal;
                    if (_MainBorder != null)
                    {
                        _MainBorder.Margin = new Thickness(2);
                    }
                    if (_ResizeBorders != null)
                    {
                        _ResizeBorders.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.WindowState = WindowState.Maximized;
                    if (_MainBorder != null)
                    {
                        _MainBorder.CornerRadius = new CornerRadius(0);
                        _MainBorder.Margin = new Thickness(0);
                    }
                    if (_ResizeBorders != null)
                    {
                        _ResizeBorders.Visibility = Visibility.Collapsed;
                    }
                    if (_TitleBar != null)
                    {
                        _TitleBar.CornerRadius = new CornerRadius(0);
                    }
                }
            }
        }
        #endregion

        #region Minimize
        public static readonly RoutedCommand Minimize = new RoutedCommand();

        #endregion

        #region Window Interaction Resize
        //main window borders
        private Border _MainBorder;
        /// <summary>
        /// Found in OnApplyTemplate and null when the template lacks them; every use checks for
        /// null.
        /// </summary>
        private Border _TitleBar;
        private Grid _ResizeBorders;

        //window borders
        private Rectangle _Top;
        private Rectangle _Bottom;
        private Rectangle _Left;
        private Rectangle _Right;
        private Rectangle _TopLeft;
        private Rectangle _TopRight;
        private Rectangle _BottomLeft;
        private Rectangle _BottomRight;

        //the state of the window before it's maximized, used when restoring
        private WindowState _oldState;

        //window directions
        public enum ResizeDirection
        {
            /// <summary>
            /// ResizeWindow adds these values to 61440, so renumbering them changes the command
            /// sent.
            /// </summary>
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }

        /// <summary>
        /// Captures the native window once it exists and installs the static WndProc as its message
        /// hook.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            _HwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
            _HwndSource.AddHook(new HwndSourceHook(WndProc));
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// WmGetMinMaxInfo reads the monitor and work rectangles from the MONITORINFO after this
        /// call.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetMonitorInfo")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("User32", EntryPoint = "MonitorFromWindow")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, Int32 flags);

        /// <summary>
        /// Declared as a class so P/Invoke passes it as a pointer. cbSize starts at its own
        /// marshaled size, which the API expects to be filled in before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {

            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));

            public RECT rcMonitor = new RECT();

            public RECT rcWork = new RECT();

            public int dwFlags = 0;
        }
        /// <summary>
        /// Width is the absolute horizontal extent, while Height is bottom minus top and goes
        /// negative when bottom lies above top. IsEmpty holds for any zero or inverted extent, e.g.
        /// (10,0,10,5).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;

            public int top;

            public int right;

            public int bottom;

            public static readonly RECT Empty;

            public int Width
            {
                get { return Math.Abs(right - left); }
            }

            public int Height
            {
                get { return bottom - top; }
            }

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            public bool IsEmpty
            {
                get
                {
                    return left >= right || top >= bottom;
                }
            }
            /// <summary>
            /// Return a user friendly representation of this struct
            /// </summary>
            public override string ToString()
            {
                if (this == RECT.Empty) { return "RECT {Empty}"; }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object obj)
            {
                if (!(obj is RECT)) { return false; }
                return (this == (RECT)obj);
            }

            public override int GetHashCode()
            {
                // Sums the field hashes, so equal rectangles hash alike; (1,2,3,4) and (4,3,2,1)
                // both give 10.
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            /// <summary>x coordinate of point.</summary>
            public int x;
            /// <summary>y coordinate of point.</summary>
            public int y;

            /// <summary>Construct a point of coordinates (x,y).</summary>
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }
        /// <summary>
        /// Field order must match the native structure, because WmGetMinMaxInfo copies it out of
        /// and back into the message's lParam memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        /// <summary>
        /// Static and shared by every WindowBase; it works only from the hwnd it is given. Messages
        /// not matched leave handled false, so default processing continues, and 0 is returned
        /// either way.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // This message's lParam points at a MINMAXINFO. Setting handled stops later hooks
                // and default processing from acting on it.
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;

                // Only a lock notification is acted on, and only while Enrollment._pVid is
                // non-zero.
                case WM_WTSSESSION_CHANGE:
                    {
                        if (wParam.ToInt32() == (int)WindowsSessionChangeMessages.MSG_WTS_SESSION_LOCK)
                        {
                            // If user is in the middle of an enrollment on terminal server, cancel the enrollment.
                            if (Enrollment._pVid != IntPtr.Zero)
                            {
                                Enrollment.CancelEnrollment();
                            }
                        }
                    }
                    break;
            }

            return (IntPtr)0;
        }
        /// <summary>
        /// Example: a 1920 x 1080 monitor at (0,0) with a 60-pixel taskbar on the left has work
        /// area (60,0,1920,1080), giving ptMaxPosition (60,0) and ptMaxSize (1860,1080). If
        /// MonitorFromWindow returns zero, the structure is written back unchanged.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // Modify the structure to fit task bar
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);

                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;

                // The maximized position is relative to the monitor's origin, so only the work
                // area's offset from the monitor edge is used.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);

                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - (rcWorkArea.top));

                // Converts the window's minimum size from DIPs to device pixels. At 144 DPI,
                // MinWidth 800 becomes 1200. Each window, dialogs included, uses its own
                // limits.
                HwndSource source = HwndSource.FromHwnd(hwnd);
                // Because the hook is static, the window is recovered from the handle. If the root
                // visual is not a Window, the main window's limits are used.
                Window window = (source != null ? source.RootVisual as Window : null) ?? Application.Current.MainWindow;
                mmi.ptMinTrackSize.x = (int)WindowBase.ConvertDIPixelsToPixels(window.MinWidth);
                mmi.ptMinTrackSize.y = (int)WindowBase.ConvertDIPixelsToPixels(window.MinHeight);
            }
            // Writing the edited structure back into the message memory is how the new limits
            // reach Windows.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        /// <summary>
        /// Sends WM_SYSCOMMAND with wParam 61440 plus the direction value; Left (1) gives 61441 and
        /// BottomRight (8) gives 61448. _HwndSource must already be set.
        /// </summary>
        private void ResizeWindow(ResizeDirection direction)
        {
            SendMessage(_HwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }
        private void ResetCursor(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// Attached only to the eight edge rectangles, so sender is one of them. The cursor is set
        /// before the resize starts, and ResetCursor leaves it alone while the button is held.
        /// </summary>
        private void Resize(object sender, MouseButtonEventArgs e)
        {
            Rectangle r = sender as Rectangle;

            switch (r.Name)
            {
                case "top":
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Top);
                    break;
                case "bottom":
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Bottom);
                    break;
                case "left":
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Left);
                    break;
                case "right":
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Right);
                    break;
                case "topLeft":
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.TopLeft);
                    break;
                case "topRight":
                    this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.TopRight);
                    break;
                case "bottomLeft":
                    this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.BottomLeft);
                    break;
                case "bottomRight":
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.BottomRight);
                    break;
            }
        }
        /// <summary>
        /// Same name-to-cursor mapping as Resize, but without starting a resize: left and right get
        /// SizeWE, top and bottom SizeNS, topLeft and bottomRight SizeNWSE, and the other two
        /// corners SizeNESW.
        /// </summary>
        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            Rectangle r = sender as Rectangle;

            switch (r.Name)
            {
                case "top":
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                    break;
                case "bottom":
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                    break;
                case "left":
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    break;
                case "right":
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    break;
                case "topLeft":
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                    break;
                case "topRight":
                    this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                    break;
                case "bottomLeft":
                    this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                    break;
                case "bottomRight":
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                    break;
            }
        }

        [DllImport("user32.dll")]
        public extern static bool ReleaseCapture();
        #endregion

        #region Utility Functions

        /// <summary>
        /// Cached DPI; 0 means it has not been read yet.
        /// </summary>
        private static int _dpi = 0;
        /// <summary>
        /// On first use, reads LOGPIXELSX from the screen device context (GetDC with a zero handle)
        /// and caches it for the life of the process. A later DPI change is therefore not picked
        /// up. At 96 the two conversions below return their input unchanged.
        /// </summary>
        public static int DPI
        {
            get
            {
                if(_dpi == 0)
                {
                    HandleRef hwnd = new HandleRef(null, IntPtr.Zero);
                    HandleRef hdc = new HandleRef(null, GetDC(hwnd));
                    _dpi = GetDeviceCaps(hdc, 88 /*LOGPIXELSX*/);
                    ReleaseDC(hwnd, hdc);
                }
                return _dpi;
            }
        }
        [DllImport("User32.dll")]
        static extern IntPtr GetDC(HandleRef hWnd);
        [DllImport("User32.dll")]
        static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);
        [DllImport("GDI32.dll")]
        static extern int GetDeviceCaps(HandleRef hDC, int nIndex);

        /// <summary>
        /// At 120 DPI, 150 pixels give 150 * 96 / 120 = 120.
        /// </summary>
        public static double ConvertPixelsToDIPixels(double pixels)
        {
            return pixels * (96.0 / (double)DPI);
        }

        /// <summary>
        /// At 120 DPI, 100 gives 125. WmGetMinMaxInfo truncates the result to int.
        /// </summary>
        public static double ConvertDIPixelsToPixels(double pixels)
        {
            return pixels * ((double)DPI / 96.0);
        }
        #endregion
    }
}
