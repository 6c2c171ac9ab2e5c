//*****************************************************************************
// File: HotFingerControl.xaml.cs
//
// Description:
//
//      This user control represents on hot finger, i.e. fingers that
//      are enrolled.  This custom control is supposed to show info
//      about an enrolled finger (on which QuickLaunch shortcuts are
//      defined on) in a very short summari_ESC_style.  A user is supposed
//      to get info/edit the selected QuickLaunch settings.
//*****************************************************************************

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using TrueSuite.Data;
using TrueSuite.Properties;
using TWD = TrueSuite.Util.BioLayConvert;
using System.Globalization;
using System.ComponentModel;
using TrueSuite.Util;


namespace TrueSuite.Controls.Hand
{
    /// <summary>
    /// Interaction logic for HotFingerControl.xaml
    /// </summary>
    public partial class HotFingerControl : System.Windows.Controls.UserControl
    {
        // dependency property for HotFingerBtnFocused
        public static readonly System.Windows.DependencyProperty HotFingerBtnFocusedProperty =
             DependencyProperty.RegisterAttached("HotFingerBtnFocused", typeof(System.Boolean), typeof(HotFingerControl));

        /// <summary>
        /// The attached property is registered without metadata, so it reads as false until set.
        /// This static setter and the getter below let markup set or read it on any element, while
        /// HotFingerBtnFoucused reads and writes the same property on this control.
        /// </summary>
        public static void SetHotFingerBtnFocused(DependencyObject element, System.Boolean value)
        {
            element.SetValue(HotFingerBtnFocusedProperty, value);
        }
        public static bool GetHotFingerBtnFocused(DependencyObject element)
        {
            return (System.Boolean)element.GetValue(HotFingerBtnFocusedProperty);
        }

        /// <summary>
        /// Instance wrapper over the attached HotFingerBtnFocusedProperty. The focus handler at the
        /// end of the class keeps it equal to the finger button's keyboard focus, so markup can
        /// bind to it.
        /// </summary>
        public bool HotFingerBtnFoucused
        {
            get { return (System.Boolean)GetValue(HotFingerBtnFocusedProperty); }
            set { SetValue(HotFingerBtnFocusedProperty, value); }
        }

        /// <summary>
        /// The event is static, so one subscriber hears clicks from every HotFingerControl and
        /// tells them apart by the control passed in.
        /// </summary>
        public delegate void HotFingernClicked(HotFingerControl fingerControl);
        public static event HotFingernClicked OnHotFingernClicked;

        // Icon Dependency Properties
        public static readonly DependencyProperty FingerDescriptionProperty =
            DependencyProperty.Register("FingerDescription", typeof(string),
            typeof(HotFingerControl),
            new UIPropertyMetadata(String.Empty));

        /// <summary>
        /// Number of shortcuts on this finger, starting at 0. It is updated after each rebuild of
        /// _FingerIconList and on every change to the list, so bindings see the current count.
        /// </summary>
        public static readonly DependencyProperty FingerShortcutCountProperty =
            DependencyProperty.Register("FingerShortcutCount", typeof(int),
            typeof(HotFingerControl),
            new UIPropertyMetadata(0));


        // A collection of ShortcutItem
        public ObservableCollection<ShortcutItem> _FingerIconList;

        /// <summary>
        /// Temporarily saved ShortcutItem that has been drag to the finger button but not actually added to the finger yet.
        /// In handing the drag & dropping of a ShortcutItem to the hot finger button, we don't
        /// add the item immediately if this hot finger button is still not enrolled. We add this item
        /// to the _FingerIconList when the enrollment is success.
        /// </summary>
        private ShortcutItem _ItemToAddAfterEnrollment;
        /// <summary>
        /// Finger the pending item was dragged from. SetPostEnrollShortcutItem stores it together
        /// with _ItemToAddAfterEnrollment.
        /// </summary>
        private HotFingerControl _DragSourceFinger;

