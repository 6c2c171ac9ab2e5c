/*
 * Lets any UIElement act as a drag source or drop target once an advisor is attached through one
 * of two attached properties. Setting an advisor subscribes this class's mouse or drag handlers to
 * the element, and clearing it unsubscribes them. A press on a draggable source records the
 * element and the start point, and a move past the system drag distance hands the advisor's data
 * to WPF's DoDragDrop. Targets check each drag event with their advisor, show its feedback in an
 * adorner that follows the mouse, and pass accepted drops to the advisor. The static fields hold
 * the single drag and the single preview in progress.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TrueSuite.Util.DragDrop
{
    /// <summary>
    /// Joins drag sources and drop targets through two attached properties. An element with a
    /// DragSourceAdvisor starts a drag once the left button moves it past the system drag distance;
    /// an element with a DropTargetAdvisor accepts what its advisor finds valid and hands the drop
    /// to it.
    /// </summary>
    public static class DragDropManager
    {
        /// <summary>
        /// The element a drag started from; drop targets walk up from it to find the source.
        /// </summary>
        public static UIElement _draggedElt;

        /// <summary>
        /// Set by a double click, so a drop that is part of it is ignored.
        /// </summary>
        public static bool _isMouseDoubleClick;

        /// <summary>
        /// Mouse position at the press, relative to the source element, against which later moves
        /// are measured.
        /// </summary>
        private static Point _dragStartPoint;
        /// <summary>
        /// True from a press on a draggable source until the button is released or a drag begins; a
        /// move starts a drag only while it is set.
        /// </summary>
        private static bool _isMouseDown;
        /// <summary>
        /// The one preview adorner currently shown, or null; it is replaced on each accepted
        /// DragEnter and removed on leave, on drop and when the drag ends.
        /// </summary>
        private static DropPreviewAdorner _overlayElt;

        /// <summary>
        /// Setting this on an element hooks the three preview mouse handlers through the change
        /// callback, so the element needs no code of its own.
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.RegisterAttached("DragSourceAdvisor", typeof(DragSourceBase), typeof(DragDropManager),
                new FrameworkPropertyMetadata(null, OnDragSourceAdvisorChanged));

        public static readonly DependencyProperty DropTargetAdvisorProperty =
            DependencyProperty.RegisterAttached("DropTargetAdvisor", typeof(DropTargetBase), typeof(DragDropManager),
                new FrameworkPropertyMetadata(null, OnDropTargetAdvisorChanged));

        public static void SetDragSourceAdvisor(DependencyObject depObj, DragSourceBase advisor)
        {
            depObj.SetValue(DragSourceAdvisorProperty, advisor);
        }

        public static DragSourceBase GetDragSourceAdvisor(DependencyObject depObj)
        {
            return depObj.GetValue(DragSourceAdvisorProperty) as DragSourceBase;
        }

        public static void SetDropTargetAdvisor(DependencyObject depObj, DropTargetBase advisor)
        {
            depObj.SetValue(DropTargetAdvisorProperty, advisor);
        }

        public static DropTargetBase GetDropTargetAdvisor(DependencyObject depObj)
        {
            return depObj.GetValue(DropTargetAdvisorProperty) as DropTargetBase;
        }

        private static void OnDragSourceAdvisorChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            UIElement sourceElt = depObj as UIElement;
            if (sourceElt == null)
                return;
            // Handlers are added only when an advisor first appears and removed only when it is
            // cleared, so swapping one advisor for another does not subscribe them twice.
            if (args.NewValue != null && args.OldValue == null)
            {
                sourceElt.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                sourceElt.PreviewMouseMove += DragSource_PreviewMouseMove;
                sourceElt.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                (args.NewValue as DragSourceBase).SourceUI = sourceElt;
            }
            else if (args.NewValue == null && args.OldValue != null)
            {
                sourceElt.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
                sourceElt.PreviewMouseMove -= DragSource_PreviewMouseMove;
                sourceElt.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            }
        }

        private static void OnDropTargetAdvisorChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            UIElement targetElt = depObj as UIElement;
            if (targetElt == null)
                return;
            if (args.NewValue != null && args.OldValue == null)
            {
                // AllowDrop must be true, or WPF raises no drag events on the element.
                targetElt.AllowDrop = true;
                targetElt.DragEnter += DropTarget_DragEnter;
                targetElt.DragOver += DropTarget_DragOver;
                targetElt.DragLeave += DropTarget_DragLeave;
                targetElt.Drop += DropTarget_Drop;
                (args.NewValue as DropTargetBase).TargetUI = targetElt;
            }
            else if (args.NewValue == null && args.OldValue != null)
            {
                targetElt.AllowDrop = false;
                targetElt.DragEnter -= DropTarget_DragEnter;
                targetElt.DragOver -= DropTarget_DragOver;
                targetElt.DragLeave -= DropTarget_DragLeave;
                targetElt.Drop -= DropTarget_Drop;
            }
        }

        #region Drag source
        /// <summary>
        /// Preview events tunnel, so the press is seen even when a child handles it; the event is
        /// left unhandled so ordinary clicks still work.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement sourceElt = sender as UIElement;
            DragSourceBase advisor = GetDragSourceAdvisor(sourceElt);
            if (advisor == null || !advisor.IsDraggable(sourceElt))
                return;

            _draggedElt = sourceElt;
            _dragStartPoint = e.GetPosition(sourceElt);
            _isMouseDown = true;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Comparing the sender with the recorded element keeps a move over another source from
            // starting a drag with that element's stale start point.
            if (!_isMouseDown || _draggedElt != sender || e.LeftButton != MouseButtonState.Pressed)
                return;

            Point position = e.GetPosition(_draggedElt);
            // A drag begins once either axis reaches its system minimum: if both minimums were 4,
            // a move from (10,10) to (13,12) returns here, while a move to (15,10) goes on.
            if (Math.Abs(position.X - _dragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - _dragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // Cleared first because DoDragDrop blocks until the drop ends, and later moves must
            // not start a second drag.
            _isMouseDown = false;
            DragSourceBase advisor = GetDragSourceAdvisor(_draggedElt);
            DataObject data = advisor.GetDataObject(_draggedElt);
            DragDropEffects effects = System.Windows.DragDrop.DoDragDrop(_draggedElt, data, DragDropEffects.Copy | DragDropEffects.Move);
            // The effect returned by DoDragDrop goes to the source advisor once the drop is over;
            // the preview is then cleared in case the drag ended without a DragLeave or Drop on a
            // target.
            advisor.FinishDrag(_draggedElt, effects);
            RemovePreviewAdorner();
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = false;
        }
        #endregion

        #region Drop target
        /// <summary>
        /// Accepts only while a drag has been recorded, the data carries the advisor's format and
        /// the advisor validates it; TargetUI is reset to the sender so the advisor works on the
        /// element under the mouse.
        /// </summary>
        private static bool IsAccepted(object sender, DragEventArgs e, out DropTargetBase advisor)
        {
            advisor = GetDropTargetAdvisor(sender as DependencyObject);
            if (advisor == null || _draggedElt == null || !e.Data.GetDataPresent(advisor.SupportedFormat))
                return false;
            advisor.TargetUI = sender as UIElement;
            return advisor.IsValidDataObject(e.Data);
        }

        private static void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            DropTargetBase advisor;
            if (IsAccepted(sender, e, out advisor))
            {
                // Any earlier preview is removed so that at most one adorner is shown.
                RemovePreviewAdorner();
                UIElement feedback = advisor.GetVisualFeedback(e.Data);
                // GetAdornerLayer returns null when no adorner layer is above the target; then no
                // preview is shown, but the drop is still allowed.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(advisor.TargetUI);
                if (feedback != null && layer != null)
                {
                    _overlayElt = new DropPreviewAdorner(advisor.TargetUI, feedback);
                    layer.Add(_overlayElt);
                    _overlayElt.SetPosition(MouseUtilities.GetMousePosition(advisor.TargetUI));
                }
                // Offering both effects lets the drag go on under whichever of them the source
                // allowed.
                e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marking the event handled stops it from bubbling to drag handlers on ancestors.
            e.Handled = true;
        }

        private static void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            DropTargetBase advisor;
            if (IsAccepted(sender, e, out advisor))
            {
                // The preview exists only if DragEnter created one, so it may be null here.
                if (_overlayElt != null)
                    _overlayElt.SetPosition(MouseUtilities.GetMousePosition(advisor.TargetUI));
                e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private static void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            // Leaving a target removes its preview; entering another target builds a new one.
            RemovePreviewAdorner();
            e.Handled = true;
        }

        private static void DropTarget_Drop(object sender, DragEventArgs e)
        {
            // The preview is removed first, so it disappears even when the drop is refused; the
            // drop point is passed relative to the target element.
            RemovePreviewAdorner();
            DropTargetBase advisor;
            if (IsAccepted(sender, e, out advisor))
            {
                advisor.OnDropCompleted(e.Data, e.GetPosition(advisor.TargetUI));
            }
            e.Handled = true;
        }
        #endregion

        private static void RemovePreviewAdorner()
        {
            if (_overlayElt != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_overlayElt.AdornedElement);
                if (layer != null)
                    layer.Remove(_overlayElt);
                _overlayElt = null;
            }
        }

        /// <summary>
        /// Shows the target advisor's feedback element under the mouse while it is over the target.
        /// </summary>
        private class DropPreviewAdorner : Adorner
        {
            private readonly UIElement _child;
            private Point _position;

            public DropPreviewAdorner(UIElement adornedElement, UIElement child)
                : base(adornedElement)
            {
                _child = child;
                // Not hit-testable, so the preview under the cursor does not become the element
                // that receives the drag events.
                IsHitTestVisible = false;
                // Registering the child as a visual child, together with the overrides below,
                // makes it render and take part in layout.
                AddVisualChild(_child);
            }

            public void SetPosition(Point position)
            {
                _position = position;
                // Forces a new arrange pass, in which ArrangeOverride places the child's top-left
                // corner at the new point.
                InvalidateArrange();
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            /// <summary>
            /// There is only one child, so the index is not checked.
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                return _child;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                _child.Measure(constraint);
                return _child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _child.Arrange(new Rect(_position, _child.DesiredSize));
                return finalSize;
            }
        }
    }
}
