/*
 * Handles dropping shortcut items onto finger controls. The item arrives as an XML string and is
 * deserialized for each check. IsValidDataObject decides whether a drop is accepted.
 * OnDropCompleted then removes the item from its source finger, adds or moves it into a target
 * finger, or starts enrollment on an unenrolled finger. MainWindow._sensorConnected picks which
 * family of controls both methods work on: FingerControl or HotFingerControl. The dragged element
 * and the double-click flag come from static fields on DragDropManager, which this class shares
 * with the drag source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TrueSuite.Data;
using TrueSuite.Util.DragDrop;

namespace TrueSuite.Controls.Hand
{
    /// <summary>
    /// This class defines a drag target advisor for a shotcut item.
    /// A drag target is an object that acts as the receiver of a paste
    /// or drop operation. The OLE drag-and-drop functionality requires that
    /// the data being dropped onto the drop target conforms to an IDataObject interface
    /// which describes the data.
    /// </summary>
    public class FingerDragTargetAdvisor : DropTargetBase
    {
        /// <summary>
        /// Static, so one subscriber hears drops from every advisor instance. It is raised only
        /// after an add or move succeeds, not after a removal, an enrollment hand-off or a rejected
        /// drop.
        /// </summary>
        public delegate void ShortcutItemDropped(ShortcutItem item);
        public static event ShortcutItemDropped OnShortcutItemDropped;

        /// <summary>
        /// The constructor method for setting the supported format of the drop target
        /// </summary>
        public FingerDragTargetAdvisor() 
        {
            // ExtractElement reads the data stored under this format name, so the drag source must
            // publish the item under the same string.
            SupportedFormat = "ShortcutItem";
        }

        /// <summary>
        /// A method that extracts the dataObject. The required object for drag and drop.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>A ShortcutItem Entity</returns>
        public override object ExtractElement(IDataObject obj)
        {
            // The data must be a string under SupportedFormat; if it is missing, str is null and
            // the StringReader constructor throws.
            string str = obj.GetData(this.SupportedFormat) as string;
            System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(ShortcutItem));
            // Deserializing builds a new ShortcutItem instance, so the removal and thumbnail
            // lookups below go through GetActualShortcutItem rather than using this object
            // directly.
            return xml.Deserialize(new StringReader(str)) as ShortcutItem;
        } 
        
        /// <summary>
        /// This method executes everytime the drop command is proposed and controls which
        /// actions should be executed while sending feedback to the dragging source.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="dropPoint"></param>
        public override void OnDropCompleted(IDataObject obj, Point dropPoint)
        {
            // When the drag ended in a double-click, the whole drop is skipped; the flag is still
            // cleared at the end.
            if (!Util.DragDrop.DragDropManager._isMouseDoubleClick)
            {
                object dataObj = ExtractElement(obj);
                // The search for the source finger starts at the visual parent of the element
                // being dragged, not at the drop target.
                DependencyObject parent = VisualTreeHelper.GetParent(Util.DragDrop.DragDropManager._draggedElt);

                #region Under Normal IDP Scenario

                // With a sensor connected the drop acts on FingerControl targets and may start
                // enrollment; otherwise it acts on HotFingerControl targets, which have no
                // enrollment step.
                if (MainWindow._sensorConnected)
                {
                    FingerControl parentFinger = null;
                    // Climbs the visual tree until the nearest FingerControl ancestor is found. If
                    // the dragged element has no such ancestor, parentFinger stays null and the
                    // item is treated as a new addition rather than a move.
                    while (parent != null && parentFinger == null)
                    {
                        if (parent is FingerControl)
                        {
                            parentFinger = parent as FingerControl;
                        }
                        parent = VisualTreeHelper.GetParent(parent);
                    }

                    if (dataObj is ShortcutItem)
                    {
                        ShortcutItem item = dataObj as ShortcutItem;
                        if (item != null)
                        {
                            // A target whose parent is a Grid means the item was dropped outside
                            // any finger, so it is only removed from the finger it came from.
                            if ((TargetUI as FrameworkElement).Parent is Grid)
                            {
                                if (parentFinger != null)
                                {
                                    parentFinger._FingerIconList.Remove(FingerControl.GetActualShortcutItem(item));
                                }
                            }
                            else if (TargetUI is FrameworkElement && (TargetUI as FrameworkElement).Parent is FingerControl)
                            {
                                FingerControl targetFinger = (TargetUI as FrameworkElement).Parent as FingerControl;
                                // An unenrolled finger does not accept the item directly; it
                                // either rejects it or starts enrollment.
                                if (targetFinger.FingerStatus == FingerStatus.FingerUnenrolled)
                                {
                                    //If ActionItem type list is 1 and ActionItem being dragged into the finger is not the same
                                    if ((item.Kind == ShortcutKind.Action && targetFinger._FingerIconList.Count != 0) ||
                                        (targetFinger._FingerIconList.Count > 0 && targetFinger._FingerIconList[0].Kind == ShortcutKind.Action))
                                    {
                                        targetFinger.ShowActionItemsSoloError(); //show error message
                                    }
                                    else
                                    {
                                        // The item and its source finger are stored on the target;
                                        // it is not added to the icon list at this point.
                                        targetFinger.SetPostEnrollShortcutItem(item, parentFinger);
                                        targetFinger.FingerStatus = FingerStatus.FingerEnrolling;
                                    }
                                }
                                else if (targetFinger.CanAddIcon(item))
                                {
                                    if (parentFinger != null)
                                    {
                                        // A known source finger means a move from one finger to
                                        // another; without one, the item is added fresh.
                                        targetFinger.MoveIcon(parentFinger, item);
                                    }
                                    else
                                    {
                                        targetFinger.AddIcon(item);
                                    }

                                    if (OnShortcutItemDropped != null)
                                    {
                                        OnShortcutItemDropped(item);
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Under Hotfinger Scenario

                else
                {
                    // Mirrors the sensor branch using HotFingerControl, but without the
                    // unenrolled-finger and Action-only rules.
                    HotFingerControl parentFinger = null;


                    while (parent != null && parentFinger == null)
                    {
                        if (parent is HotFingerControl)
                        {
                            parentFinger = parent as HotFingerControl;
                        }
                        parent = VisualTreeHelper.GetParent(parent);
                    }

                    if (dataObj is ShortcutItem)
                    {
                        ShortcutItem item = dataObj as ShortcutItem;
                        if (item != null)
                        {
                            if ((TargetUI as FrameworkElement).Parent is Grid)
                            {
                                if (parentFinger != null)
                                {
                                    parentFinger._FingerIconList.Remove(HotFingerControl.GetActualShortcutItem(item));
                                }
                            }
                            else if (TargetUI is FrameworkElement && (TargetUI as FrameworkElement).Parent is HotFingerControl)
                            {
                                HotFingerControl targetFinger = (TargetUI as FrameworkElement).Parent as HotFingerControl;
                                // A rejected item is ignored and no event is raised.
                                if (targetFinger.CanAddIcon(item))
                                {
                                    if (parentFinger != null)
                                    {
                                        targetFinger.MoveIcon(parentFinger, item);
                                    }
                                    else
                                    {
                                        targetFinger.AddIcon(item);
                                    }

                                    if (OnShortcutItemDropped != null)
                                    {
                                        OnShortcutItemDropped(item);
                                    }
                                }
                            }
                        }
                    }
                    
                }

            }
            
                #endregion

                // Cleared on every drop, so a double-click suppresses only the drop that follows
                // it.
                Util.DragDrop.DragDropManager._isMouseDoubleClick = false;
        }

        /// <summary>
        /// The provider of the dataObject along with some logic for
        /// managing accepting drag and drop data items.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>a boolean of either true or false for valid drag and drop events.</returns>
        public override bool IsValidDataObject(IDataObject obj)
        {
            // Stays false for any target that is neither a Grid-parented drop zone nor a finger
            // control.
            bool result = false;
            //CHECK IF DRAGGING YOUR OWN ITEM
            object dataObj = ExtractElement(obj);
            // Same upward search start as in OnDropCompleted, so both methods agree on which
            // finger the item came from.
            DependencyObject parent = VisualTreeHelper.GetParent(Util.DragDrop.DragDropManager._draggedElt);


            #region Under Normal IDP scenario
            if (MainWindow._sensorConnected)
            {
                // Dropping outside a finger is only valid when the dragged element sits inside a
                // FingerControl, meaning a removal. Items from elsewhere cannot be dropped on the
                // Grid.
                if ((TargetUI as FrameworkElement).Parent is Grid)
                {
                    FingerControl parentFinger = null;
                    while (parent != null && parentFinger == null)
                    {
                        if (parent is FingerControl)
                        {
                            parentFinger = parent as FingerControl;
                        }
                        parent = VisualTreeHelper.GetParent(parent);
                    }

                    if (parentFinger != null)
                    {
                        result = true;
                    }
                }
                else if (dataObj is ShortcutItem &&
                    TargetUI is FrameworkElement && (TargetUI as FrameworkElement).Parent is FingerControl)
                {
                    ShortcutItem item = dataObj as ShortcutItem;
                    if (item != null)
                    {
                        FingerControl targetFinger = (TargetUI as FrameworkElement).Parent as FingerControl;
                        // Unenrolled fingers accept the drag even when CanAddIcon refuses it,
                        // because OnDropCompleted handles them separately by showing an error or
                        // starting enrollment.
                        result = (targetFinger.CanAddIcon(item) || targetFinger.FingerStatus == FingerStatus.FingerUnenrolled);
                    }
                }
            }

            #endregion

            #region Under HotFinger Scenario

            else
            {
                // Same removal rule as the sensor branch, applied to HotFingerControl ancestors.
                if ((TargetUI as FrameworkElement).Parent is Grid)
                {
                    HotFingerControl parentFinger = null;
                    while (parent != null && parentFinger == null)
                    {
                        if (parent is HotFingerControl)
                        {
                            parentFinger = parent as HotFingerControl;
                        }
                        parent = VisualTreeHelper.GetParent(parent);
                    }

                    if (parentFinger != null)
                    {
                        result = true;
                    }
                }
                else if (dataObj is ShortcutItem &&
                    TargetUI is FrameworkElement && (TargetUI as FrameworkElement).Parent is HotFingerControl)
                {
                    ShortcutItem item = dataObj as ShortcutItem;
                    if (item != null)
                    {
                        HotFingerControl targetFinger = (TargetUI as FrameworkElement).Parent as HotFingerControl;
                        // Hot fingers have no enrollment path, so CanAddIcon is the only test.
                        result = targetFinger.CanAddIcon(item);
                    }
                }
            }
            #endregion
            return result;
        }

        /// <summary>
        /// Calls the FrameworkElement provider for getting the visual feedback element.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override UIElement GetVisualFeedback(IDataObject obj)
        {
            // Stays null when the data is not a ShortcutItem, so no feedback element is shown.
            UIElement element = null;

            ShortcutItem item = ExtractElement(obj) as ShortcutItem;
            if (item != null)
            {
                // Uses FingerControl's lookup in both sensor modes to find the stored item whose
                // thumbnail is shown.
                ShortcutItem properItem = FingerControl.GetActualShortcutItem(item);
                var img = new System.Windows.Controls.Image();
                // Works on a copy of the thumbnail, so the opacity and size set for the drag image
                // do not touch the item's own image.
                var result = properItem.Thumbnail.Clone();

                img.Source = result;
                // Fixed 30 by 30 at half opacity, whatever size the thumbnail has.
                img.Height = 30;
                img.Width = 30;
                img.Opacity = 0.5;

                element = img;
            }

            return element;
        }
    }
}
