/*
 * Shows this control's content in a separate borderless window that stays over the control's
 * on-screen area, so the content sits above whatever the parent window draws. Content written in
 * markup is moved into that host window when the control initializes. Changes to this control's
 * layout, size or visibility, and to the parent window's location, layout or size, all call
 * UpdateOverlayHostWindow. That method sets the host's owner, size and screen position, then shows
 * or hides it. _Parent is only assigned in OnInitialized, so the parent-window hooks exist only
 * after initialization.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace TrueSuite.Controls
{
    internal class OverlayWindow : ContentControl
    {
        /// <summary>
        /// Top-level window that actually displays the overlay content; it is assigned only in the
        /// constructor, so OverlayChild's null checks find it set afterwards.
        /// </summary>
        Window _OverylayHostWindow;
        /// <summary>
        /// Window that contains this control, found in OnInitialized; it becomes the host's Owner,
        /// takes focus back from it, and its movement triggers repositioning.
        /// </summary>
        Window _Parent;

        static OverlayWindow()
        {
            // Makes WPF look up the default style keyed on this type rather than on
            // ContentControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OverlayWindow), new FrameworkPropertyMetadata(typeof(OverlayWindow)));
        }

        public OverlayWindow()
        {
            _OverylayHostWindow = new Window();
            _OverylayHostWindow.Background = Brushes.Transparent;
            _OverylayHostWindow.AllowsTransparency = false;
            _OverylayHostWindow.WindowStyle = WindowStyle.None;
            _OverylayHostWindow.ShowInTaskbar = false;
            _OverylayHostWindow.ResizeMode = ResizeMode.NoResize;
            // The host cannot take keyboard focus, and mouse presses on it hand focus to the
            // parent in the PreviewMouseDown handler.
            _OverylayHostWindow.Focusable = false;
            _OverylayHostWindow.PreviewMouseDown += new MouseButtonEventHandler(_OverylayHostWindow_PreviewMouseDown);
            // These three hooks keep the host window matched to this control when it moves within
            // layout, resizes, or is shown or hidden.
            this.LayoutUpdated += new System.EventHandler(OverlayWindow_LayoutUpdated);
            this.SizeChanged += new SizeChangedEventHandler(OverlayWindow_SizeChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OverlayWindow_IsVisibleChanged);
        }

        void OverlayWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateOverlayHostWindow();   
        }

        void OverlayWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateOverlayHostWindow();
        }

        void OverlayWindow_LayoutUpdated(object sender, EventArgs e)
        {
            UpdateOverlayHostWindow();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);


            _Parent = GetParentWindow(this);
            // Following the parent's move and resize keeps the overlay in place when the whole
            // window is dragged or resized, not only when this control's own layout changes.
            _Parent.LocationChanged += new EventHandler(_Parent_LocationChanged);
            _Parent.LayoutUpdated += new EventHandler(_Parent_LayoutUpdated);
            _Parent.SizeChanged += new SizeChangedEventHandler(_Parent_SizeChanged);

            //
            // Allow the user to set the overlay window's contents via a 
            // markup-defined control nested inside.
            // 
            if (this.Content != null && this.OverlayChild != this.Content)
            {
                // The content is moved through a temporary: clearing Content first detaches the
                // element from this control, because a WPF element can have only one logical
                // parent.
                object temp = this.Content;
                this.Content = null;
                this.OverlayChild = temp;
            }
        }

        void _Parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateOverlayHostWindow();
        }

        void _Parent_LayoutUpdated(object sender, EventArgs e)
        {
            UpdateOverlayHostWindow();
        }

        void _Parent_LocationChanged(object sender, EventArgs e)
        {
            UpdateOverlayHostWindow();
        }

        void _OverylayHostWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _Parent.Focus();
        }

        public object OverlayChild
        {
            // The overlay content lives in the host window, not in this control's Content; the
            // getter returns null and the setter does nothing while no host exists.
            get { return _OverylayHostWindow == null ? null : _OverylayHostWindow.Content; }
            set
            {
                if (_OverylayHostWindow != null)
                    _OverylayHostWindow.Content = value;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measures whichever object holds the content, normally the overlay child because
            // Content is emptied in OnInitialized, so this control reserves matching layout space
            // clamped to the constraint. E.g. desired 300x200 under 250xInfinity gives 250x200;
            // content that is not a FrameworkElement gives 0x0.
            FrameworkElement elem = (this.OverlayChild ?? this.Content) as FrameworkElement;
            Size ret = new Size();
            if (elem != null)
            {
                elem.Measure(constraint);
                ret.Height = Math.Min(elem.DesiredSize.Height, constraint.Height);
                ret.Width = Math.Min(elem.DesiredSize.Width, constraint.Width);
            }
            return ret;
        }

        /// <summary>
        /// Walks up recursively, using the visual parent first and the logical Parent when there is
        /// no visual one, and stops at the first Window. If the walk ends without a Window, the
        /// result is Application.Current.MainWindow.
        /// </summary>
        Window GetParentWindow(DependencyObject o)
        {
            Window window = Application.Current.MainWindow;
            DependencyObject tempParent = VisualTreeHelper.GetParent(o);
            if (tempParent == null)
            {
                FrameworkElement element = o as FrameworkElement;
                if (element != null)
                {
                    if (element is Window)
                        window = element as Window;
                    else if (element.Parent != null)
                    {
                        window = GetParentWindow(element.Parent);
                    }
                }
            }
            else
            {
                window = GetParentWindow(tempParent);
            }

            return window;
        }

        void UpdateOverlayHostWindow()
        {
            try
            {
                try
                {
                    // Setting Owner keeps the host above the parent and minimizes it with it.
                    // Setting it throws if the owner has not been shown yet, and the inner catch
                    // lets positioning go on in that case.
                    if (this._OverylayHostWindow.Owner != _Parent)
                        this._OverylayHostWindow.Owner = _Parent;
                }
                catch (Exception exp) { }

                if (this.IsVisible == true)
                {
                    this._OverylayHostWindow.Width = this.ActualWidth;
                    this._OverylayHostWindow.Height = this.ActualHeight;
                    // PointToScreen returns device pixels, while Window.Left and Top are in
                    // device-independent units, hence the division below.
                    Point p = this.PointToScreen(new Point(0, 0));

                    // To support > 100% DPI scaling, we need to take into account the main window's 
                    // DPI settings and adjust fromDevice accordingly, because this DoModal dialog
                    // could be started on a different "monitor" from the main window and, therefore, 
                    // could be using a different DPI setting
                    Matrix fromDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                    // M11 and M22 are the horizontal and vertical DPI scale factors; e.g. at 150%
                    // scaling M11 is 1.5, so a control at screen pixel 300 puts the host at Left
                    // 200.
                    double widthScaling = fromDevice.M11;
                    double heightScaling = fromDevice.M22;

                    this._OverylayHostWindow.Left = p.X / widthScaling;
                    this._OverylayHostWindow.Top = p.Y / heightScaling;
                    this._OverylayHostWindow.Show();
                }
                else
                {
                    // Hiding the host when this control is not visible keeps the overlay from
                    // staying on screen after the control is gone.
                    this._OverylayHostWindow.Hide();
                }
            }
            catch (Exception e) { }
        }
    }
}