        /// <summary>
        /// Main window cached when the control is built. The message helpers reach the QuickLaunch
        /// detail viewer through it, while the list-building methods look up
        /// Application.Current.MainWindow each time they run.
        /// </summary>
        private MainWindow _MainWindow;


        public HotFingerControl()
        {
            try
            {
                InitializeComponent();

                // Reduces the UI culture to its neutral language name. A specific culture such as
                // "he-IL" is not neutral, so its Parent.Name "he" is used; a neutral culture such
                // as "ar" already has "ar" as its Name.
                string lang = System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture ?
                  CultureInfo.CurrentUICulture.Name : System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
                //for RTL
                if (lang == "ar" || lang == "he")
                {
                    this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                }
            }
            catch (Exception exception)
            {
                // A failure here is only shown in a message box, and the rest of the constructor
                // still runs.
                MessageBox.Show(exception.ToString());
            }
            _FingerIconList = new ObservableCollection<ShortcutItem>();
            // HotFingerControl_Loaded removes this handler itself, so the initial load from the
            // macro table runs once per control.
            this.Loaded += new RoutedEventHandler(HotFingerControl_Loaded);

            _FingerIconItemsControl.ItemsSource = _FingerIconList;
            _MainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            // All three subscriptions are to static events, so each live HotFingerControl handles
            // every raise and filters by its own FingerType.
            ShortcutItem.OnItemDeleted += new ShortcutItem.HiddenChangedDelegate(ShortcutItem_OnItemDeleted);
            MainWindow.OnUpdatedUIControl += new MainWindow.UpdatedUIControl(MainWindow_OnUpdatedUIControl);
            ShortcutItemList.OnUpdatedMacroIconList += new ShortcutItemList.UpdatedMacroIconList(ShortcutItemList_OnUpdatedMacroIconList);
        }
        /// <summary>
        /// keep QuickLaunch Rule and items in FingerIconList
        /// </summary>
        /// <param name="status">true if it is swiping the finger</param>
        public void MainWindow_OnUpdatedUIControl(bool status)
        {
            // The list is rebuilt only when the control is visible and status is false; while a
            // finger is being swiped, nothing changes.
            if (this.IsVisible && !status)
            {
                // The change handler is detached during the rebuild because each Add would
                // otherwise call CreateMacro again and might register the hotkey again for macros
                // that already exist.
                _FingerIconList.CollectionChanged -= new NotifyCollectionChangedEventHandler(FingerIconList_CollectionChanged);

                MainWindow main = System.Windows.Application.Current.MainWindow as MainWindow;

                _FingerIconList.Clear();
                // Macros maps a shortcut URI string to a finger. Only entries whose value equals
                // this control's FingerType are used.
                foreach (KeyValuePair<String, FingerType> kvp in main.TrueAPI.Macros)
                {
                    if (kvp.Value == FingerType)
                    {
                        // Each macro key adds at most one item, the first QuickLaunchList entry
                        // whose Uri text matches. A key with no matching entry adds nothing.
                        foreach (ShortcutItem temp in main.QuickLaunchList)
                        {
                            if (temp.Uri.ToString() == kvp.Key)
                            {
                                _FingerIconList.Add(temp);
                                break;
                            }
                        }
                    }
                }
                // The count and tooltip are set by hand here, because the handler that normally
                // updates them is detached until the next line.
                FingerShortcutCount = _FingerIconList.Count;
                GetFingerDescription();
                _FingerIconList.CollectionChanged += new NotifyCollectionChangedEventHandler(FingerIconList_CollectionChanged);
            }
        }

