/*
 * Extends ScrollViewer with HScroll and VScroll double dependency properties whose change
 * callbacks pass each new value to ScrollToHorizontalOffset or ScrollToVerticalOffset, so setting
 * or animating either property moves the content. AnimateScroll writes both targets, then queues
 * Storyboard_Completed on the dispatcher at Loaded priority. That handler clears the busy flag and
 * hands the viewer's current offsets to OnAnimationCompleted subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TrueSuite.Controls
{
    public class AnimatedScrollViewer : ScrollViewer
    {
        /// <summary>
        /// No default is given, so the value starts at 0.0; assigning 0 to a fresh viewer raises no
        /// callback and leaves the offset where it is.
        /// </summary>
        public static DependencyProperty HScrollProperty = DependencyProperty.Register(
            "HScroll",
            typeof(double),
            typeof(AnimatedScrollViewer),
            new PropertyMetadata(
                new PropertyChangedCallback(OnHScrollChanged)));

        public double HScroll
        {
            get { return (double)GetValue(HScrollProperty); }
            set { SetValue(HScrollProperty, value); }
        }
        private static void OnHScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer sv = d as ScrollViewer;
            sv.ScrollToHorizontalOffset((double)e.NewValue);            
        }

        public static DependencyProperty VScrollProperty = DependencyProperty.Register(
            "VScroll",
            typeof(double),
            typeof(AnimatedScrollViewer),
            new PropertyMetadata(
                new PropertyChangedCallback(OnVScrollChanged)));

        public double VScroll
        {
            get { return (double)GetValue(VScrollProperty); }
            set { SetValue(VScrollProperty, value);}
        }
        private static void OnVScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer sv = d as ScrollViewer;
            sv.ScrollToVerticalOffset((double)e.NewValue);
        }

        public delegate void AnimationCompletedDelegate(double horizontalOffset, double verticalOffset);

        private AnimationCompletedDelegate _animationCompleted;
        /// <summary>
        /// Explicit accessors keep handlers in _animationCompleted so Storyboard_Completed can
        /// invoke the delegate directly.
        /// </summary>
        public event AnimationCompletedDelegate OnAnimationCompleted
        {
            add
            {
                _animationCompleted += value;
            }
            remove
            {
                _animationCompleted -= value;
            }
        }

        private bool _bIsAnimating = false;

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            _bIsAnimating = false;
            // The delegate field is null while nobody has subscribed.
            if (_animationCompleted != null)
            {
                // ScrollViewer clamps offsets to its scrollable range, so these can differ from
                // the targets: a target of 500 on content that scrolls only 300 reports 300.
                _animationCompleted(HorizontalOffset, VerticalOffset);
            }
        }

        /// <summary>
        /// Sets both targets; each assignment scrolls on its own, horizontal first. A value equal
        /// to the current one raises no change callback and does not scroll. The viewer moves at
        /// its next layout pass, so OnAnimationCompleted is raised after that pass.
        /// </summary>
        public void AnimateScroll(double _HScroll, double _VScroll)
        {
            HScroll = _HScroll;
            VScroll = _VScroll;
            // Each call queues its own callback, so the event fires once per AnimateScroll call,
            // with this viewer as sender.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new EventHandler(Storyboard_Completed), this, EventArgs.Empty);
        }
    }
}
