/*
 * Dialog for choosing a finger and a quick-launch shortcut to assign to it. The constructor fills
 * the finger list with the fingers that are still below the FingerShortcutLimit setting. It takes
 * them from the hand control when the sensor is connected and from the hot-key control otherwise.
 * The main window's quick-launch items are shown through a filtered view. Picking a finger, by the
 * user or through the FingerType property, updates FingerType and re-runs the filter, so the
 * shortcut list only offers items that finger's control accepts. Save closes the dialog with a
 * true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using TrueSuite.Controls.Hand;
using TrueSuite.Data;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for AddLaunch.xaml
    /// </summary>
    public partial class AddLaunch : DialogBase
    {
        #region FingerType Property

        /// <summary>
        /// Setting this from outside after construction drives the finger combo box through the
        /// callback below; Invalid, the default, leaves the selection alone.
        /// </summary>
        public static readonly DependencyProperty FingerTypeProperty = DependencyProperty.Register("FingerType", typeof(FingerType), typeof(AddLaunch), new UIPropertyMetadata(FingerType.Invalid, OnFingerTypeChangedCallback));

        /// <summary>
        /// The FingerType we are adding an icon to, default Invalid
        /// </summary>
        public FingerType FingerType
        {
            get { return (FingerType)GetValue(FingerTypeProperty); }
            set { SetValue(FingerTypeProperty, value); }
        }

        /// <summary>
        /// Only a valid new value changes the selection. If the finger is in the list it is
        /// selected; otherwise the first finger is, so a finger that is full or not enrolled falls
        /// back to index 0. The selection change then runs the SelectionChanged handler, which in
        /// the fallback case overwrites FingerType with that first finger, so the property ends up
        /// matching the list.
        /// </summary>
        private static void OnFingerTypeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AddLaunch addLaunch = d as AddLaunch;
            if (addLaunch != null)
            {
                if ((FingerType)e.NewValue != FingerType.Invalid)
                {
                    // Select the Finger given 
                    if (addLaunch._FingerComboBox.Items.Contains(e.NewValue))
                    {
                        addLaunch._FingerComboBox.SelectedItem = e.NewValue;
                    }
                    else
                    {
                        if (addLaunch._FingerComboBox.HasItems)
                        {
                            addLaunch._FingerComboBox.SelectedIndex = 0;
                        }
                    }
                }
            }
        }
        #endregion

        #region Member-Variables

        /// <summary>
        /// Taken from Application.Current.MainWindow and dereferenced by the constructor and the
        /// filter, so the dialog expects the main window to be a MainWindow.
        /// </summary>
        MainWindow _MainWindow;

        #endregion //Member-Variables

        #region Constructor

        public AddLaunch()
        {
            this.InitializeComponent();
            _MainWindow = Application.Current.MainWindow as MainWindow;

            // A new CollectionViewSource wraps the same source collection the main window's
            // QuickLaunchView uses; the filter attached at the end of the constructor works on
            // this view.
            CollectionViewSource sc = new CollectionViewSource();
            sc.Source = _MainWindow.QuickLaunchView.View.SourceCollection;
            _QuickLaunchComboBox.ItemsSource = sc.View;

            // The sensor state decides which control supplies the fingers: enrolled fingers from
            // the hand control, or every hot-key finger otherwise. A finger is listed only while
            // its shortcut count is below the limit; with a limit of 3, a finger already holding 3
            // shortcuts is left out.
            if (MainWindow._sensorConnected)
            {
                foreach (FingerType type in _MainWindow._QuickLaunchEnrollment._HandControl.GetEnrolledFingerTypes())
                {
                    FingerControl control = _MainWindow._QuickLaunchEnrollment._HandControl.GetFingerControl(type);

                    if ((control != null) && (control.FingerShortcutCount < Properties.Settings.Default.FingerShortcutLimit))
                        _FingerComboBox.Items.Add(type);
                }
            }
            else
            {
                foreach (FingerType type in _MainWindow._QuickLaunchEnrollment._HotKeyControl.GetAllHotFingerTypes())
                {
                    HotFingerControl control = _MainWindow._QuickLaunchEnrollment._HotKeyControl.GetHotFingerControl(type);

                    if ((control != null) && (control.FingerShortcutCount < Properties.Settings.Default.FingerShortcutLimit))
                        _FingerComboBox.Items.Add(type);
                }
            }

            // Both handlers are attached after the finger list is filled. Until a finger is chosen
            // FingerType is Invalid and the filter rejects every shortcut.
            _QuickLaunchComboBox.Items.Filter += new Predicate<object>(_ItemsFilter);
            _FingerComboBox.SelectionChanged += new SelectionChangedEventHandler(_FingerComboBox_SelectionChanged);
        }
        #endregion

        #region private methods

        void _FingerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_FingerComboBox.SelectedItem is FingerType)
            {
                FingerType = (FingerType)_FingerComboBox.SelectedItem;

                _RefreshItemsFilter();
            }
        }

        /// <summary>
        /// Removing and re-adding the same predicate reassigns Items.Filter, which makes the view
        /// run the filter again for the newly chosen finger before the first remaining shortcut is
        /// selected.
        /// </summary>
        private void _RefreshItemsFilter()
        {
            _QuickLaunchComboBox.Items.Filter -= new Predicate<object>(_ItemsFilter);
            _QuickLaunchComboBox.Items.Filter += new Predicate<object>(_ItemsFilter);
            // Select the first item, must have been refreshed by adding a new "per finger" collection
            _QuickLaunchComboBox.SelectedIndex = 0;
        }
        /// <summary>
        /// Returns true only for a ShortcutItem when a finger is chosen, that finger's control
        /// reports CanAddIcon, and the kind rule passes. When the main window has a
        /// ShortcutKindFilter, only items of exactly that kind pass, so the Application, Action and
        /// Folder exclusion applies only when no kind filter is set.
        /// </summary>
        private bool _ItemsFilter(object item)
        {
            bool isOkay = false;
            //Check if the item is of type ShortcutItem
            if ((item is ShortcutItem) && (FingerType != FingerType.Invalid))
            {
                if (MainWindow._sensorConnected)
                {
                    FingerControl control = _MainWindow._QuickLaunchEnrollment._HandControl.GetFingerControl(FingerType);
                    if (control != null)
                        isOkay = control.CanAddIcon(item as ShortcutItem);
                }
                else
                {
                    HotFingerControl control = _MainWindow._QuickLaunchEnrollment._HotKeyControl.GetHotFingerControl(FingerType);
                    if (control != null)
                        isOkay = control.CanAddIcon(item as ShortcutItem);
                }

                if (isOkay)
                {
                    if (!_MainWindow.ShortcutKindFilter.HasValue)
                    {
                        // Application, Action, Folder can never be added to a finger
                        isOkay = (((item as ShortcutItem).Kind != ShortcutKind.Application) &&
                                  ((item as ShortcutItem).Kind != ShortcutKind.Action) &&
                                  ((item as ShortcutItem).Kind != ShortcutKind.Folder));
                    }
                    else
                    {
                        //Filter by the normal rules, plus a desired Kind
                        isOkay = ((item as ShortcutItem).Kind == _MainWindow.ShortcutKindFilter);
                    }
                }
            }

            return isOkay;
        }

        /// <summary>
        /// A true dialog result is set before closing, so a caller of ShowDialog can tell saving
        /// from cancelling.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        #endregion
    }

}
