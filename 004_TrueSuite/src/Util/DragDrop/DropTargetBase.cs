using System;
using System.Windows;

namespace TrueSuite.Util.DragDrop
{
    /// <summary>
    /// Base of a drop target advisor. DragDropManager sets TargetUI to the element that carries the
    /// advisor before each call, so the advisor knows where the drop happens.
    /// </summary>
    public class DropTargetBase
    {
        /// <summary>
        /// The data format the target accepts.
        /// </summary>
        public string SupportedFormat { get; set; }

        public UIElement TargetUI { get; set; }

        public virtual object ExtractElement(IDataObject obj)
        {
            return obj.GetData(SupportedFormat);
        }

        public virtual bool IsValidDataObject(IDataObject obj)
        {
            return obj.GetDataPresent(SupportedFormat);
        }

        public virtual void OnDropCompleted(IDataObject obj, Point dropPoint)
        {
        }

        public virtual UIElement GetVisualFeedback(IDataObject obj)
        {
            return null;
        }
    }
}
