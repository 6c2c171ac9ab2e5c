using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using TrueSuite.Data;

namespace TrueSuite.Util.DragDrop
{
    /// <summary>
    /// Drag source advisor for an element whose DataContext is a ShortcutItem. The item travels as
    /// its XML under the "ShortcutItem" data format, which FingerDragTargetAdvisor reads back.
    /// </summary>
    public class DragSourceBase
    {
        public DragSourceBase()
        {
            SupportedFormat = "ShortcutItem";
        }

        public string SupportedFormat { get; set; }

        public UIElement SourceUI { get; set; }

        public virtual bool IsDraggable(UIElement dragElt)
        {
            FrameworkElement element = dragElt as FrameworkElement;
            return element != null && element.DataContext is ShortcutItem;
        }

        public virtual DataObject GetDataObject(UIElement draggedElt)
        {
            ShortcutItem item = (draggedElt as FrameworkElement).DataContext as ShortcutItem;
            XmlSerializer xml = new XmlSerializer(typeof(ShortcutItem));
            StringWriter writer = new StringWriter();
            xml.Serialize(writer, item);
            return new DataObject(SupportedFormat, writer.ToString());
        }

        public virtual void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects)
        {
        }
    }
}