        /// <summary>
        /// Same rebuild from the macro table as MainWindow_OnUpdatedUIControl, but it runs on every
        /// raise, whatever the visibility.
        /// </summary>
        public void ShortcutItemList_OnUpdatedMacroIconList()
        {
            _FingerIconList.CollectionChanged -= new NotifyCollectionChangedEventHandler(FingerIconList_CollectionChanged);

            MainWindow main = System.Windows.Application.Current.MainWindow as MainWindow;

            _FingerIconList.Clear();
            foreach (KeyValuePair<String, FingerType> kvp in main.TrueAPI.Macros)
            {
                if(kvp.Value == FingerType)
                {
                    foreach (ShortcutItem temp in main.QuickLaunchList)
                    {
                        if (temp.Uri.ToString() == kvp.Key)
                        {
                            _FingerIconList.Add(temp);
                            break;
                        }
                    }
                }
            }
            FingerShortcutCount = _FingerIconList.Count;
            GetFingerDescription();
            _FingerIconList.CollectionChanged += new NotifyCollectionChangedEventHandler(FingerIconList_CollectionChanged);
        }
 
        private void ShortcutItem_OnItemDeleted(ShortcutItem item)
        {
            // Remove drops only the first occurrence, so the loop repeats until none is left. Each
            // removal raises a Remove change, which deletes this finger's macro and, once the list
            // is empty, deactivates the hotkey.
            while (_FingerIconList.Contains(item))
            {
                _FingerIconList.Remove(item);
            }
        }
        /// <summary>
        /// Handle the Loaded event of the HotFingerControl.
        /// This handler helps us do things only after the object is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HotFingerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means a later Loaded, for example after the control is re-parented,
            // does not rebuild the list again.
            this.Loaded -= new RoutedEventHandler(HotFingerControl_Loaded);
            _FingerIconList.CollectionChanged -= new NotifyCollectionChangedEventHandler(FingerIconList_CollectionChanged);
            _FingerIconList.Clear();

            MainWindow main = System.Windows.Application.Current.MainWindow as MainWindow;
            // If the main window is not a MainWindow, the list stays empty and the count becomes
            // 0.
            if (main != null)
            {                
                foreach (KeyValuePair<String, FingerType> kvp in main.TrueAPI.Macros)
                {
                    if (kvp.Value == FingerType)
                    {
                        foreach (ShortcutItem temp in main.QuickLaunchList)
                        {
                            if (temp.Uri.ToString() == kvp.Key)
                            {
                                _FingerIconList.Add(temp);
                                break;
                            }
                        }
                    }
                }
            }

            FingerShortcutCount = _FingerIconList.Count;
            GetFingerDescription();
            _FingerIconList.CollectionChanged += new NotifyCollectionChangedEventHandler(FingerIconList_CollectionChanged);
        }

