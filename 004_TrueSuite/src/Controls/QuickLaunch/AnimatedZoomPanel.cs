using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TrueSuite.Controls.QuickLaunch
{
    /// <summary>
    /// Lays its children out in one row and smoothly enlarges the child under the mouse, shrinking
    /// it back when the mouse moves on.
    /// </summary>
    public class AnimatedZoomPanel : Panel
    {
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(double), typeof(AnimatedZoomPanel), new UIPropertyMetadata(1.25));

        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        private static readonly Duration ZoomDuration = new Duration(TimeSpan.FromMilliseconds(150));

        private UIElement _zoomedChild;

        public AnimatedZoomPanel()
        {
            // A transparent background makes the gaps between children hit-testable, so moves and
            // leaves are reported over the whole row.
            Background = Brushes.Transparent;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size desired = new Size();
            foreach (UIElement child in InternalChildren)
            {
                // Unbounded width lets each child take its natural width, so the row is their sum;
                // widths 40 and 60 give 100.
                child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                desired.Width += child.DesiredSize.Width;
                desired.Height = Math.Max(desired.Height, child.DesiredSize.Height);
            }
            return desired;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));
                // Scaling from the bottom centre makes a zoomed child grow upward and to both
                // sides while staying on the row's baseline.
                child.RenderTransformOrigin = new Point(0.5, 1.0);
                // An existing transform is kept so a running zoom is not dropped on each layout
                // pass.
                if (!(child.RenderTransform is ScaleTransform))
                    child.RenderTransform = new ScaleTransform(1.0, 1.0);
                x += child.DesiredSize.Width;
            }
            return finalSize;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            UIElement hovered = null;
            Point position = e.GetPosition(this);
            foreach (UIElement child in InternalChildren)
            {
                Rect bounds = new Rect(child.TranslatePoint(new Point(0, 0), this), child.RenderSize);
                // Only X is tested, so any height over a child counts; the first child whose span
                // holds the mouse wins.
                if (position.X >= bounds.Left && position.X < bounds.Right)
                {
                    hovered = child;
                    break;
                }
            }
            ZoomTo(hovered);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ZoomTo(null);
        }

        private void ZoomTo(UIElement child)
        {
            // The same child under the mouse again is ignored, so its animation is not restarted
            // on every move.
            if (child == _zoomedChild)
                return;
            if (_zoomedChild != null)
                Animate(_zoomedChild, 1.0);
            _zoomedChild = child;
            if (_zoomedChild != null)
                Animate(_zoomedChild, ZoomFactor);
        }

        private static void Animate(UIElement child, double scale)
        {
            ScaleTransform transform = child.RenderTransform as ScaleTransform;
            // A frozen transform cannot be animated, so a fresh one replaces it.
            if (transform == null || transform.IsFrozen)
            {
                transform = new ScaleTransform(1.0, 1.0);
                child.RenderTransform = transform;
            }
            // With no From value the animation starts at the current scale, so reversing mid-zoom
            // does not jump.
            DoubleAnimation animation = new DoubleAnimation(scale, ZoomDuration);
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }
    }
}
