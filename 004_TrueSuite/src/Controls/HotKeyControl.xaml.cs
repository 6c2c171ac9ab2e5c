/*
 * Wires the hand picture of finger buttons to the quick-launch shortcut dialog. When a finger
 * control reports a click, the handler checks the current view and the finger's shortcut count,
 * opens the AddLaunch dialog, and hands the chosen shortcut to whichever finger control the dialog
 * ends on. Both lookup methods walk the same layout: DockPanels placed directly on the left-hand
 * and right-hand canvases, each holding HotFingerControl children. Hovering over a hand shows a
 * timed hint in the quick-launch detail viewer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;
using TrueSuite.Controls.Hand;
using TrueSuite.Util;
using TrueSuite.Dialogs;
using TrueSuite.Data;

namespace TrueSuite.Controls
{
    public partial class HotKeyControl : UserControl
    {
        /// <summary>
        /// Main window cached at construction and used by the hover handler to reach the
        /// quick-launch detail viewer.
        /// </summary>
        MainWindow _MainWindow;

        public HotKeyControl()
        {
            _MainWindow = Application.Current.MainWindow as MainWindow;
            InitializeComponent();
            // Subscribed after InitializeComponent, so the click handler is attached only once the
            // XAML content exists.
            HotFingerControl.OnHotFingernClicked += new HotFingerControl.HotFingernClicked(HotFingerControl_OnHotFingernClicked);
        }

        private void CanvasHand_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hint is skipped while the viewer shows the remove-shortcut message, so hovering
            // does not replace that message.
            if (_MainWindow._QuickLaunchEnrollment._DetailViewer._MessageText.Text != Properties.Resources.txtPleaseRemoveShortcutFromFinger)
            {
                _MainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(Properties.Resources.txtQuickLaunchHint, DetailViewer.MessageFlags.None, TimeSpan.FromSeconds(3));
            }
        }

        private void HotFingerControl_OnHotFingernClicked(HotFingerControl hotFingerControl)
        {
            if (hotFingerControl != null)
            {
                MainWindow mw = Application.Current.MainWindow as MainWindow;
                // Shortcuts can only be added in the Launch view and only when the quick-launch
                // list has at least one entry; otherwise the click does nothing.
                if (mw.View == MainWindow.ViewState.Launch && mw.QuickLaunchList.Count > 0)
                {
                    // Strict less-than: with a limit of 3, a finger holding 2 shortcuts opens the
                    // dialog, and one holding 3 gets the too-many-icons error.
                    if (hotFingerControl.FingerShortcutCount < Properties.Settings.Default.FingerShortcutLimit)
                    {
                        AddLaunch addDialog = new AddLaunch();
                        addDialog.FingerType = hotFingerControl.FingerType;
                        if (addDialog.ShowDialog() == true)
                        {
                            ShortcutItem qliSelected = addDialog._QuickLaunchComboBox.SelectedItem as ShortcutItem;
                            if (qliSelected != null)
                            {
                                // The finger type is read back from the dialog rather than from
                                // the clicked control, so if the dialog changes the finger, the
                                // icon goes to that other finger.
                                HotFingerControl hcHotFinger = GetHotFingerControl(addDialog.FingerType);
                                if (hcHotFinger != null)
                                {
                                    hcHotFinger.AddIcon(qliSelected);
                                }
                            }
                        }
                    }
                    else
                    {
                        hotFingerControl.ShowTooManyIconsError();
                    }
                }
            }
        }

        internal HotFingerControl GetHotFingerControl(FingerType fingerType)
        {
            HotFingerControl hotFingerControl = null;
            // The break below leaves only the inner loop. If both hands held a match, the
            // right-hand scan runs later and its result replaces the left-hand one. Null is
            // returned when neither hand has the type.
            foreach (UIElement child in this.CanvasLeftHand.Children)
            {
                if (child is DockPanel)
                {
                    DockPanel dp = child as DockPanel;
                    foreach (UIElement innerChild in dp.Children)
                    {
                        if (innerChild is HotFingerControl && (innerChild as HotFingerControl).FingerType == fingerType)
                        {
                            hotFingerControl = innerChild as HotFingerControl;
                            break;
                        }
                    }
                }
            }

            foreach (UIElement child in this.CanvasRightHand.Children)
            {
                if (child is DockPanel)
                {
                    DockPanel dp = child as DockPanel;
                    foreach (UIElement innerChild in dp.Children)
                    {
                        if (innerChild is HotFingerControl && (innerChild as HotFingerControl).FingerType == fingerType)
                        {
                            hotFingerControl = innerChild as HotFingerControl;
                            break;
                        }
                    }
                }
            }
            return hotFingerControl;
        }

        internal List<FingerType> GetAllHotFingerTypes()
        {
            // Left-hand types come first, then right-hand, each in child order. Duplicates are
            // kept, and only HotFingerControls inside DockPanels that sit directly on a canvas are
            // found.
            List<FingerType> fingerTypes = new List<FingerType>();

            foreach (UIElement child in this.CanvasLeftHand.Children)
            {
                if (child is DockPanel)
                {
                    DockPanel dp = child as DockPanel;
                    foreach (UIElement innerChild in dp.Children)
                    {
                        if (innerChild is HotFingerControl)
                        {
                            fingerTypes.Add((innerChild as HotFingerControl).FingerType);
                        }
                    }
                }
            }

            foreach (UIElement child in this.CanvasRightHand.Children)
            {
                if (child is DockPanel)
                {
                    DockPanel dp = child as DockPanel;
                    foreach (UIElement innerChild in dp.Children)
                    {
                        if (innerChild is HotFingerControl)
                        {
                            fingerTypes.Add((innerChild as HotFingerControl).FingerType);
                        }
                    }
                }
            }
            return fingerTypes;
        }
    }
} //End Namespace