        /// <summary>
        /// Keeps the macro store and the hotkey in step with edits to _FingerIconList. Only Add and
        /// Remove actions are handled; a Reset raised by Clear only updates the count and tooltip,
        /// which is why RemoveAllLink_Click deletes the macros itself before clearing.
        /// </summary>
        private void FingerIconList_CollectionChanged(
          object sender, NotifyCollectionChangedEventArgs e)
        {
            // Set first, for every action, so the tooltip chosen at the end uses the new count.
            FingerShortcutCount = _FingerIconList.Count;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {

                foreach (ShortcutItem shortcutItem in e.NewItems)
                {
                    // Stores the macro for this finger and sets this finger's bits in the item's
                    // MacroFinger, leaving bits already set by other fingers unchanged.
                    ShortcutItem.TrueAPI.CreateMacro(FingerType, shortcutItem);
                    shortcutItem.MacroFinger |= FingerType;
                }
                {
                    // A count of exactly 1 after an Add means this is the finger's first shortcut,
                    // so the finger's Ctrl hotkey is registered at this point.
                    if (_FingerIconList.Count == 1)
                    {
                        bool unRegist = false;
                        int result = BioLayConvert.IsHotkeyVacant(BioLayConvert.MOD_CONTROL, ConverFingerTypeToHotKeyNum(FingerType), out unRegist);
                        // The hotkey is activated only when the check returns 0 and reports the
                        // key as unregistered. In any other case the macro is still kept, but no
                        // hotkey is activated.
                        if (result == 0)
                        {
                            if (unRegist)//this is the first time to register HotKing
                            {
                                // Worked example: LeftIndex uses tray index 4 and key number 52,
                                // and both come from the converters below.
                                BioLayConvert.ActivateHotkey(ConverFingerTypeToTrayIndex(FingerType), BioLayConvert.MOD_CONTROL, ConverFingerTypeToHotKeyNum(FingerType));
                            }
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {

                foreach (TrueSuite.Data.ShortcutItem item in e.OldItems)
                {          
                    // Update the TrueSuite.Data.ShortcutItem's MacroFinger
                    TrueSuite.Data.ShortcutItem.TrueAPI.DeleteMacro(FingerType, item.Uri);
                    // Clears only this finger's bits. An item also placed on another finger keeps
                    // that finger's bits in MacroFinger.
                    item.MacroFinger &= ~FingerType;
                }

                // The hotkey stays registered as long as at least one shortcut remains on the
                // finger.
                if (_FingerIconList.Count == 0)
                {
                    BioLayConvert.DeactivateHotkey(ConverFingerTypeToTrayIndex(FingerType));
                }
            }

            GetFingerDescription();
        }

        public string FingerDescription
        {
            get { return (string)GetValue(FingerDescriptionProperty); }
            set { SetValue(FingerDescriptionProperty, value); }
        }

        public int FingerShortcutCount
        {
            get { return (int)GetValue(FingerShortcutCountProperty); }
            set { SetValue(FingerShortcutCountProperty, value); }
        }
        /// <summary>
        /// Only a count of exactly 3 selects txtHotFingerTip; any other count, 0 included, selects
        /// txtQuickLaunchHint. Besides returning the text, it assigns it to the control's ToolTip,
        /// so every call, ToString included, updates the tooltip.
        /// </summary>
        private string GetFingerDescription()
        {
            
            String fingerDesc = String.Empty;
            if (FingerShortcutCount == 0)
            {
                fingerDesc = TrueSuite.Properties.Resources.txtQuickLaunchHint;
            }
            else if (FingerShortcutCount == 3)
            {
                fingerDesc = TrueSuite.Properties.Resources.txtHotFingerTip;
            }
            else
            {
                fingerDesc = TrueSuite.Properties.Resources.txtQuickLaunchHint;
            }

            this.ToolTip = fingerDesc;
            return fingerDesc;
        }
        public override string ToString()
        {
            return (GetFingerDescription());
        }

        // Get & Set the FingerType
        public FingerType FingerType
        {
            // Every macro lookup, macro write and hotkey mapping in this class is keyed on this
            // value. It defaults to FingerType.Invalid, which both converters map to 0.
            get { return (FingerType)GetValue(FingerTypeProperty); }
            set { SetValue(FingerTypeProperty, value); }
        }

        /// <summary>
        /// OnFingerTypeChangedCallback is registered as the change callback, so it runs each time
        /// FingerType is set.
        /// </summary>
        public static readonly DependencyProperty FingerTypeProperty =
          DependencyProperty.Register("FingerType", typeof(FingerType),
                                       typeof(HotFingerControl),
                                       new UIPropertyMetadata(FingerType.Invalid,
                                       new PropertyChangedCallback(OnFingerTypeChangedCallback)));


        // Hook up this callback to handle any Control-specific functionality.
        private static
          void OnFingerTypeChangedCallback(DependencyObject d,
                                       DependencyPropertyChangedEventArgs e)
        {
            // Only handles the case where the changed object is a HotFingerControl; other objects
            // are ignored.
            HotFingerControl fingerControl = d as HotFingerControl;
            if (fingerControl != null)
            {
                FingerType fingerType = (FingerType)e.NewValue;
            }
        }

        /// <summary>
        /// Remember the icon item to be added to this finger after the enrollment.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sourceFinger">The HotFingerControl that is the source of the drag & drop operation.</param>
        /// <returns></returns>
        internal bool SetPostEnrollShortcutItem(ShortcutItem item, HotFingerControl sourceFinger)
        {
            // Returns true only when the finger has room below FingerShortcutLimit, the item
            // resolves to a QuickLaunchList entry, and that entry is not already on the finger. On
            // false, any earlier pending item and source are kept.
            bool success = false;

            ShortcutItem actualItem = GetActualShortcutItem(item);

            if (_FingerIconList.Count < Settings.Default.FingerShortcutLimit &&
                actualItem != null &&
                !_FingerIconList.Contains(actualItem)
                )
            {
                // The dragged item itself is stored, not the resolved actualItem, together with
                // the source finger.
                _ItemToAddAfterEnrollment = item;
                _DragSourceFinger = sourceFinger;
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Determine whether the finger has a item that should be added after the enrollment.
        /// </summary>
        internal bool IsPostEnrollShortcutItemSet()
        {
            // True as soon as SetPostEnrollShortcutItem has succeeded once.
            return (_ItemToAddAfterEnrollment != null);
        }

        /// <summary>
        /// Determine whether the icon item can be added to any finger of this kind.
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        internal bool CanAddIcon(ShortcutItem icon)
        {
            // The only test is that the icon resolves to an entry in the main window's
            // QuickLaunchList; the count limit and duplicates are checked elsewhere.
            bool addValid = false;

            //Make sure the item exists in the quicklaunch list
            ShortcutItem actualItem = GetActualShortcutItem(icon);
            if (actualItem != null)
            {
                addValid = true;
            }

            return addValid;
        }


        /// <summary>
        /// Returns the QuickLaunchList instance that Equals the dragged item, or null when there is
        /// none. Resolving to that instance means Contains and Remove on _FingerIconList, which
        /// holds those same instances, find it. draggedItem must not be null while the list has
        /// entries, because Equals is called on it.
        /// </summary>
        internal static ShortcutItem GetActualShortcutItem(ShortcutItem draggedItem)
        {
            ShortcutItem toRet = null;

            MainWindow main = System.Windows.Application.Current.MainWindow as MainWindow;

            foreach (ShortcutItem item in main.QuickLaunchList)
            {
                if (draggedItem.Equals(item))
                {
                    toRet = item;
                    break;
                }
            }

            return toRet;
        }


        /// <summary>
        /// Add a icon to the finger button.
        /// Return true if the icon is successfully added to the finger.  Return false
        /// if the addition of the icon to the finger is delayed till the successful
        /// enrollment of the finger.
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        internal bool AddIcon(ShortcutItem icon)
        {
            // Checks run in this order: Action-only rule, then the count limit, then validity and
            // duplicates. Only the last branch can add. A missing or duplicate item returns false
            // without any message.
            bool success = false;

            ShortcutItem actualItem = GetActualShortcutItem(icon);

            // An Action item may only go onto an empty finger, and once there it blocks any
            // further add. Through this method an Action item can only enter an empty list, so
            // checking index 0 finds it.
            if ((actualItem != null && actualItem.Kind == ShortcutKind.Action && _FingerIconList.Count != 0) || 
                (_FingerIconList.Count > 0 && _FingerIconList[0].Kind == ShortcutKind.Action))
            {
                ShowActionItemsSoloError();
            }
            else if (_FingerIconList.Count >= TrueSuite.Properties.Settings.Default.FingerShortcutLimit)
            {
                ShowTooManyIconsError();
            }
            else if (actualItem != null && CanAddIcon(actualItem) && !_FingerIconList.Contains(actualItem))
            {
                // Before the first shortcut, the finger's Ctrl hotkey is checked. A result of 0
                // with unRegist false is treated as the key being taken, so nothing is added and a
                // message is shown for 5 seconds.
                if (_FingerIconList.Count == 0)
                {
                    bool unRegist = false;
                    int result = BioLayConvert.IsHotkeyVacant(BioLayConvert.MOD_CONTROL, ConverFingerTypeToHotKeyNum(FingerType), out unRegist);
                    if (result == 0 && unRegist == false)//this hotkey has registered
                    {   //show tip in quicklaunch UI:The shortcut key for QuickLaunch is disabled by other programs!
                        _MainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtShortcutDisable,
                            DetailViewer.MessageFlags.None, TimeSpan.FromSeconds(5));
                        return false;
                    }
                }

                // This Add raises CollectionChanged, which creates the macro and, for a first
                // item, activates the hotkey.
                _FingerIconList.Add(actualItem);

                success = true;
                // A successful add turns the QuickLaunch setting on and saves it, with a notice,
                // if it was off.
                if (!TrueSuite.Properties.Settings.Default.QuickLaunch)
                {
                    TrueSuite.Properties.Settings.Default.QuickLaunch = true;
                    TrueSuite.Properties.Settings.Default.Save();
                    _MainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtQuickLaunchEnabled,
                        DetailViewer.MessageFlags.None, TimeSpan.FromSeconds(5));
                }

                // Records once, and saves, that the user has added an icon this way.
                if(!TrueSuite.Properties.Settings.Default.IsUserDragedIcon)
                {
                    TrueSuite.Properties.Settings.Default.IsUserDragedIcon = true;
                    TrueSuite.Properties.Settings.Default.Save();
                }
            }

            return success;
        }

        /// <summary>
        /// Maps each finger to a tray index from 1 to 10; RightPinky gets 10, and Invalid or any
        /// unlisted value gets 0. The activate and deactivate calls both use this index for the
        /// same finger.
        /// </summary>
        private uint ConverFingerTypeToTrayIndex(FingerType fingertype)
        {
            uint result = 0;
            switch (fingertype)
            {
                case FingerType.RightPinky:
                    result = 10;
                    break;
                case FingerType.LeftPinky:
                    result = 1;
                    break;
                case FingerType.LeftRing:
                    result = 2;
                    break;
                case FingerType.LeftMiddle:
                    result = 3;
                    break;
                case FingerType.LeftIndex:
                    result = 4;
                    break;
                case FingerType.LeftThumb:
                    result = 5;
                    break;
                case FingerType.RightThumb:
                    result = 6;
                    break;
                case FingerType.RightIndex:
                    result = 7;
                    break;
                case FingerType.RightMiddle:
                    result = 8;
                    break;
                case FingerType.RightRing:
                    result = 9;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps each finger to a key number passed to the hotkey calls together with MOD_CONTROL:
        /// RightPinky 48, then LeftPinky 49 through RightRing 57. Any other value gives 0.
        /// </summary>
        private uint ConverFingerTypeToHotKeyNum(FingerType fingertype)
        {
            uint result = 0;
            switch (fingertype)
            {
                case FingerType.RightPinky:
                    result = 48;
                    break;
                case FingerType.LeftPinky:
                    result = 49;
                    break;
                case FingerType.LeftRing:
                    result = 50;
                    break;
                case FingerType.LeftMiddle:
                    result = 51;
                    break;
                case FingerType.LeftIndex:
                    result = 52;
                    break;
                case FingerType.LeftThumb:
                    result = 53;
                    break;
                case FingerType.RightThumb:
                    result = 54;
                    break;
                case FingerType.RightIndex:
                    result = 55;
                    break;
                case FingerType.RightMiddle:
                    result = 56;
                    break;
                case FingerType.RightRing:
                    result = 57;
                    break;
                default:
                    break;
            }
            return result;
        }

        private void _FingerButton_Click(object sender, RoutedEventArgs e)
        {
            // The null check skips the raise when nothing has subscribed to the static event.
            if (HotFingerControl.OnHotFingernClicked != null)
            {
                      HotFingerControl.OnHotFingernClicked(this);
            }
        }

        /// <summary>
        /// Handles the remove link for every finger control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveLink_Click(object sender, RoutedEventArgs e)
        {
            // Removes the shortcut bound to the clicked element's DataContext. The Remove change
            // then deletes the macro for this finger.
            if ((sender is FrameworkElement) && (sender as FrameworkElement).DataContext is ShortcutItem)
            {
                _FingerIconList.Remove((sender as FrameworkElement).DataContext as ShortcutItem);
            }

            // Runs whatever the sender, so the hotkey is deactivated whenever the finger ends up
            // empty after the click.
            if (_FingerIconList.Count == 0)
            {
                BioLayConvert.DeactivateHotkey(ConverFingerTypeToTrayIndex(FingerType));
            }
        }
        /// <summary>
        /// Handles the "change finger" menu item for every finger control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnEnroll_MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows a message indicating that the logon itmes must be solo under biometricless.
        /// </summary>
        internal void ShowActionItemsSoloError()
        {
           
            // Shown for 5 seconds when AddIcon rejects an Action item that would share a finger.
            _MainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtActionItemsSoloInBiometricless,
                DetailViewer.MessageFlags.None, TimeSpan.FromSeconds(5));
        }
        /// <summary>
        /// Shows a message indicating that the finger is too full.
        /// </summary>
        internal void ShowTooManyIconsError()
        {
            // Shown for 10 seconds, twice as long as the other notices, when the finger has
            // reached FingerShortcutLimit.
            _MainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(TrueSuite.Properties.Resources.txtPleaseRemoveShortcutFromFinger,
                DetailViewer.MessageFlags.None, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Move the icon item from the source finger to this finger.
        /// </summary>
        /// <param name="srcfinger"></param>
        /// <param name="draggedItem"></param>
        internal void MoveIcon(HotFingerControl srcfinger, ShortcutItem draggedItem)
        {
            // The icon is added here before it is removed from the source. If AddIcon fails, the
            // source finger keeps it, and moving onto the same finger does nothing.
            ShortcutItem actualItem = GetActualShortcutItem(draggedItem);

            if (srcfinger != this && AddIcon(actualItem))
            {
                // Removing from the source raises that finger's Remove change, which deletes the
                // source finger's macro and may deactivate its hotkey.
                srcfinger._FingerIconList.Remove(actualItem);
            }
        }


        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
                // Passes the clicked element on to the QuickLaunch enrollment view, which handles
                // the click.
                _MainWindow._QuickLaunchEnrollment.HandleImageButtonClicked(sender);
        }

        /// <summary>
        /// Macros are deleted item by item first, because Clear raises a Reset that
        /// FingerIconList_CollectionChanged does not treat as a removal. Without this loop, the
        /// macros and MacroFinger bits would remain after the list is emptied.
        /// </summary>
        private void RemoveAllLink_Click(object sender, RoutedEventArgs e)
        {
            foreach (ShortcutItem item in _FingerIconList)
            {
                ShortcutItem.TrueAPI.DeleteMacro(FingerType, item.Uri);
                item.MacroFinger &= ~(FingerType);//remove macro in shortcut
            }
            _FingerIconList.Clear();
            // Deactivated here directly, since the Reset from Clear does not reach the empty-list
            // check in the change handler.
            BioLayConvert.DeactivateHotkey(ConverFingerTypeToTrayIndex(FingerType));
        }

        /// <summary>
        /// update “HandFingerBtnFocused” when the authenticatorbutton keyboard focus has changed. 
        /// the "HotFingerDiagram" button binds the "HandFingerBtnFocused" property.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _FingerButton_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Copies the button's new keyboard focus state into the attached property on this
            // control, where bindings read it.
            HotFingerBtnFoucused = (bool)e.NewValue;
        }
    }
}
