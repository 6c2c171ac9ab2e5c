using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using TrueSuite;


namespace TrueSuite.Util
{
    /// <summary>
    /// Contains multi-use, stateless functions
    /// </summary>
    internal static class HelperFunctions
    {
        #region Delegates

        private delegate void _FocusElementDelegate(UIElement element);

        #endregion //Delegates

        #region Member-Variables

        /// <summary>
        /// Created once in the static constructor, so every FocusElement call reuses the same
        /// delegate.
        /// </summary>
        private static _FocusElementDelegate _StaticFocusElementDelegate;

        #endregion //Member-Variables

        /// <summary>
        /// Constructor
        /// </summary>
        static HelperFunctions()
        {
            _StaticFocusElementDelegate = new _FocusElementDelegate(_FocusElement);
        }


        /// <summary>
        /// Use the dispatcher to set the focus - useful when a control needs the focus handled for
        /// when it becomes visible
        /// </summary>
        /// <param name="element">The control to set to have focus</param>
        internal static void FocusElement(UIElement element)
        {
            // Focus is queued at Input priority, which is below Loaded and Render, so a control
            // just made visible is laid out before Focus runs. Focus on an element that is not yet
            // visible returns false. This method returns before focus is set.
            element.Dispatcher.BeginInvoke(_StaticFocusElementDelegate, DispatcherPriority.Input, element);
        }

        /// <summary>
        /// Focuses the given element (purpose is for the dispatcher)
        /// </summary>
        /// <param name="element"></param>
        private static void _FocusElement(UIElement element)
        {
            element.Focus();

            

        }


        /// <summary>
        /// Use fading animation to set a control's visibility
        /// </summary>
        /// <param name="control">Control to animate</param>
        /// <param name="desiredVisibility">The desired visibility (Assumes Hidden if Collapsed)</param>
        public static void Control_AnimateFade(FrameworkElement control, Visibility desiredVisibility)
        {
            // Store current visibility
            Visibility curr = control.Visibility;

            // Visibility changes at once. For a fade-out, the keyframe animation below holds it at
            // Visible for 0.3 s so the fade can be seen. Collapsed is applied as given and is not
            // turned into Hidden.
            control.Visibility = desiredVisibility;

            switch (desiredVisibility)
            {
                case Visibility.Hidden:
                case Visibility.Collapsed:
                    if (curr == Visibility.Visible)
                    {
                        // Opacity goes from 1 to 0 over 0.3 s. FillBehavior.Stop drops both
                        // animations at 0.3 s: opacity returns to its base value while the control
                        // takes the requested visibility, ready for the next fade-in.
                        DoubleAnimation animation = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(0.3), FillBehavior.Stop);
                        
                        // Use a special ObjectAanimation to trigger a mid-animation visibility alteration
                        ObjectAnimationUsingKeyFrames visibilityAnimation = new ObjectAnimationUsingKeyFrames();
                        visibilityAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Visible, TimeSpan.FromSeconds(0.0)));
                        visibilityAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame(desiredVisibility, TimeSpan.FromSeconds(0.3)));
                        visibilityAnimation.FillBehavior = FillBehavior.Stop;

                        
                        // Compose appends these animations to any fade still running instead of
                        // replacing it.
                        control.BeginAnimation(UserControl.OpacityProperty, animation, HandoffBehavior.Compose);
                        control.BeginAnimation(UserControl.VisibilityProperty, visibilityAnimation, HandoffBehavior.Compose);
                        
                    }
                    else
                    {
                        // Already hidden - do nothing
                    }
                    break;

                // A fade-in only animates opacity from 0 to 1 over 0.3 s, since visibility was
                // already set above. A control that is already visible is left alone.
                case Visibility.Visible:
                    if (curr != Visibility.Visible)
                    {
                        DoubleAnimation animation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.3), FillBehavior.Stop);
                        control.BeginAnimation(UserControl.OpacityProperty, animation, HandoffBehavior.Compose);
                    }
                    else
                    {
                        // Already visible - do nothing
                    }
                    break;
            }
        }


    }




    /// <summary>
    /// A wrapper for Window types, which provides an interface for setting their hwnd as parent.
    /// </summary>
    internal class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// The handle is read once, at construction. It is IntPtr.Zero if the window has no HWND
        /// yet, so wrap a window only after it has been shown.
        /// </summary>
        public WindowWrapper(Window window)
        {
            _hWnd = new WindowInteropHelper(window).Handle;
        }


        public IntPtr Handle
        {
            get { return _hWnd; }
        }

        private readonly IntPtr _hWnd;
    }
}
