/*
 * Shows a registration form, or a profile editor once registration is done, and sends the entered
 * identity to the main window's TrueAPI. The constructor fills the fields from user settings and
 * picks the mode from the Registered flag. Both the register and save buttons validate email, then
 * name, before calling RegisterApp. RegisterApp sets each identity property, submits, and then
 * either saves the values to settings or puts the old values back into TrueAPI and shows an error.
 * Settings are reloaded on cancel and on close, which drops any changes that were never saved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TrueSuite;
using TrueSuite.Properties;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for UserRegistration.xaml
    /// </summary>
    public partial class UserRegistration : DialogBase
    {
        MainWindow _MainWindow;

        public UserRegistration()
        {
            Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace, "Enter UserRegistration");
            InitializeComponent();
            Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace, "Finished  InitializeComponent");
            _MainWindow = Application.Current.MainWindow as MainWindow;
            txtFirstName.Text = Settings.Default.FirstName;
            txtLastName.Text = Settings.Default.LastName;
            txtEmail.Text = Settings.Default.Email;
            txtCountry.Text = Settings.Default.Country;
            txtZip.Text = Settings.Default.Zip;
            

            // For an unregistered user, setting IsRegistering to true fires the change callback,
            // which shows Register Now and hides Save. A registered user leaves the property at
            // its default false, which fires no callback, so the update-profile layout is set by
            // hand below.
            if (Settings.Default.Registered == false)
            {
                IsRegistering = true;
            }
            else
            {
                this.txtRegisterTitle.Text = Properties.Resources.txtUpdateProfile;
                this.txtRegisterHint.Visibility = Visibility.Hidden;
                this.txtRegisterMsg1.Visibility = Visibility.Hidden;
                this._DockPanel.Visibility = Visibility.Hidden;
                this._RegisterNow.Visibility = Visibility.Collapsed;
                this._RegisterLater.Visibility = Visibility.Collapsed;
                this._Save.Visibility = Visibility.Visible;
                this._Canel.Visibility = Visibility.Visible;
            }

            Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace, "Leave  UserRegistration");
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            _Save.Focus();
            // && stops at the first failure, so if both checks fail only the email error is shown.
            if (_ValidateEmail() &&
                _ValidateName())
            {
                RegisterApp();
            }
        }

        private bool _ValidateEmail()
        {
            bool bRet = true;
            // Only two checks are made: the field is not empty and it contains an '@'. For
            // example, "a@" passes.
            if (String.IsNullOrEmpty(txtEmail.Text)
                || txtEmail.Text.Contains("@") == false)
            {
                // A neutral culture such as "he" is used as is. A specific culture such as "he-IL"
                // falls back to its parent, "he". This lets one comparison cover every regional
                // form of Arabic and Hebrew.
                string languageName = (System.Threading.Thread.CurrentThread.CurrentUICulture.IsNeutralCulture) ?
                            System.Threading.Thread.CurrentThread.CurrentUICulture.Name :
                            System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.Name;

                // For Arabic and Hebrew, the message box is right-aligned and set to read right to
                // left. The other branch uses default layout. In both branches, the title is the
                // PE product name when IsBiometriclessVersion is set.
                if (languageName == "ar" || languageName == "he")
                {
                    if (Settings.Default.IsBiometriclessVersion)
                    {
                        MessageBox.Show(Properties.Resources.txtEmailError, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.txtEmailError, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    }                    
                }
                else
                {
                    if (Settings.Default.IsBiometriclessVersion)
                    {
                        MessageBox.Show(Properties.Resources.txtEmailError, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.txtEmailError, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }                    
                }                
                bRet = false;
            }

            return bRet;
        }

        private bool _ValidateName()
        {
            bool bRet = true;
            // Only trailing spaces are cut, and the trimmed text is written back into the boxes. A
            // name of only spaces becomes empty and fails; leading spaces remain.
            txtFirstName.Text = txtFirstName.Text.TrimEnd(' ');
            txtLastName.Text = txtLastName.Text.TrimEnd(' ');
            if (String.IsNullOrEmpty(txtFirstName.Text)
                || String.IsNullOrEmpty(txtLastName.Text))
            {
                string languageName = (System.Threading.Thread.CurrentThread.CurrentUICulture.IsNeutralCulture) ?
                            System.Threading.Thread.CurrentThread.CurrentUICulture.Name :
                            System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.Name;

                if (languageName == "ar" || languageName == "he")
                {
                    if (Settings.Default.IsBiometriclessVersion)
                    {
                        MessageBox.Show(Properties.Resources.txtUserNameError, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.txtUserNameError, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    }                    
                }
                else
                {
                    if (Settings.Default.IsBiometriclessVersion)
                    {
                        MessageBox.Show(Properties.Resources.txtUserNameError, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.txtUserNameError, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }                    
                }                
                bRet = false;
            }

            return bRet;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace, "Enter Cancle clicked in UserRegistration");
            {
                try
                {
                    // Reload throws away any in-memory setting changes not yet saved, leaving the
                    // stored profile as it was. A failure is logged, not rethrown.
                    Settings.Default.Reload();
                }
                catch (Exception exc)
                {
                    Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Error, "Error happended in reload register information : " + exc.ToString());
                }
            }
            Util.LogFile.LogLine(Util.LogFile.LogLevel.LogLevel_Trace, "Leave Cancle clicked in UserRegistration");
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons stay disabled while the checks and submission run, and are re-enabled
            // when the handler finishes, whatever the outcome.
            _RegisterNow.IsEnabled = false;
            _Save.IsEnabled = false;
            if (_ValidateEmail() &&
                _ValidateName())
            {
                RegisterApp();
            }
            _RegisterNow.Focus();
            _RegisterNow.IsEnabled = true;
            _Save.IsEnabled = true;
        }

        public bool IsRegistering
        {
            get { return (bool)GetValue(IsRegisteringProperty); }
            set { SetValue(IsRegisteringProperty, value); }
        }

        public static readonly DependencyProperty IsRegisteringProperty =
            DependencyProperty.Register("IsRegistering", typeof(bool), typeof(UserRegistration),
            new UIPropertyMetadata(false, OnIsRegisteringChangedCallback));

        /// <summary>
        /// Keeps Register Now and Save mutually exclusive: true shows Register Now and collapses
        /// Save, false does the opposite.
        /// </summary>
        private static void OnIsRegisteringChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserRegistration dlg = d as UserRegistration;
            if (dlg != null)
            {
                dlg._RegisterNow.Visibility = ((bool)(e.NewValue)) ? Visibility.Visible : Visibility.Collapsed;
                dlg._Save.Visibility = ((bool)(e.NewValue)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void DialogBase_Closed(object sender, EventArgs e)
        {            
            // Runs on every close, including after a successful save. It drops anything left
            // unsaved in memory.
            Settings.Default.Reload();
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtbx = sender as TextBox;
            if (txtbx != null)
            {
                // Removes commas because RegisterApp joins first and last name with a comma into
                // one FullName value. Semicolons are removed as well. Assigning Text puts the
                // caret back at the start, so it is moved to the end: typing "Smith," leaves
                // "Smith" with the caret at 5.
                txtbx.Text = txtbx.Text.Replace(",", "");
                txtbx.Text = txtbx.Text.Replace(";", "");

                txtbx.SelectionStart = txtbx.Text.Length;
            }
        }

        /// <summary>
        /// Follows the two subscription radio buttons and starts at subscribed. RegisterApp sends
        /// it to TrueAPI and, on success, saves it to settings.
        /// </summary>
        bool _IsSubscribe = true;
        private void rbtnSubscription_Checked(object sender, RoutedEventArgs e)
        {
            _IsSubscribe = true;
        }

        private void rbtnNoSubscription_Checked(object sender, RoutedEventArgs e)
        {
            _IsSubscribe = false;
        }

        private void RegisterApp()
        {

            // TrueAPI gets the name as "First,Last", while settings store FullName as "First
            // Last". The customer ID is sent as its string form.
            _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_FullName, txtFirstName.Text + "," + txtLastName.Text);
            _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_Email, txtEmail.Text);
            _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_Country, txtCountry.Text);
            _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_ZIP, txtZip.Text);
            _MainWindow.TrueAPI.SetSubscriptionProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_Subscription, _IsSubscribe);
            _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_CustomerID, Settings.Default.CustomerID.ToString());

            // Settings change only when the submission succeeds, so a failed attempt leaves the
            // stored profile as it was.
            if (_MainWindow.TrueAPI.SubmitRegistration())
            {
                Settings.Default.Registered = true;
                Settings.Default.FirstName = txtFirstName.Text;
                Settings.Default.LastName = txtLastName.Text;
                Settings.Default.FullName = txtFirstName.Text + " " + txtLastName.Text;
                Settings.Default.Email = txtEmail.Text;
                Settings.Default.Country = txtCountry.Text;
                Settings.Default.Zip = txtZip.Text;
                Settings.Default.subscribed = _IsSubscribe;

                Settings.Default.Save();
            }
            else
            {
                // restore invalid settings
                _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_FullName, Settings.Default.FirstName + "," + Settings.Default.LastName);
                // The TrueAPI identity is rebuilt from the last saved settings so that it matches
                // what is stored. Subscription and customer ID are not sent again here.
                _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_Email, Settings.Default.Email);
                _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_Country, Settings.Default.Country);
                _MainWindow.TrueAPI.SetIdentityProperty(TrueAPIAdapter.TA_Identity_Property.TA_Id_ZIP, Settings.Default.Zip);

                string languageName = (System.Threading.Thread.CurrentThread.CurrentUICulture.IsNeutralCulture) ? 
                    System.Threading.Thread.CurrentThread.CurrentUICulture.Name : 
                    System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.Name;
                
                if (languageName == "ar" || languageName == "he")
                {
                    if (Settings.Default.IsBiometriclessVersion)
                    {
                        MessageBox.Show(Properties.Resources.txtRegistrationFailed, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.txtRegistrationFailed, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    }                    
                }
                else
                {
                    if (Settings.Default.IsBiometriclessVersion)
                    {
                        MessageBox.Show(Properties.Resources.txtRegistrationFailed, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.txtRegistrationFailed, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }                    
                }
            }

            // Checked after either outcome. A user who was already registered still reaches this
            // block after a failed update and its error message, so the dialog closes in that case
            // too. A first-time registration that fails leaves the dialog open.
            if (Settings.Default.Registered == true)
            {
                _MainWindow._StatusBorder.Visibility = Visibility.Collapsed;
                _MainWindow._StatusBorder.Height = 0;

                _MainWindow._StatusBorder.Visibility = Visibility.Collapsed;
                _MainWindow._StatusBorder.Height = 0;

                // Hiding the status bar is saved in settings, not only applied to the current
                // window.
                Settings.Default.ShowStatusBar = false;
                Settings.Default.Save();

                Close();
            }
        }

        private void _Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string action = "Privacy";
            // Builds a semicolon-separated string of "s", the action name and the current UI
            // culture, for example "s;Privacy;en-US". It encrypts the string with RijndaelSimple
            // and opens the fixed address with the result as its data parameter.
            string data = "s;" + action + ";" + System.Globalization.CultureInfo.CurrentUICulture.ToString();
            System.Diagnostics.Process.Start("http://redirect.example/gather.aspx?data=" + Util.RijndaelSimple.Encrypt(data));
        }
    }

}
