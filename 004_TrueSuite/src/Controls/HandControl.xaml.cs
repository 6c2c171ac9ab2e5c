/*
 * Hosts the FingerControl children of two canvases, one for each hand, and reacts to the click and
 * status-change events that FingerControl raises. Every lookup scans CanvasLeftHand first and then
 * CanvasRightHand, and skips any child that is not a FingerControl. A click moves the clicked
 * finger to its next status. For an enrolled finger in the launch view, a click instead opens
 * AddLaunch and adds the chosen shortcut as an icon. Each status change rescans both hands to
 * decide whether the whole control stays enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TrueSuite.Controls.Hand;
using TrueSuite.Dialogs;

namespace TrueSuite.Controls
{
    public partial class HandControl : UserControl
    {
        /// <summary>
        /// Any exception from loading the XAML or from subscribing is only written to the console,
        /// so the control can end up without its finger handlers instead of failing to construct.
        /// </summary>
        public HandControl()
        {
            try
            {
                InitializeComponent();
                FingerControl.OnFingerButtonClicked += new FingerControl.FingerButtonClicked(FingerControl_OnFingerButtonClicked);
                FingerControl.OnFingerStatusChanged += new FingerControl.FingerStatusChanged(FingerControl_OnFingerStatusChanged);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The arguments are ignored and both canvases are rescanned each time. One finger in
        /// FingerEnrolling on either hand disables the whole HandControl, and it is enabled again
        /// once no finger is enrolling.
        /// </summary>
        void FingerControl_OnFingerStatusChanged(FingerControl fingerControl, FingerStatus oldStatus, FingerStatus newStatus)
        {
            bool isAnyFingerEnrolling = false;
            foreach (UIElement control in CanvasLeftHand.Children)
            {
                if (control is FingerControl && ((control as FingerControl).FingerStatus == FingerStatus.FingerEnrolling))
                {
                    isAnyFingerEnrolling = true;
                    break;
                }
            }
            foreach (UIElement control in CanvasRightHand.Children)
            {
                if (control is FingerControl && ((control as FingerControl).FingerStatus == FingerStatus.FingerEnrolling))
                {
                    isAnyFingerEnrolling = true;
                    break;
                }
            }
            this.IsEnabled = !isAnyFingerEnrolling;
        }

        /// <summary>
        /// Counts matching fingers across both hands, for example two enrolled on the left and one
        /// on the right gives 3. It returns 0 when none match or the canvases are empty.
        /// </summary>
        internal int CheckForFingerStatus(FingerStatus fingerStatus)
        {
            int count = 0;
            foreach (UIElement control in CanvasLeftHand.Children)
            {
                if (control is FingerControl && ((control as FingerControl).FingerStatus == fingerStatus))
                {
                    count++;
                }
            }
            foreach (UIElement control in CanvasRightHand.Children)
            {
                if (control is FingerControl && ((control as FingerControl).FingerStatus == fingerStatus))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Only the inner loops break. If both hands hold a finger of this type, the right-hand
        /// match overwrites the left-hand one. The result is null when neither canvas has one.
        /// </summary>
        internal FingerControl GetFingerControl(FingerType fingerType)
        {
            FingerControl fingerControlFound = null;

            foreach (UIElement control in CanvasLeftHand.Children)
            {
                if (control is FingerControl && ((control as FingerControl).FingerType == fingerType))
                {
                    fingerControlFound = control as FingerControl;
                    break;
                }
            }
            foreach (UIElement control in CanvasRightHand.Children)
            {
                if (control is FingerControl && ((control as FingerControl).FingerType == fingerType))
                {
                    fingerControlFound = control as FingerControl;
                    break;
                }
            }
            return fingerControlFound;
        }

        /// <summary>
        /// The list holds left-hand enrolled fingers first and then right-hand ones, each in canvas
        /// child order. It is empty, never null, when nothing is enrolled.
        /// </summary>
        internal List<FingerType> GetEnrolledFingerTypes()
        {
            List<FingerType> fingerTypes = new List<FingerType>();
            foreach (UIElement control in CanvasLeftHand.Children)
            {
                if (control is FingerControl && ((control as FingerControl).FingerStatus == FingerStatus.FingerEnrolled))
                {
                    fingerTypes.Add((control as FingerControl).FingerType);
                }
            }
            foreach (UIElement control in CanvasRightHand.Children)
            {
                if (control is FingerControl && ((control as FingerControl).FingerStatus == FingerStatus.FingerEnrolled))
                {
                    fingerTypes.Add((control as FingerControl).FingerType);
                }
            }
            return fingerTypes;
        }

        /// <summary>
        /// Click state machine: Unenrolled becomes Enrolling, Enrolling ignores clicks, and
        /// Deleting goes back to Unenrolled. Enrolled opens the shortcut dialog.
        /// </summary>
        void FingerControl_OnFingerButtonClicked(FingerControl fingerControl)
        {
            if (fingerControl != null)
            {
                switch (fingerControl.FingerStatus)
                {
                    case FingerStatus.FingerUnenrolled:
                        {
                            fingerControl.FingerStatus = FingerStatus.FingerEnrolling;
                            break;
                        }
                    case FingerStatus.FingerEnrolling:
                        {
                            break;
                        }
                    case FingerStatus.FingerEnrolled:
                        {
                            //Launch
                            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                            // The shortcut dialog opens only in the Launch view and only when at
                            // least one quick-launch item exists. Otherwise a click on an enrolled
                            // finger does nothing.
                            if (mainWindow.View == MainWindow.ViewState.Launch && mainWindow.QuickLaunchList.Count > 0)
                            {
                                // The limit is compared with the clicked finger's current icon
                                // count. At or above the limit, an error is shown and no dialog
                                // opens.
                                if (fingerControl.FingerShortcutCount < Properties.Settings.Default.FingerShortcutLimit)
                                {
                                    AddLaunch addLaunch = new AddLaunch();
                                    addLaunch.FingerType = fingerControl.FingerType;
                                    if (addLaunch.ShowDialog() == true)
                                    {
                                        TrueSuite.Data.ShortcutItem selectedItem = addLaunch._QuickLaunchComboBox.SelectedItem as TrueSuite.Data.ShortcutItem;
                                        if (selectedItem != null)
                                        {
                                            // The finger is looked up again by the dialog's
                                            // FingerType, which was copied from the clicked
                                            // finger. The icon therefore goes to the control of
                                            // that type, the right-hand one if both hands have it.
                                            FingerControl fgc = GetFingerControl(addLaunch.FingerType);
                                            if (fgc != null)
                                            {
                                                fgc.AddIcon(selectedItem);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    fingerControl.ShowTooManyIconsError();
                                }
                            }
                            break;
                        }
                    case FingerStatus.FingerDeleting:
                        {
                            fingerControl.FingerStatus = FingerStatus.FingerUnenrolled;
                            break;
                        }
                }
            }
        }
    }
}
