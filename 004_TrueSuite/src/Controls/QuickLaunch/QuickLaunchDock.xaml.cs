/*
 * Shows a scrollable strip of shortcut buttons bound to the main window's quick-launch collection
 * view, with a reflection element sized to match the strip's scroll viewer. Arrow clicks move the
 * strip one button width plus 6 pixels, and firstVisibleIndex tracks the leftmost item so that
 * later layout changes (dialog close, zoom panel resize, image mouse-up) can scroll back to it. A
 * single click or the Apps key opens a detail dialog for items whose kind is not Action,
 * Application or Folder; a double click or Return opens their URI and shows a warning if that
 * fails. Downloaded thumbnail icons get their margins set when each button initializes and again
 * when UpdateImageButtonStyle walks the visual tree.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TrueSuite.Data;
using TrueSuite.Util;
using TrueSuite.Util.DragDrop;

namespace TrueSuite.Controls.QuickLaunch
{
    /// <summary>
    /// Interaction logic for QuickLaunchDock.xaml
    /// </summary>
    public partial class QuickLaunchDock : UserControl
    {
        public delegate void EditItemDialogClosed();
        /// <summary>
        /// Raised after the ShortcutItemDetail dialog closes, before the strip scrolls back to
        /// firstVisibleIndex.
        /// </summary>
        public event EditItemDialogClosed OnEditItemDialogClosed;
        MainWindow _MainWindow = null;
        /// <summary>
        /// Number of buttons the strip is sized for; firstVisibleIndex never goes above Items.Count
        /// minus this value.
        /// </summary>
        const int visibleNum = 9;
        public static bool firstTime = true;
        /// <summary>
        /// Set only by _PageButton_IsVisibleChanged, so until then the reflection width is not
        /// updated and the window-state restore does nothing.
        /// </summary>
        ScrollViewer _ScrollViewer = null;
        /// <summary>
        /// Stays 0x0 until the first ImageButton_SizeChanged, so an arrow click before that moves
        /// the strip by only 6 pixels.
        /// </summary>
        Size _ImageButtonSize;
        /// <summary>
        /// Index of the leftmost shown item; with 12 items it ranges from 0 to 3.
        /// </summary>
        int firstVisibleIndex = 0;

        public bool showOTPMessage = false;

        public QuickLaunchDock()
        {
            InitializeComponent();
            // Stays null if the main window is not a MainWindow, and then the list is never bound.
            _MainWindow = Application.Current.MainWindow as MainWindow;
            if (_MainWindow != null)
            {
                // The items are bound only when the main window raises this event.
                _MainWindow.OnQuickLaunchListLoaded += new MainWindow.QuickLaunchListLoaded(_MainWindow_OnQuickLaunchListLoaded);
            }

            SizeChanged += QuickLaunchDock_SizeChanged;

            App.OnStyleChanged += new App.StyleChangedDelegate(App_OnStyleChanged);
        }

        private void App_OnStyleChanged()
        {
            _SetReflectionWidth();
        }

        void _ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _SetReflectionWidth();
        }

        void _MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (_ScrollViewer != null)
            {
                double offset = _ScrollViewer.HorizontalOffset;
                _ScrollViewer.ScrollToLeftEnd();
                // Restores the saved offset at Render priority, so it runs after the jump to the
                // left end has been handled.
                this.Dispatcher.BeginInvoke(new _ScrollDelegate(ScrollToOffset), System.Windows.Threading.DispatcherPriority.Render, offset);
            }
        }

        void ScrollToOffset(double offset)
        {
            _ScrollViewer.ScrollToHorizontalOffset(offset);
        }

        void QuickLaunchDock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _SetReflectionWidth();
        }

        void _MainWindow_OnQuickLaunchListLoaded(CollectionViewSource QuickLaunchList)
        {
            // Binds to the view rather than the source, so the buttons follow the view's sorting
            // and filtering.
            _ItemsControl.ItemsSource = QuickLaunchList.View;
        }

        private void _ScrollLeftButton_Click(object sender, RoutedEventArgs e)
        {
            // The scroll viewer is a named part of the items control's template, looked up again
            // on every click.
            ScrollViewer scroller = _ItemsControl.Template.FindName("_ScrollViewer", _ItemsControl) as ScrollViewer;
            // One step is a button width plus the 6-pixel gap: with 64-pixel buttons the strip
            // moves 70 pixels left.
            scroller.ScrollToHorizontalOffset(scroller.HorizontalOffset - _ImageButtonSize.Width - 6);

            // Decrements only while above zero, so repeated clicks at the left end leave the index
            // at 0.
            if (firstVisibleIndex > 0)
            {
                firstVisibleIndex--;
            }
        }

        private void _ScrollRightButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer scroller = _ItemsControl.Template.FindName("_ScrollViewer", _ItemsControl) as ScrollViewer;
            scroller.ScrollToHorizontalOffset(scroller.HorizontalOffset + _ImageButtonSize.Width + 6);

            // With fewer than visibleNum items the bound is negative, and the index stays at 0.
            if (firstVisibleIndex < _ItemsControl.Items.Count - visibleNum)
            {
                firstVisibleIndex++;
            }
        }

        private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scroller = _ItemsControl.Template.FindName("_ScrollViewer", _ItemsControl) as ScrollViewer;
            // One line per 80 delta units, rounded up: a delta of 120 scrolls two lines and -240
            // scrolls three. A positive delta scrolls right.
            for (int i = 0; i < Math.Abs(e.Delta); i += 80)
            {
                if (e.Delta > 0)
                {
                    scroller.LineRight();
                }
                else
                {
                    scroller.LineLeft();
                }
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            HandleImageButtonClicked(sender);
        }

        /// <summary>
        /// Mouse-up uses the same handler as Click.
        /// </summary>
        private void ImageButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HandleImageButtonClicked(sender);
        }

        public void HandleImageButtonClicked(object sender)
        {
            Button button = sender as Button;

            if (button != null && button.DataContext is ShortcutItem)
            {
                // A positive result from the enrollment hand control's FingerEnrolling check
                // cancels the enrollment before the dialog can open.
                if (_MainWindow._QuickLaunchEnrollment._HandControl.CheckForFingerStatus(TrueSuite.Controls.Hand.FingerStatus.FingerEnrolling) > 0)
                {
                    Enrollment.CancelEnrollment();
                }

                ShortcutItem item = button.DataContext as ShortcutItem;
                if (item.Kind != ShortcutKind.Action &&
                        item.Kind != ShortcutKind.Application &&
                        item.Kind != ShortcutKind.Folder)
                {
                    Dialogs.ShortcutItemDetail detail = new TrueSuite.Dialogs.ShortcutItemDetail();
                    detail.DataContext = button.DataContext;
                    // WPF's ShowDialog returns a value on every close, so this branch runs whether
                    // the dialog was accepted or cancelled.
                    if (detail.ShowDialog().HasValue)
                    {
                        if (OnEditItemDialogClosed != null)
                        {
                            OnEditItemDialogClosed();
                        }

                        // Realigns only if the strip was scrolled. The offset is the button width
                        // times the index, for example 70 × 2 = 140. At the upper bound it scrolls
                        // to the right end.
                        ScrollViewer scroller = _ItemsControl.Template.FindName("_ScrollViewer", _ItemsControl) as ScrollViewer;
                        if (scroller.HorizontalOffset > 0)
                        {
                            if (firstVisibleIndex < _ItemsControl.Items.Count - visibleNum)
                                scroller.ScrollToHorizontalOffset(button.ActualWidth * firstVisibleIndex);
                            else
                                scroller.ScrollToRightEnd();
                        }
                    }
                }
            }
        }

        private void _PageButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The page button sits in the scroll viewer's template, so its templated parent is the
            // viewer.
            _ScrollViewer = (sender as FrameworkElement).TemplatedParent as ScrollViewer;

            _SetReflectionWidth();
        }

        void _SetReflectionWidth()
        {
            // Keeps the reflection as wide as the visible strip.
            if (_ScrollViewer != null)
                _Reflection.Width = _ScrollViewer.ActualWidth;
        }

        private void ImageButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Sets the drag-drop manager's static double-click flag before launching.
            DragDropManager._isMouseDoubleClick = true;
            HandleImageButtonDoubleClicked(sender);
        }

        private void ImageButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _ImageButtonSize = e.NewSize;
            // Sizes the items control for visibleNum buttons plus gaps plus 100: 64-pixel buttons
            // give 70 × 9 + 100 = 730.
            _ItemsControl.Width = (_ImageButtonSize.Width + 6) * visibleNum + 100;
        }

        private void HandleImageButtonDoubleClicked(object sender)
        {
            Button button = sender as Button;

            if (button != null && button.DataContext is ShortcutItem)
            {
                ShortcutItem item = button.DataContext as ShortcutItem;
                try
                {
                    if (item.Kind != ShortcutKind.Action &&
                        item.Kind != ShortcutKind.Application &&
                        item.Kind != ShortcutKind.Folder)
                    {

                        // Items with an identity card open their login URI; the others open their
                        // plain URI.
                        if (item.HasIdentityCard)
                        {
                            Process.Start(item.LoginUriString);
                        }
                        else
                        {
                            Process.Start(item.UriString);
                        }
                    }
                }
                catch (System.ComponentModel.Win32Exception winExcept)
                {
                    // Process.Start throws Win32Exception when the URI cannot be opened. The error
                    // is logged and a warning about the default browser is shown.
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, 
                        string.Format("{0} in launching browser", winExcept.ToString()));
                    // Reduces a specific culture to its parent, so "ar-SA" becomes "ar", and keeps
                    // a neutral culture's name as it is.
                    string cultureName = System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture ? 
                        System.Globalization.CultureInfo.CurrentUICulture.Name : System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
                    // Arabic and Hebrew get a right-aligned, right-to-left message box.
                    if (cultureName == "ar" || cultureName == "he")//save tranlation effect
                    {
                        // The title comes from AppPEFullName or AppFullName, depending on
                        // IsBiometriclessVersion.
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                            System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                Properties.Settings.Default.AppPEFullName, System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK,
                                System.Windows.MessageBoxOptions.RightAlign | System.Windows.MessageBoxOptions.RtlReading);
                        else
                            System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                Properties.Settings.Default.AppFullName, System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK,
                                System.Windows.MessageBoxOptions.RightAlign | System.Windows.MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                            System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                Properties.Settings.Default.AppPEFullName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        else
                            System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                Properties.Settings.Default.AppFullName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                }
            }
        }

        private void ImageButton_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return acts like a double click (launch), and the Apps key acts like a single click
            // (detail dialog).
            if (e.Key.Equals(System.Windows.Input.Key.Return))
            {
                HandleImageButtonDoubleClicked(sender);
            }
            else if (e.Key.Equals(System.Windows.Input.Key.Apps))
            {
                HandleImageButtonClicked(sender);
            }
        }

        private void _ZoomPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After the zoom panel resizes, the strip scrolls back to firstVisibleIndex, using the
            // first child's width as the step.
            ScrollViewer scroller = _ItemsControl.Template.FindName("_ScrollViewer", _ItemsControl) as ScrollViewer;
            
            if (scroller.HorizontalOffset > 0)
            {
                // Breaks after the first child, so only its width is used. A panel with no
                // children causes no scroll.
                foreach (UIElement element in (sender as AnimatedZoomPanel).Children)
                {
                    if (firstVisibleIndex < _ItemsControl.Items.Count - visibleNum)
                        scroller.ScrollToHorizontalOffset((element as FrameworkElement).ActualWidth * firstVisibleIndex);
                    else
                        scroller.ScrollToRightEnd();
                    break;
                }
            }
        }

        private void ImageButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image image = sender as Image;

            if (image != null && image.DataContext is ShortcutItem)
            {
                ScrollViewer scroller = _ItemsControl.Template.FindName("_ScrollViewer", _ItemsControl) as ScrollViewer;
                // The button is the image's logical parent. If it is not a button, nothing
                // scrolls.
                Button button = image.Parent as Button;
                if (button != null && scroller.HorizontalOffset > 0)
                {
                    if (firstVisibleIndex < _ItemsControl.Items.Count - visibleNum)
                        scroller.ScrollToHorizontalOffset(button.ActualWidth * firstVisibleIndex);
                    else
                        scroller.ScrollToRightEnd();
                }
            }
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Loads the thumbnail at ThumbnailPath/ThumbnailFileName to read its pixel size. Returns
        /// true only if the file exists and loads. On a missing file or an exception it returns
        /// false and leaves size unchanged.
        /// </summary>
        bool GetThumbFileSize(ShortcutItem item, ref System.Drawing.Size size)
        {
            bool Result = false;
            try
            {
                String ImageLocation = System.IO.Path.Combine(item.ThumbnailPath, item.ThumbnailFileName);
                if (System.IO.File.Exists(ImageLocation))
                {
                    // Disposing the image releases the file once the size has been read.
                    using (System.Drawing.Image image = System.Drawing.Image.FromFile(ImageLocation))
                    {
                        size = image.Size;
                    }
                    Result = true;
                }
            }
            catch (Exception exp)
            {
            }

            return Result;
        }

        private void ImageButton_Initialized(object sender, EventArgs e)
        {
            Button button = sender as Button;
            UpdateImageButton(button);
        }

        /// <summary>
        /// Centres a smaller downloaded thumbnail in its button and stores the item's icon type in
        /// Tag. Any exception is swallowed, so one bad item does not stop the rest.
        /// </summary>
        private void UpdateImageButton(Button button)
        {
            try
            {
                if (button != null && button.DataContext is ShortcutItem)
                {
                    ShortcutItem item = button.DataContext as ShortcutItem;
                    if (item != null)
                    {
                        // Only downloaded icons of items that are not Action, Application or
                        // Folder get a margin.
                        if (item.Kind != ShortcutKind.Action &&
                            item.Kind != ShortcutKind.Application &&
                            item.Kind != ShortcutKind.Folder &&
                            item.IconType == ShortcutIconType.DownLoaded)
                        {
                            Image image = button.FindName("_Image") as Image;
                            System.Drawing.Size size = new System.Drawing.Size();
                            if (GetThumbFileSize(item, ref size) && image != null)
                            {
                                // An unset button Width is NaN, and then this comparison is false,
                                // so no margin is set.
                                if (size.Width < button.Width)
                                {
                                    // The same margin goes on all four sides: a 64-pixel button
                                    // with a 32-pixel thumbnail gets (64 − 32) / 2 − 4 = 12.
                                    double marginWidth = (button.Width - size.Width) / 2 - 4;
                                    image.Margin = new Thickness(marginWidth);
                                }
                            }
                        }

                        // Set for every ShortcutItem button, whatever its kind, to the enum name
                        // of its icon type.
                        button.Tag = (button.DataContext as ShortcutItem).IconType.ToString();
                    }//if (item != null)
                }//if (button != null)
            }
            catch { }
        }

        /// <summary>
        /// Re-runs the margin and Tag update on every button inside the items control.
        /// </summary>
        public void UpdateImageButtonStyle()
        {
            EnumVisual(_ItemsControl);
        }

        /// <summary>
        /// Depth-first walk of the visual tree. It also recurses into buttons, so nested buttons
        /// are updated as well.
        /// </summary>
        public void EnumVisual(Visual myVisual)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                // 获取到当前的可视化对象
                Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                if (childVisual is Button)
                {
                    Button button = childVisual as Button;
                    UpdateImageButton(button);
                }
                EnumVisual(childVisual);
            }
        }

        /// <summary>
        /// Signature used to queue ScrollToOffset through the dispatcher.
        /// </summary>
        private delegate void _ScrollDelegate(double offset);
    }
}
