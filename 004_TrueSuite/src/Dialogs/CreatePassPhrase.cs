/*
 * Asks for a passphrase twice and closes with a true DialogResult only when both entries match and
 * are not empty. While either box has focus and Caps Lock is on, a warning tooltip opens below
 * that box, and one shared DispatcherTimer closes it after ten seconds. StopTimer is the one
 * routine that stops the timer and closes both tooltips. Focus loss, most keystrokes, the timer
 * tick and later window moves all reach it.
 */
namespace TrueSuite.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Security.Cryptography;


    /// <summary>
    /// dialog to create and confirm a passphrase
    /// </summary>
    public partial class CreatePassPhrase : DialogBase
    {
        #region constructor
        /// <summary>
        /// Shared by both password boxes; started by IsCapsLocked and stopped by StopTimer.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Lets DialogBase_LocationChanged ignore its first call while the password box is visible.
        /// </summary>
        private Boolean _firstTimeChangeLocation = true;
        
        public CreatePassPhrase()
        {
            InitializeComponent();
            // The window title comes from one of two settings names, depending on the
            // biometricless flag.
            if (Properties.Settings.Default.IsBiometriclessVersion)
            {
                this.Title = Properties.Settings.Default.AppPEFullName;
            }
            else
            {
                this.Title = Properties.Settings.Default.AppFullName;
            }
            _PasswordBox.Focus();
        }
        #endregion
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // Mismatch is checked before emptiness, so "abc" against "abd" clears both boxes,
            // while two empty boxes match and fall through to the empty-passphrase error.
            if (_PasswordBox.Password != _PasswordBoxConfirm.Password)
            {
                this._ErrorText.Text = Properties.Resources.txtErrorPasswordMismatch;
                _PasswordBox.Password = "";
                _PasswordBoxConfirm.Password = "";
                _PasswordBox.Focus();
            }
            else if (_PasswordBox.Password == "")
            {
                this._ErrorText.Text = Properties.Resources.txtErrorTextInCreatePassPhrase;
                _PasswordBox.Focus();
            }
            else
            {
                DialogResult = true;
                Close();
            }
        }

        private void _PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key typed into the first box clears the earlier error message.
            this._ErrorText.Text = "";
        }
        private void _PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.StopTimer();
        }
        private void _PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            IsCapsLocked();
        }
        private void _PasswordBox_MouseEnter(object sender, MouseEventArgs e)
        {
            this._PasswordBox.ToolTip = Properties.Resources.txtPassPhraseToolTip;
        }
        private void _PasswordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // When Caps Lock is pressed, the tooltip stays open only if IsCapsLocked reports the
            // lock as on; any other key closes it at once.
            switch (e.Key)
            {
                case Key.Capital:
                    {
                        if (this.IsCapsLocked() == false)
                        {
                            this.StopTimer();
                        }
                    }
                    break;
                default:
                    this.StopTimer();
                    break;
            }
        }
        private void _PasswordBoxConfirm_LostFocus(object sender, RoutedEventArgs e)
        {
            this.StopTimer();
        }
        private void _PasswordBoxConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            IsCapsLocked();
        }
        private void _PasswordBoxConfirm_MouseEnter(object sender, MouseEventArgs e)
        {
            this._PasswordBoxConfirm.ToolTip = Properties.Resources.txtPassPhraseToolTip;
        }
        private void _PasswordBoxConfirm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Capital:
                    {

                        if (this.IsCapsLocked() == false)

                        {

                            this.StopTimer();

                        }

                    }

                    break;

                default:
                    this.StopTimer();
                    break;
            }
        }
        /// <summary>
        /// Opens the warning tooltip only under the box that holds focus, then returns whether Caps
        /// Lock is on. When the lock is off it changes nothing and returns false.
        /// </summary>
        private bool IsCapsLocked()
        {
            bool caps_lock = false;
            // Capslock触发
            if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.CapsLock))
            {
                if (this._PasswordBox.IsFocused)
                {
                    this._PasswordBoxToolTip.PlacementTarget = this._PasswordBox;
                    this._PasswordBoxToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    this._PasswordBoxToolTip.IsOpen = true;
                }
                if (this._PasswordBoxConfirm.IsFocused)
                {
                    this._PasswordBoxConfirmToolTip.PlacementTarget = this._PasswordBoxConfirm;
                    this._PasswordBoxConfirmToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    this._PasswordBoxConfirmToolTip.IsOpen = true;
                }
                // Stopping before starting restarts the ten-second countdown, so each new Caps
                // Lock check gets the full interval.
                this.timer.Interval = new TimeSpan(0, 0, 10);
                this.timer.Tick += new EventHandler(this.timer_Tick);
                this.timer.Stop();
                this.timer.Start();
                caps_lock = true;
            }
            return caps_lock;
        }
        public void timer_Tick(object sender, EventArgs e)
        {
            this.StopTimer();
        }
        /// <summary>
        /// Closes both tooltips whichever box opened them, so one call clears the warning for the
        /// whole dialog.
        /// </summary>
        private void StopTimer()
        {
            this.timer.Stop();
            if (this._PasswordBoxToolTip.IsOpen)
            {
                this._PasswordBoxToolTip.IsOpen = false;
            }
            if (this._PasswordBoxConfirmToolTip.IsOpen)
            {
                this._PasswordBoxConfirmToolTip.IsOpen = false;
            }
        }
        private void DialogBase_LocationChanged(object sender, EventArgs e)
        {
            //LocationChanged is also called on Window start-up and the locking screen the first time this happens
            if ((this._PasswordBox.IsVisible == true))
            {
                // After that first call, any later move of the window closes an open tooltip and
                // stops the timer.
                if (!this._firstTimeChangeLocation)
                {
                    StopTimer();
                }
                this._firstTimeChangeLocation = false;
            }
        }
    }
}
