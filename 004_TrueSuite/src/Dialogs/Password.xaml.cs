/*
 * Either sets a new password for the current Windows user or checks the typed password against
 * that account, as chosen by ShowCreatePassword. OK_Click validates the input and calls native DLL
 * functions for the check or the change. On success it sets DialogResult to true and closes. Every
 * failure shows a message box and keeps the dialog open for another try. Message boxes take
 * right-to-left options for Arabic and Hebrew UI cultures, and their title depends on
 * IsBiometriclessVersion. One DispatcherTimer serves both password boxes: it hides a caps-lock
 * warning tooltip ten seconds after it opens, and key presses, focus loss and window moves also
 * hide it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;  
using System.Runtime.InteropServices;   
using System.Windows.Input;
using System.Globalization;
using BioLayerAdapter;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for Password.xaml
    /// </summary>
    public partial class Password : DialogBase
    {
        /// <summary>
        /// Native check of a local account's password. VerifyPassword passes its result straight
        /// through, and OK_Click treats 0 as a match.
        /// </summary>
        [DllImport("EnumWindowsUsers.dll")]
        private static extern Int32 VerifyLocalWindowsUserPassword(
         [MarshalAs(UnmanagedType.LPWStr)] String userName, [MarshalAs(UnmanagedType.LPWStr)] String password);


        /// <summary>
        /// Native check for a domain account, taking the domain name as a third argument. As with
        /// the local check, 0 is read as success.
        /// </summary>
        [DllImport("EnumWindowsUsers.dll")]
        private static extern Int32 VerifyDomainUserPwd([MarshalAs(UnmanagedType.LPWStr)] String UserName, [MarshalAs(UnmanagedType.LPWStr)] String Pwd,
            [MarshalAs(UnmanagedType.LPWStr)] String domain);

        /// <summary>
        /// Changes a user's password through the Windows network API. A result of 0 means success,
        /// and any other value is turned into a readable message through Win32Exception.
        /// </summary>
        [DllImport("Netapi32.dll")]
        private static extern Int32 NetUserChangePassword([MarshalAs(UnmanagedType.LPWStr)] String domainName, [MarshalAs(UnmanagedType.LPWStr)] String userName, [MarshalAs(UnmanagedType.LPWStr)] String oldPassword, [MarshalAs(UnmanagedType.LPWStr)] String newPassword);

        /// <summary>
        /// Shared by both password boxes. It drives the ten-second auto-hide of whichever caps-lock
        /// tooltip IsCapsLocked opened.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        private bool _createPasswordMode; //true for creating, false for verifying existing password    
        /// <summary>
        /// Makes the first LocationChanged seen while the dialog is visible be skipped. Only later
        /// moves hide the caps-lock tooltip.
        /// </summary>
        private bool _firstTimeChangeLocation = true;

        public Password()
        {
            InitializeComponent();
            _PasswordBox.Focus();
        }

        /// <summary>
        /// Setting true switches to create mode: it sets the create title and tooltip and shows the
        /// confirm box. Setting false only hides the confirm box, and Hidden still keeps its layout
        /// space. The title and tooltip stay as they were.
        /// </summary>
        public bool ShowCreatePassword
        {
            get { return _createPasswordMode; }
            set
            {
                _createPasswordMode = value;

                if (value)
                {
                    Title = Properties.Resources.txtPasswordCreate;
                    _PasswordBox.ToolTip = Properties.Resources.txtTypePassword;
                    _PasswordBoxConfirm.Visibility = Visibility.Visible;
                }
                else
                {
                    _PasswordBoxConfirm.Visibility = Visibility.Hidden;
                }

                _PasswordBox.Focus();
            }
        }

        public string PasswordValue
        {
            // Returns whatever is currently typed in the first box, including an empty string.
            get { return _PasswordBox.Password; }
            set { }//do nothing
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a dialog shown with ShowDialog closes it, so no explicit
            // Close is needed here.
            DialogResult = false;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Gives the language name used to pick right-to-left message boxes. A specific culture
            // such as he-IL yields its parent's name, he. A neutral culture is used as it stands.
            string loczName = System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;

            if (ShowCreatePassword) //creating new password
            {
                //To refrain from using the password managment dialog is the user does not have a password set 
                //and does not want to set one
                if (string.IsNullOrEmpty(_PasswordBox.Password))
                {
                    // Arabic and Hebrew get RightAlign and RtlReading. IsBiometriclessVersion
                    // picks AppPEFullName over AppFullName as the title. The same four-way choice
                    // repeats for every message in this method.
                    if (loczName == "ar" || loczName == "he" )
                    {
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtEmptyPassword,Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                        else
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtEmptyPassword,Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtEmptyPassword, Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        else 
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtEmptyPassword, Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                    _PasswordBox.Focus();
                    // Returns before the native call, so an empty password is never sent and the
                    // dialog stays open.
                    return;
                }

                // string.Equals is an exact, case-sensitive comparison of the two boxes.
                if (string.Equals(_PasswordBox.Password, _PasswordBoxConfirm.Password))
                {
                    // Sets the typed password for the current user in the current user domain,
                    // with an empty string as the old password. Only a result of 0 closes the
                    // dialog with true.
                    Int32 updateRes = NetUserChangePassword(System.Environment.UserDomainName, System.Environment.UserName, string.Empty, _PasswordBox.Password);
                    if (updateRes == 0)
                    {
                        DialogResult = true;
                        Close();
                    }
                    else
                    {

                        // Convert the Win32 Error Code into a .NET Exception.
                        System.ComponentModel.Win32Exception exc = new System.ComponentModel.Win32Exception(updateRes);
                        // Win32Exception looks up the system text for the error code, so the user
                        // sees the Windows reason rather than the number.
                        string errorDescription = exc.Message;

                        // If the system has no text for the code, no box is shown. The dialog
                        // simply stays open with focus back in the password box.
                        if (errorDescription.Length > 0)
                        {
                            if (loczName == "ar" || loczName == "he")
                            {
                                if (Properties.Settings.Default.IsBiometriclessVersion)
                                    System.Windows.Forms.MessageBox.Show(errorDescription, Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                                else
                                    System.Windows.Forms.MessageBox.Show(errorDescription, Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                            }

                            else
                            {
                                if (Properties.Settings.Default.IsBiometriclessVersion)
                                    System.Windows.Forms.MessageBox.Show(errorDescription, Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                else
                                    System.Windows.Forms.MessageBox.Show(errorDescription, Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            }
                        }

                    }

                    _PasswordBox.Focus();
                }
                else
                {
                    if (loczName == "ar" || loczName == "he")
                    {
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorPasswordMismatch, Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                        else
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorPasswordMismatch, Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorPasswordMismatch, Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        else
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorPasswordMismatch, Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                    // Both boxes are cleared after a mismatch, so the pair has to be typed again
                    // from scratch.
                    _PasswordBox.Password = "";
                    _PasswordBoxConfirm.Password = "";
                    _PasswordBox.Focus();
                }
            }
            else //verifying existing password
            {
                // Verify mode: only the first box is checked, and the confirm box plays no part.
                if (VerifyPassword() == 0)
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    if (loczName == "ar" || loczName == "he")
                    {
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorExistingPassword, Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                        else
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorExistingPassword,Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorExistingPassword, Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        else
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorExistingPassword, Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }

                    // Only the first box is cleared before the retry.
                    _PasswordBox.Password = "";
                    _PasswordBox.Focus();
                }
            }
        }

        /// <summary>
        /// Password verification method
        /// </summary>
        /// <returns></returns>
        private Int32 VerifyPassword()
        {
            Int32 verifyRes = 0;
            // Treats the account as local when the user's domain name equals the machine name
            // ignoring case, for example machine PC1 with domain pc1. Otherwise it calls the
            // domain check with that domain name. The native result is returned unchanged.
            if (System.Environment.MachineName.ToUpper().Equals(System.Environment.UserDomainName.ToUpper())) // means it is local windows account.
            {
                verifyRes = VerifyLocalWindowsUserPassword(System.Environment.UserName, _PasswordBox.Password);
            }
            else // means it's the domain account.
            {
                verifyRes = VerifyDomainUserPwd(System.Environment.UserName, _PasswordBox.Password, System.Environment.UserDomainName);
            }
            return verifyRes;
        }


        private void _PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shows the caps-lock warning as soon as the box gains focus if caps lock is already
            // on. The return value is not needed here.
            IsCapsLocked();
        }

        private void _PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box hides any open warning and stops the countdown.
            StopTimer();
        }

        /// <summary>
        /// For the Caps Lock key, IsCapsLocked runs first. If it reports caps lock on, the tooltip
        /// stays and the ten-second countdown restarts. If off, the warning is hidden. Any other
        /// key hides the warning at once.
        /// </summary>
        private void _PasswordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key pressedKey = e.Key;
            if (pressedKey.Equals(Key.CapsLock))
            {
                if (!IsCapsLocked())
                {
                    StopTimer();
                }
            }
            else
            {
                StopTimer();
            }
        }

        private void _PasswordBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // set the tooltip at mouse enter
            if (MainWindow._sensorConnected)
            {
                _PasswordBox.ToolTip = Properties.Resources.txtPasswordTooltip;
            }
            else
            {
                _PasswordBox.ToolTip = Properties.Resources.txtBioLessPswTip;                
            }
        }

        private void _PasswordBoxConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same caps-lock check as the first box. IsCapsLocked opens only the tooltip of
            // whichever box is focused.
            IsCapsLocked();
        }

        private void _PasswordBoxConfirm_LostFocus(object sender, RoutedEventArgs e)
        {
            StopTimer();
        }

        /// <summary>
        /// Same key handling as the first box. Pressing Caps Lock re-checks the state, and any
        /// other key hides the warning.
        /// </summary>
        private void _PasswordBoxConfirm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key pressedKey = e.Key;
            if (pressedKey.Equals(Key.CapsLock))
            {
                if (!IsCapsLocked())
                {
                    StopTimer();
                }
            }
            else
            {
                StopTimer();
            }
        }

        private void _PasswordBoxConfirm_MouseEnter(object sender, MouseEventArgs e)
        {
            // The confirm box always gets the same tooltip, with no sensor check.
            _PasswordBoxConfirm.ToolTip = Properties.Resources.txtConfirmPassword;
        }


        /* Auto hide tool tip stuff */
        private void _Password_LocationChanged(object sender, EventArgs e)
        {
            // Moves are handled only while the dialog is visible.
            if (_Password.IsVisible)
            {
                if (!_firstTimeChangeLocation)
                {
                    //This is to simulate a LostFocus event on _PasswordBox that is not receviing LostFocus events
                    // when dialog moved.                
                    StopTimer();
                }

                _firstTimeChangeLocation = false;
            }
        }

        /// <summary>
        /// Reads caps lock through Windows Forms, because WPF keyboard state is not consulted here.
        /// When it is on, the warning tooltip opens below whichever password box has focus, or
        /// below neither if neither is focused, and the timer restarts. When it is off, nothing
        /// changes. Returns whether caps lock is on.
        /// </summary>
        private bool IsCapsLocked()
        {
            bool capsLocked = false;
            if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.Capital))
            {
                if (_PasswordBox.IsFocused)
                {
                    _PasswordBoxToolTip.PlacementTarget = _PasswordBox;
                    _PasswordBoxToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

                    _PasswordBoxToolTip.IsOpen = true;
                }
                if (_PasswordBoxConfirm.IsFocused)
                {
                    _PasswordBoxConfirmToolTip.PlacementTarget = _PasswordBoxConfirm;
                    _PasswordBoxConfirmToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

                    _PasswordBoxConfirmToolTip.IsOpen = true;
                }

                // Ten seconds until timer_Tick hides the tooltip.
                timer.Interval = new TimeSpan(0, 0, 10);
                timer.Tick += new EventHandler(timer_Tick);
                // Stop before Start restarts the countdown, so a repeated check gives a full ten
                // seconds from now rather than from the first opening.
                timer.Stop();
                timer.Start();

                capsLocked = true;
            }
            return capsLocked;
        }

        /// <summary>
        /// The first tick calls StopTimer, which stops the timer, so each countdown fires at most
        /// once.
        /// </summary>
        public void timer_Tick(object sender, EventArgs e)
        {
            StopTimer();
        }

        /// <summary>
        /// Stops the timer first so no pending tick fires later. Then it closes either tooltip that
        /// is open. With nothing open, it only stops the timer.
        /// </summary>
        private void StopTimer()
        {
            timer.Stop();

            if (_PasswordBoxToolTip.IsOpen)
            {
                _PasswordBoxToolTip.IsOpen = false;
            }

            if (_PasswordBoxConfirmToolTip.IsOpen)
            {
                _PasswordBoxConfirmToolTip.IsOpen = false;
            }
        }
    }
}
