/*
 * Shows fingerprint enrollment messages, swipe feedback icons, prompt buttons and a progress bar,
 * and bridges them to the main window. ShowMessage picks the target from the main window's view:
 * in the Launch view text goes to the quick-launch feedback label, and otherwise to this control's
 * own text block, icons and buttons chosen by MessageFlags. Three dispatcher timers add timing:
 * one clears the Launch feedback after a duration, one chains a follow-up message, and one resets
 * error feedback after seven seconds. Button clicks collapse the clicked button and are passed on
 * through OnButtonClickedEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;

using TrueSuite.Controls.Hand;
using TrueSuite.Data;
using TrueSuite;


namespace TrueSuite.Controls
{
    /// <summary>
    /// Interaction logic for DetailViewer.xaml
    /// This custom control is a user control UI element which displays fingerprint enrollment and system status 
    /// to the user.
    /// </summary>
    public partial class DetailViewer : UserControl, INotifyPropertyChanged
    {
        #region members
        /// <summary>
        /// Fetched once in the constructor with an "as" cast, so it is null if the application's
        /// main window is of another type; message routing and the avatar property depend on it.
        /// </summary>
        private MainWindow _MainWindow;
        /// <summary>
        /// Clears the Launch-view feedback label once the duration given to ShowMessage runs out.
        /// </summary>
        private DispatcherTimer _HideMessageTimer;
        /// <summary>
        /// Shows _NextMessage after a delay, chaining a follow-up message.
        /// </summary>
        private DispatcherTimer _NextMessageTimer;
        /// <summary>
        /// Resets the swipe-error display; its interval is fixed in the constructor.
        /// </summary>
        private DispatcherTimer _ErrorMessageTimer;

        /// <summary>
        /// Held until _NextMessageTimer ticks; set only when ShowMessage gets both a non-zero
        /// duration and a non-empty follow-up.
        /// </summary>
        private string _NextMessage;
        #endregion

        #region enums
        /// <summary>
        /// Bit values that callers can combine; of these, ShowMessage tests only Yes, Progress,
        /// Cancel and NoThanks.
        /// </summary>
        [Flags]
        internal enum MessageFlags : uint
        {
            None = 0x0,
            Yes = 0x1,
            Explore = 0x2,
            Return = 0x4,
            Progress = 0x8,
            Cancel = 0x10,
            NoThanks = 0x20,
            Resume = 0x40
        };
        #endregion

        /// <summary>
        /// Language key built in the constructor; ShowMessage reads it to choose a smaller message
        /// font.
        /// </summary>
        private string strcultrue = string.Empty;
        #region constructor/destructor
        public DetailViewer()
        {
            // Read before InitializeComponent so the window is at hand for any binding to
            // AvatarImage.
            _MainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            InitializeComponent();
            // The next-message and hide timers get no interval here; ShowMessage sets it from the
            // duration before each start.
            _NextMessageTimer = new DispatcherTimer();
            _NextMessageTimer.Tick += new EventHandler(_NextMessageTimer_Tick);
            _HideMessageTimer = new DispatcherTimer();
            _HideMessageTimer.Tick += new EventHandler(_HideMessageTimer_Tick);

            _ErrorMessageTimer = new DispatcherTimer();
            _ErrorMessageTimer.Interval = TimeSpan.FromSeconds(7);
            _ErrorMessageTimer.Tick += new EventHandler(_ErrorMessageTimer_Tick);

            // Subscribes to a static event with an empty handler.
            FingerDragTargetAdvisor.OnShortcutItemDropped += new FingerDragTargetAdvisor.ShortcutItemDropped(FingerDragTargetAdvisor_OnShortcutItemDropped);
          
            //Get local culture of User input
            if (System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture)
                strcultrue = System.Globalization.CultureInfo.CurrentUICulture.Name;
            else
                strcultrue = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;

        
            // Galician, Basque and Catalan are handled as Spanish for the font-size choice.
            if (strcultrue.ToLower() == "gl" || strcultrue.ToLower() == "gl-ES" || strcultrue.ToLower() == "eu" || strcultrue.ToLower() == "eu-ES" || strcultrue.ToLower() == "ca" || strcultrue.ToLower() == "ca-ES")
            {
                strcultrue = "es";

            }
            else if (strcultrue.ToLower() == "pt")
            {
                // Portuguese goes back to the full specific name, so "pt-PT" stays "pt-PT" and
                // later lowercases to "pt-pt" for the font-size check.
                strcultrue = System.Globalization.CultureInfo.CurrentUICulture.Name;
            } 
        }

        /// <summary>
        /// Puts back the slide-finger prompt and hides both swipe icons; stopping here makes each
        /// start a single seven-second shot.
        /// </summary>
        void _ErrorMessageTimer_Tick(object sender, EventArgs e)
        {
            _MessageText.Text = TrueSuite.Properties.Resources.txtSlideTheSelectedFinger;
            _BadImage.Visibility = Visibility.Collapsed;
            _GoodImage.Visibility = Visibility.Collapsed;
            _ErrorMessageTimer.Stop();
        }

        void FingerDragTargetAdvisor_OnShortcutItemDropped(ShortcutItem item)
        {
        }

        /// <summary>
        /// Stops the next-message and hide timers when the control is finalized.
        /// </summary>
        ~DetailViewer()
        {
            if (_NextMessageTimer != null)
            {
                _NextMessageTimer.Stop();
            }
            if (_HideMessageTimer != null)
            {
                _HideMessageTimer.Stop();
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// bindng source to get avatar image.
        /// </summary>
        public System.Windows.Media.ImageSource AvatarImage
        {
            get
            {
                // The avatar lives in the main window's TrueAPI object; this property only
                // forwards to it.
                return _MainWindow.TrueAPI.AvatarImage;
            }

            set
            {
                // Raising the change event after storing lets bindings on this control read the
                // new image.
                _MainWindow.TrueAPI.AvatarImage = value;
                NotifyPropertyChanged("AvatarImage");
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Shows the progress bar and writes the value with a percent sign to Tag, so 50 becomes
        /// "50%".
        /// </summary>
        internal void SetProgress(double progress)
        {
            _ProgressDock.Visibility = Visibility.Visible;
            _Progress.Value = progress;
            _Progress.Tag = progress.ToString() + "%";

            // The hint shows only while enrollment is in progress; at 0 or 100 it is collapsed.
            if (progress > 0.0 && progress < 100.0)
            {
                _HintMsg.Visibility = Visibility.Visible;
            }
            else
            {
                _HintMsg.Visibility = Visibility.Collapsed;
            }
        }

        private void _HideMessageTimer_Tick(object sender, EventArgs e)
        {
            // The feedback is cleared only if the window is still in the Launch view and the label
            // is showing; the timer then stops, so each start fires once.
            if (_MainWindow.View == MainWindow.ViewState.Launch && _MainWindow._QuickLaunchEnrollment._FeedbackText.Visibility == System.Windows.Visibility.Visible)
            {
                _MainWindow._QuickLaunchEnrollment._FeedbackText.Text = string.Empty;
                _MainWindow._QuickLaunchEnrollment._FeedbackText.Visibility = System.Windows.Visibility.Collapsed;
            }
            _HideMessageTimer.Stop();
        }

        private void _NextMessageTimer_Tick(object sender, EventArgs e)
        {
            // The follow-up is shown with no flags and zero duration, so it starts no further
            // chain; ShowMessage stops this timer in the non-Launch branch.
            ShowMessage(_NextMessage, MessageFlags.None);
        }

        internal void ShowMessage(string messageText, MessageFlags flags)
        {
            // Zero duration means neither the hide timer nor the next-message timer is started.
            ShowMessage(messageText, flags, System.TimeSpan.FromTicks(0));
        }

        internal void ShowMessage(string messageText, MessageFlags flags, TimeSpan duration)
        {
            // An empty follow-up means a non-zero duration only hides the message in the Launch
            // view.
            ShowMessage(messageText, flags, duration, string.Empty);
        }

        internal void ShowMessage(string messageText, MessageFlags flags, TimeSpan duration, string nextMessage)
        {
            // In the Launch view only the feedback label is used; flags and nextMessage are not
            // used here.
            if (_MainWindow.View == MainWindow.ViewState.Launch)
            {
                _MainWindow._QuickLaunchEnrollment._FeedbackText.Visibility = System.Windows.Visibility.Visible;
                _MainWindow._QuickLaunchEnrollment._FeedbackText.Text = messageText;
                // Stopping first keeps an earlier hide from clearing this new text early.
                _HideMessageTimer.Stop();
                // The label is hidden after the duration only when there is no follow-up; with
                // zero duration it stays until replaced.
                if (duration.Ticks != 0 && string.IsNullOrEmpty(nextMessage))
                {
                    _HideMessageTimer.Interval = duration;
                    _HideMessageTimer.Start();
                }
            }
            else
            {
                // Cancels any pending follow-up so it cannot overwrite the message being shown
                // now.
                _NextMessageTimer.Stop();
                _MainWindow._QuickLaunchEnrollment._FeedbackText.Visibility = System.Windows.Visibility.Collapsed;

                _MessageText.Visibility = Visibility.Visible;
                _MessageText.Text = messageText;

                // Substring tests on the language key pick the smaller font for the listed
                // languages.
                if (strcultrue.ToLower().Contains("bg") || strcultrue.ToLower().Contains("de") || strcultrue.ToLower().Contains("fr") ||
                     strcultrue.ToLower().Contains("tr") || strcultrue.ToLower().Contains("el") || strcultrue.ToLower().Contains("sl") ||
                     strcultrue.ToLower().Contains("sr") || strcultrue.ToLower().Contains("hr") || strcultrue.ToLower().Contains("ru") ||
                     strcultrue.ToLower().Contains("pl") || strcultrue.ToLower().Contains("pt-pt"))
                {
                    _MessageText.FontSize = 18;
                }

                // Icons are chosen by comparing the text with resource strings: a good swipe shows
                // the tick icon, a known swipe error shows the error icon and starts the
                // seven-second reset.
                if (messageText == TrueSuite.Properties.Resources.txtGoodSwipe)
                {
                    _GoodImage.Visibility = Visibility.Visible;
                    _BadImage.Visibility = Visibility.Collapsed;
                }
                else if (messageText == TrueSuite.Properties.Resources.txtErrorSwipeTooHigh || messageText == TrueSuite.Properties.Resources.txtErrorSwipeTooHigh ||
                    messageText == TrueSuite.Properties.Resources.txtErrorSwipeTooLow || messageText == TrueSuite.Properties.Resources.txtErrorSwipeFarLeft ||
                    messageText == TrueSuite.Properties.Resources.txtErrorSwipeFarRight || messageText == TrueSuite.Properties.Resources.txtErrorSwipeTooFast ||
                    messageText == TrueSuite.Properties.Resources.txtErrorSwipeTooSlow || messageText == TrueSuite.Properties.Resources.txtErrorSwipeDefault ||
                    messageText == TrueSuite.Properties.Resources.txtErrorSwipeTooShort)
                {
                    _BadImage.Visibility = Visibility.Visible;
                    _GoodImage.Visibility = Visibility.Collapsed;
                    _ErrorMessageTimer.Start();
                }
                else
                {
                    _BadImage.Visibility = Visibility.Collapsed;
                    _GoodImage.Visibility = Visibility.Collapsed;
                    _ErrorMessageTimer.Stop();
                }

                // Yes and NoThanks collapse when absent; a visible Yes button also takes keyboard
                // focus.
                _YesButton.Visibility = (flags & MessageFlags.Yes) == MessageFlags.Yes ? Visibility.Visible : Visibility.Collapsed;

                if (_YesButton.Visibility == Visibility.Visible)
                {
                    _YesButton.Focusable = true;
                    _YesButton.Focus();
                }
                else
                {
                    _YesButton.Focusable = false;
                }

                // Progress and Cancel use Hidden, so they keep their layout space when not shown.
                _ProgressDock.Visibility = (flags & MessageFlags.Progress) == MessageFlags.Progress ? Visibility.Visible : Visibility.Hidden;
                _CancelButton.Visibility = (flags & MessageFlags.Cancel) == MessageFlags.Cancel ? Visibility.Visible : Visibility.Hidden;

                // Cancel takes focus after Yes, so when both flags are set Cancel ends up focused.
                if (_CancelButton.Visibility == Visibility.Visible)
                {
                    _CancelButton.Focusable = true;
                    _CancelButton.Focus();
                }
                else
                {
                    _CancelButton.Focusable = false;
                }
                _NoThanksButton.Visibility = (flags & MessageFlags.NoThanks) == MessageFlags.NoThanks ? Visibility.Visible : Visibility.Collapsed;

                // A chained message needs both a duration and text: with two seconds and "X", "X"
                // appears two seconds later through _NextMessageTimer_Tick.
                if (duration.Ticks != 0 && !string.IsNullOrEmpty(nextMessage))
                {
                    _NextMessageTimer.Interval = duration;
                    _NextMessage = nextMessage;
                    _NextMessageTimer.Start();
                }
            }
        }
        #endregion methods
               
        #region event handlers
        // Handle the user's response to a message
        void _MessageButton_Click(object sender, RoutedEventArgs e)
        {
            // Serializes handling per button instance.
            lock (sender as Button)
            {
                Button button = sender as Button;
                // The button must be visible and have a subscriber; it is collapsed at Send
                // priority before the event is raised, so handlers see it hidden and a repeat
                // click is ignored.
                if (OnButtonClickedEvent != null && button.Visibility == Visibility.Visible)
                {
                    this.Dispatcher.Invoke(new SetCollapsedDelegate(SetCollapsed), DispatcherPriority.Send, new object[] { button });
                    OnButtonClickedEvent(sender as Button);
                }
            }
        }

        /// <summary>
        /// Set the Visibility of the target UI Element provided.
        /// </summary>
        /// <param name="element">UI Element to be made collapased</param>
        private void SetCollapsed(UIElement element)
        {
            // Called through SetCollapsedDelegate from the click handler.
            element.Visibility = Visibility.Collapsed;
        }

        #endregion
         #region events

        public delegate void ButtonClickedEvent(Button button);
        /// <summary>
        /// Raised with the clicked button so subscribers can tell which prompt was answered.
        /// </summary>
        public event ButtonClickedEvent OnButtonClickedEvent;
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private delegate void SetCollapsedDelegate(UIElement element);

        /// <summary>
        /// Any exception thrown by a PropertyChanged subscriber is caught and dropped, so the
        /// avatar setter still completes.
        /// </summary>
        internal void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
                catch (Exception)
                {

                }
            }
        }
        #endregion INotifyPropertyChanged Members
    }
}
