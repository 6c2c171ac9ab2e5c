/*
 * Code-behind for a sync panel with sign-up, subscribe and not-connected popups. Opening the
 * sign-up popup gives mouse capture to the grid and its subtree, and disables and dims the main
 * window's quick launch. Closing it reverses both. While the grid holds capture, a click on the
 * grid itself closes the popup of the first visible button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TrueSuite;

namespace TrueSuite.Controls
{
    /// <summary>
    /// Interaction logic for SyncPanel.xaml
    /// </summary>
    public partial class SyncPanel : UserControl
    {
        MainWindow _MainWindow;
        public SyncPanel()
        {
            InitializeComponent();
            // The main window is read once here and reused by every handler below.
            _MainWindow = Application.Current.MainWindow as MainWindow;
            _SyncGrid.MouseDown += delegate(object sender, MouseButtonEventArgs e)
            {
                // The source check skips clicks that land on the grid's children, so only clicks
                // reported on the grid itself close a popup.
                if (Mouse.Captured == _SyncGrid && e.OriginalSource == _SyncGrid)
                {
                    // Only one popup closes, chosen in this order: sign-up, then subscribe, then
                    // not-connected.
                    if (_SignUpBtn.Visibility == System.Windows.Visibility.Visible)
                        SignUPopup.IsOpen = false;
                    else if (_SubscribeBtn.Visibility == System.Windows.Visibility.Visible)
                        SubscribePopup.IsOpen = false;
                    else if (_NotConnectedBtn.Visibility == System.Windows.Visibility.Visible)
                        NotConnectedPopup.IsOpen = false;
                }
            };

            this.SignUPopup.Opened += (d, e) =>
            {
                Mouse.Capture(_SyncGrid, CaptureMode.SubTree);
                _MainWindow._QuickLaunch.IsEnabled = false;
                _MainWindow._QuickLaunch.Opacity = 0.25;
            };
            this.SignUPopup.Closed += (d, e) =>
            {
                // The state is restored only while the grid still holds capture. Capturing with
                // None releases it.
                if (Mouse.Captured == _SyncGrid)
                {
                    Mouse.Capture(_SyncGrid, CaptureMode.None);
                    _MainWindow._QuickLaunch.IsEnabled = true;
                    _MainWindow._QuickLaunch.Opacity = 1;
                }
            }; 
        }

        /// <summary>
        /// Unchecking the sign-up button re-enables quick launch even when the popup's Closed
        /// handler skipped that step.
        /// </summary>
        private void _SignUpBtn_Unchecked(object sender, RoutedEventArgs e)
		{
            _MainWindow._QuickLaunch.IsEnabled = true;
            _MainWindow._QuickLaunch.Opacity = 1;

        }

        private void _CreateAccountBtn_Click(object sender, RoutedEventArgs e)
        {

        }

		private void _ConnectedBtn_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void _YesBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void _CancelBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void _LogInInSignUp_Click(object sender, RoutedEventArgs e)
        {

        }

        private void _LogInInActivation_Click(object sender, RoutedEventArgs e)
        {

        }

        private void _ManageAccountBtnInActivation_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
