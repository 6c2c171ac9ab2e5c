/*
 * Plays four tutorial videos chosen by toggle buttons. Each click either restarts the current
 * video, when the same button is pressed while the video is visible, or unchecks the other
 * toggles, shows the video area, starts that button's file, hides every follow-up panel and
 * records the choice in _BtnType. When the viewer reports the end, the panel matching _BtnType is
 * shown and its toggle unchecked; on failure the logo returns. A zoom button copies the current
 * source and position into a popup player and disables the main window's quick-launch pane and
 * menu until ClosePopup re-enables them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TrueSuite.Dialogs;
using TrueSuite.Properties;
using System.Windows.Threading;

namespace TrueSuite.Controls.QuickLaunch
{
    public partial class QuickLaunchVideoTutor : UserControl
    {
        /// <summary>
        /// Cast once at construction; other handlers reach the quick-launch pane and main menu
        /// through it, so the control expects the application's main window to be a MainWindow.
        /// </summary>
        MainWindow _MainWindow;
        /// <summary>
        /// Last tutorial started; it decides between restarting and switching in the click handlers
        /// and picks the panel shown when a video ends. It starts as Invalid.
        /// </summary>
        private ButtonType _BtnType;

        public QuickLaunchVideoTutor()
        {
            InitializeComponent();
            _MainWindow = Application.Current.MainWindow as MainWindow;
        }

        /// <summary>
        /// Hides the logo and the three follow-up panels so none shows while a new video plays.
        /// </summary>
        private void SetBorderVisibility()
        {
            HP_SP_Logo.Visibility = Visibility.Hidden;
            _ManagePwdBorder.Visibility = Visibility.Hidden;
            LaunchWebBorder.Visibility = Visibility.Hidden;
            LogoWinBorder.Visibility = Visibility.Hidden;
        }

        private void ManagePwd_Click(object sender, RoutedEventArgs e)
        {
            // if the video tutorial is opened and the same button is clicked then play the current video from the start
            if ((_BtnType == ButtonType.ManagePwd) && (_VideoBorder.Visibility == Visibility.Visible))
            {
                _VideoViewer.PlayMedia();
            }
            else
            {
                // Only the other three toggles are cleared; the clicked button keeps the state the
                // click gave it.
                _LaunchSiteToggleBtn.IsChecked = false;
                _LogonToggleBtn.IsChecked = false;
                _WebToggleBtn.IsChecked = false;
                _VideoBorder.Visibility = Visibility.Visible;
                _VideoViewer.PlayMedia("Resources\\Video\\ManageWebSites.wmv");
                SetBorderVisibility();
                _BtnType = ButtonType.ManagePwd;
            }

            // Subscribes the end and failure handlers for this run; each of them unsubscribes both
            // again through RemoveMediaHandlers.
            AddMediaHandlers();
        }

        private void Logon_Click(object sender, RoutedEventArgs e)
        {
            // if the video tutorial is opened and the same button is clicked then play the current video from the start
            if ((_BtnType == ButtonType.Logon) && (_VideoBorder.Visibility == Visibility.Visible))
            {
                _VideoViewer.PlayMedia();
            }
            else
            {
                _WebToggleBtn.IsChecked = false;
                _LaunchSiteToggleBtn.IsChecked = false;
                _ManagePwdToggleBtn.IsChecked = false;
                _VideoBorder.Visibility = Visibility.Visible;
                _VideoViewer.PlayMedia("Resources\\Video\\Logon.wmv");
                SetBorderVisibility();
                _BtnType = ButtonType.Logon;
            }

            AddMediaHandlers();
        }

        private void LaunchSite_Click(object sender, RoutedEventArgs e)
        {
            // if the video tutorial is opened and the same button is clicked then play the current video from the start
            if ((_BtnType == ButtonType.LaunchSite) && (_VideoBorder.Visibility == Visibility.Visible))
            {
                _VideoViewer.PlayMedia();
            }
            else
            {
                _WebToggleBtn.IsChecked = false;
                _LogonToggleBtn.IsChecked = false;
                _ManagePwdToggleBtn.IsChecked = false;
                _VideoBorder.Visibility = Visibility.Visible;
                _VideoViewer.PlayMedia("Resources\\Video\\LaunchSite.wmv");
                SetBorderVisibility();
                _BtnType = ButtonType.LaunchSite;
            }

            AddMediaHandlers();
        }

        private void LaunchWeb_Click(object sender, RoutedEventArgs e)
        {
            // if the video tutorial is opened and the same button is clicked then play the current video from the start
            if ((_BtnType == ButtonType.LaunchWeb) && (_VideoBorder.Visibility == Visibility.Visible))
            {
                _VideoViewer.PlayMedia();
            }
            else
            {
                _LogonToggleBtn.IsChecked = false;
                _ManagePwdToggleBtn.IsChecked = false;
                _LaunchSiteToggleBtn.IsChecked = false;
                _VideoBorder.Visibility = Visibility.Visible;
                _VideoViewer.PlayMedia("Resources\\Video\\WebSiteLogin.wmv");
                SetBorderVisibility();
                _BtnType = ButtonType.LaunchWeb;
            }

            AddMediaHandlers();
        }

        public void AddMediaHandlers()
        {
            _VideoViewer.OnMediaEnded += new TrueSuite.Controls.VideoViewer.MediaEvent(_VideoViewer_OnMediaEnded);
            _VideoViewer.OnMediaFailed += new TrueSuite.Controls.VideoViewer.MediaFailedEvent(_VideoViewer_OnMediaFailed);
        }

        public void RemoveMediaHandlers()
        {
            // Removing with a freshly created delegate works because delegate equality compares
            // target and method, so this detaches the instances added in AddMediaHandlers.
            _VideoViewer.OnMediaEnded -= new TrueSuite.Controls.VideoViewer.MediaEvent(_VideoViewer_OnMediaEnded);
            _VideoViewer.OnMediaFailed -= new TrueSuite.Controls.VideoViewer.MediaFailedEvent(_VideoViewer_OnMediaFailed);
        }

        void _VideoViewer_OnMediaEnded()
        {
            RemoveMediaHandlers();
            // Each tutorial ends on its own follow-up panel; e.g. Logon shows LogoWinBorder and
            // unchecks _LogonToggleBtn. The final else covers LaunchSite and also Invalid, showing
            // the logo.
            if (_BtnType == ButtonType.ManagePwd)
            {
                _ManagePwdBorder.Visibility = Visibility.Visible;
                _ManagePwdToggleBtn.IsChecked = false;
            }
            else if (_BtnType == ButtonType.LaunchWeb)
            {
                LaunchWebBorder.Visibility = Visibility.Visible;
                _WebToggleBtn.IsChecked = false;
            }
            else if (_BtnType == ButtonType.Logon)
            {
                LogoWinBorder.Visibility = Visibility.Visible;
                _LogonToggleBtn.IsChecked = false;
            }
            else
            {
                HP_SP_Logo.Visibility = Visibility.Visible;
                _LaunchSiteToggleBtn.IsChecked = false;
            }
            // Hiding the video area makes the next click on the same button start the video afresh
            // instead of taking the restart branch.
            _VideoBorder.Visibility = Visibility.Hidden;
        }

        void _VideoViewer_OnMediaFailed(Exception errorException)
        {
            RemoveMediaHandlers();
            // On failure only the logo is shown again; the toggle buttons keep their state.
            HP_SP_Logo.Visibility = Visibility.Visible;
            _VideoBorder.Visibility = Visibility.Hidden;
        }

        private void _btnTryPwd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // No code needed!
        }

        private void _btnTryLogonWin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           _MainWindow._QuickLaunch._QuickLaunchSetting.SetPasswordSetupText();
        }

        private void _Register_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ShowDialog blocks here until the registration dialog is closed.
            UserRegistration RegDialog = new UserRegistration();
            RegDialog.ShowDialog();
        }
        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Collapsing the border and setting its height to zero leaves it taking no layout
            // space.
            _StatusBorder.Visibility = Visibility.Collapsed;
            _StatusBorder.Height = 0;

            // Save Status bar state
            Settings.Default.ShowStatusBar = false;
            // Save writes the user settings, so the hidden status bar persists beyond this
            // session.
            TrueSuite.Properties.Settings.Default.Save();
        }

        private void _WebToggleBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            // All four Unchecked handlers pause the one shared viewer, whichever video it is
            // playing.
            _VideoViewer.PauseMedia();
        }

        private void _ManagePwdToggleBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            _VideoViewer.PauseMedia();
        }

        private void _LogonToggleBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            _VideoViewer.PauseMedia();
        }

        private void _LaunchSiteToggleBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            _VideoViewer.PauseMedia();
        }

        private void _ZoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            // Zooming needs a loaded video; with no source the click does nothing.
            if (_VideoViewer._MediaElement.Source != null)
            {
                // Stop and clean-up current video
                TimeSpan CurrPosition = _VideoViewer._MediaElement.Position;
                _VideoViewer._MediaElement.Stop();

                // Synch up the video popup with the current playing video
                _MediaElement.Source = _VideoViewer._MediaElement.Source;
                _MediaElement.Position = CurrPosition;
                _MediaElement.Play();

                // Set popup size before opening it
                _PopUp.Width = _VideoTutorBorder.ActualWidth - 320;
                // The popup is the tutor border's width minus 320 and its full height; e.g. a
                // border 1000 wide gives a popup 680 wide.
                _PopUp.Height = _VideoTutorBorder.ActualHeight;

                // Open popup to play in zoomed mode
                _PopUp.IsOpen = true;

                // Disable quick launch pane and tile menu during zoomed video playback 
                _MainWindow._QuickLaunch.IsEnabled = false;
                // These panes are re-enabled only in ClosePopup, which the close button and the
                // end of the zoomed video both call.
                _MainWindow._MainMenu.IsEnabled = false;
            }
        }

        private void _CloseVideoBtn_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        public void ClosePopup()
        {
            // Stop main video
            _VideoViewer.StopMedia();

            // Stop and clean-up zoomed in video 
            _MediaElement.Stop();
            // Clearing Source leaves the popup player empty until the next zoom copies a source
            // in.
            _MediaElement.Source = null;

            // Close popup
            _PopUp.IsOpen = false;

            // Enable back quick launch and tile menu
            _MainWindow._QuickLaunch.IsEnabled = true;
            _MainWindow._MainMenu.IsEnabled = true;
        }

        private void _MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }
        private enum ButtonType
        {
            /// <summary>
            /// Value before any tutorial has been chosen.
            /// </summary>
            Invalid = 0,
            ManagePwd,
            Logon,
            LaunchWeb,
            LaunchSite,
        }
    }
}
