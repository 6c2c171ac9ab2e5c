using System;
using System.Windows;
using System.Windows.Controls;
using TrueSuite.Dialogs;
using TrueSuite.Properties;
using TrueSuite.Util;

namespace TrueSuite.Controls.QuickLaunch
{
    /// <summary>
    /// The personal settings view (fast user switching and the sensor light, kept by BioLayer) and
    /// the Windows logon view (the Windows password the fingerprint logon hands to Windows).
    /// </summary>
    public partial class QuickLaunchSetting : UserControl
    {
        // Set while the check boxes are filled from the store, so filling them writes nothing back.
        private bool _loading;

        public QuickLaunchSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the stored personal settings.
        /// </summary>
        public void ResetPersonalSetting()
        {
            // Setting IsChecked raises the Changed handlers; the flag keeps them from writing the
            // values just read back to the store.
            _loading = true;
            try
            {
                BioLayConvert.TS_SETTING setting = new BioLayConvert.TS_SETTING();
                setting.Type = BioLayConvert.TS_SETTING_TYPE.TS_SETTING_TOUCHCONTROL;
                // When the read fails the box keeps whatever state it had.
                if (BioLayConvert.GetSetting((int)setting.Type, ref setting))
                    _FUS.IsChecked = setting.m_Setting.m_TouchControl.bIsFusEnabled;

                setting = new BioLayConvert.TS_SETTING();
                setting.Type = BioLayConvert.TS_SETTING_TYPE.TS_SETTING_APPCONTROL;
                if (BioLayConvert.GetSetting((int)setting.Type, ref setting))
                    _LED.IsChecked = setting.m_Setting.m_AppControl.bIsLEDEnabled;
            }
            catch (Exception ex)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "QuickLaunchSetting", "ResetPersonalSetting", ex);
            }
            finally
            {
                // Cleared in finally so an exception cannot leave both handlers silenced.
                _loading = false;
            }
        }

        /// <summary>
        /// Describes whether a Windows password is set and offers to create or change it.
        /// </summary>
        public void SetPasswordSetupText()
        {
            if (Settings.Default.IsSetWindowsPW)
            {
                _PasswordSetupText.Text = TrueSuite.Properties.Resources.txtEnterPasswordHint;
                _SetPasswordButton.Content = TrueSuite.Properties.Resources.txtVerifyPassword;
                _RemovePasswordButton.Visibility = Visibility.Visible;
            }
            else
            {
                _PasswordSetupText.Text = TrueSuite.Properties.Resources.txtCreatePasswordHintText;
                _SetPasswordButton.Content = TrueSuite.Properties.Resources.txtCreatePassword;
                _RemovePasswordButton.Visibility = Visibility.Collapsed;
            }
        }

        private void _FUS_Changed(object sender, RoutedEventArgs e)
        {
            if (_loading)
                return;
            BioLayConvert.TS_SETTING setting = new BioLayConvert.TS_SETTING();
            setting.Type = BioLayConvert.TS_SETTING_TYPE.TS_SETTING_TOUCHCONTROL;
            // Read first so the write keeps the other fields of the same setting block and only
            // this flag changes.
            BioLayConvert.GetSetting((int)setting.Type, ref setting);
            // IsChecked is nullable; the indeterminate state counts as off.
            setting.m_Setting.m_TouchControl.bIsFusEnabled = (_FUS.IsChecked == true);
            BioLayConvert.SetSetting((int)setting.Type, ref setting);
        }

        private void _LED_Changed(object sender, RoutedEventArgs e)
        {
            if (_loading)
                return;
            BioLayConvert.TS_SETTING setting = new BioLayConvert.TS_SETTING();
            setting.Type = BioLayConvert.TS_SETTING_TYPE.TS_SETTING_APPCONTROL;
            BioLayConvert.GetSetting((int)setting.Type, ref setting);
            setting.m_Setting.m_AppControl.bIsLEDEnabled = (_LED.IsChecked == true);
            BioLayConvert.SetSetting((int)setting.Type, ref setting);
        }

        /// <summary>
        /// Asks for the Windows password (twice when the account has none yet) and hands it to
        /// the fingerprint logon.
        /// </summary>
        private void _SetPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            Password dlg = new Password();
            // With an empty Windows password the dialog asks for a new one rather than the current
            // one.
            dlg.ShowCreatePassword = Enrollment.IsEmptyWindowsPassword();
            dlg._PasswordHintText.Text = dlg.ShowCreatePassword ? TrueSuite.Properties.Resources.txtCreatePasswordHint : TrueSuite.Properties.Resources.txtEnterPasswordHint;
            if (dlg.ShowDialog() == true)
            {
                // Zero means the credential was stored; only then is the flag set and saved, so a
                // cancel or failure leaves it unchanged.
                if (BioLayConvert.SetPlainCredential(dlg.PasswordValue) == 0)
                {
                    Settings.Default.IsSetWindowsPW = true;
                    Settings.Default.Save();
                }
            }
            // Runs on every outcome so the menu and text always show the saved flag.
            UpdateMenuState();
        }

        private void _RemovePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared only when the credential was removed.
            if (BioLayConvert.RemovePlainCredential() == 0)
            {
                Settings.Default.IsSetWindowsPW = false;
                Settings.Default.Save();
            }
            UpdateMenuState();
        }

        /// <summary>
        /// Brings back the preloaded web sites once the user confirms, and refreshes the list.
        /// </summary>
        private void _RestoreIconsButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            // The caption follows the edition being run.
            string caption = Settings.Default.IsBiometriclessVersion ? Settings.Default.AppPEFullName : Settings.Default.AppFullName;
            // Without the main window there is nothing to reload, so the question is not asked.
            if (mainWindow == null || MessageBox.Show(TrueSuite.Properties.Resources.txtRestoreIconsConfirm, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            mainWindow.QuickLaunchList.ReloadAllWebShortcuts();
            mainWindow.UpdateQuickLaunchList();
        }

        private void _PrintAllButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
                mainWindow.PrintWebShortcutItems();
        }

        private void UpdateMenuState()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
                mainWindow._MainMenu._SetUpWinPwdRadioButton.Tag = Settings.Default.IsSetWindowsPW ? @"on" : @"off";
            SetPasswordSetupText();
        }
    }
}
