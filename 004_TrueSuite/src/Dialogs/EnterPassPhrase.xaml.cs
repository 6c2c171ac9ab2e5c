/*
 * Collects a pass phrase in a modal dialog and warns while Caps Lock is on. When the lock is on,
 * IsCapsLocked opens a tooltip under the password box and restarts one shared ten-second
 * DispatcherTimer. StopTimer stops that timer and hides the tooltip; it runs on a timer tick, on
 * focus loss, on any key other than Caps Lock, and on window moves after the first. The dialog
 * stores the password nowhere and reports success only through DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Security;

namespace TrueSuite.Dialogs
{
    public partial class EnterPassPhrase : DialogBase
    {
        /// <summary>
        /// Shared by IsCapsLocked and StopTimer; this one timer drives the ten-second auto-hide of
        /// the Caps Lock tooltip.
        /// </summary>
        DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Lets DialogBase_LocationChanged ignore the first move it sees while the box is visible,
        /// so only later moves hide the warning.
        /// </summary>
        private bool _firstTimeChangeLocation = true;
        public EnterPassPhrase()
        {
            this.InitializeComponent();

            // The settings flag picks which product name becomes the window title.
            if (Properties.Settings.Default.IsBiometriclessVersion)
            {
                Title = Properties.Settings.Default.AppPEFullName;
            }
            else
            {
                Title = Properties.Settings.Default.AppFullName;
            }

            _PasswordBox.Focus();
        }
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // An empty box keeps the dialog open with an error text and focus back in the box;
            // whitespace-only input is not empty and passes.
            if (_PasswordBox.Password == "")
            {
                _ErrorText.Text = TrueSuite.Properties.Resources.txtErrorTextInCreatePassPhrase;
                _PasswordBox.Focus();
                return;
            }

            //return back to the calling dialog indicating success
            DialogResult = true;
            Close();
        }
        private void _PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key press in the box clears an earlier empty-password error.
            _ErrorText.Text = "";
        }
        private void _PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            IsCapsLocked();
        }
        private void _PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            StopTimer();
        }
        private void _PasswordBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _PasswordBox.ToolTip = TrueSuite.Properties.Resources.txtEnterPassPhraseTooltip;
        }
        private void _PasswordBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.CapsLock:
                    {
                        // On a Caps Lock press the state is read again; if it reads unlocked the
                        // warning is hidden, otherwise IsCapsLocked has already reopened the
                        // tooltip and restarted the countdown.
                        if (!IsCapsLocked())
                        {
                            StopTimer();
                        }
                        break;
                    }
                default:
                    {
                        StopTimer();
                        break;
                    }
            }
        }
        private void DialogBase_LocationChanged(object sender, EventArgs e)
        {          
            if (_PasswordBox.IsVisible)
            {
                // The first move is skipped and the flag cleared; every later move while the box
                // is visible closes the tooltip.
                if (!_firstTimeChangeLocation)
                {
                    StopTimer();
                }
                _firstTimeChangeLocation = false;
            }
        }

        private bool IsCapsLocked()
        {
            bool _IsLocked = false;
            if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.CapsLock))
            {
                _PasswordBoxToolTip.PlacementTarget = _PasswordBox;
                _PasswordBoxToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                _PasswordBoxToolTip.IsOpen = true;
                // Stopping before starting restarts the countdown, so each call gives the tooltip
                // a full ten seconds even if the timer was already running.
                timer.Interval = new System.TimeSpan(0, 0, 10);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Stop();
                timer.Start();
                _IsLocked = true;
            }
            return _IsLocked;
        }
        public void timer_Tick(object sender, EventArgs e)
        {
            StopTimer();
        }
        private void StopTimer()
        {
            timer.Stop();
            if (_PasswordBoxToolTip.IsOpen)
            {
                _PasswordBoxToolTip.IsOpen = false;
            }
        }
    }
}
