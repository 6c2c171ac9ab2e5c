/*
 * Shows one finger of a hand diagram and keeps its list of shortcut icons in step with the macros
 * stored through TrueAPI and with the finger's enrollment state. The icon list is rebuilt from the
 * main window's macro map and quick-launch list on load and on two main-window notifications, with
 * the collection handler detached so that rebuilding does not recreate macros. After that, each
 * add or remove on the list creates or deletes a macro and updates the item's MacroFinger flags.
 * Changes to FingerStatus run a static callback that applies a pending dropped item after
 * enrollment or tears down macros and enrollment on unenroll, then raises a static event that
 * every FingerControl receives and filters by sender. Drag-and-drop goes through AddIcon, MoveIcon
 * and SetPostEnrollShortcutItem, which resolve dragged items to their quick-launch instances and
 * enforce the per-finger limit and the rule that an Action item stays alone on its finger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TrueSuite.Data;
using TrueSuite.Properties;
using TrueSuite.Util;

namespace TrueSuite.Controls.Hand
{
    /// <summary>
    /// Interaction logic for FingerControl.xaml
    /// </summary>
    public partial class FingerControl
    {
        #region Public Events
        /// <summary>
        /// Raised with the clicked control from both the click and the mouse-left-button-up
        /// handlers; because it is static, one subscription hears every finger on the hand.
        /// </summary>
        public delegate void FingerButtonClicked(FingerControl fingerControl);
        public static event FingerButtonClicked OnFingerButtonClicked;

        public delegate void FingerStatusChanged(FingerControl fingerControl,
                                                 FingerStatus oldStatus,
                                                 FingerStatus newStatus);
        /// <summary>
        /// Static, so each instance's constructor subscribes and is told about status changes of
        /// every finger; the handler compares the sender with itself before reacting.
        /// </summary>
        public static event FingerStatusChanged OnFingerStatusChanged;
        #endregion

        #region Public Fields
        /// <summary>
        /// Holds the text set by the finger-type callback; GetFingerDescription assigns ToolTip but
        /// does not write this property.
        /// </summary>
        public static readonly DependencyProperty FingerDescriptionProperty =
            DependencyProperty.Register("FingerDescription", typeof(string), typeof(FingerControl),
                                        new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to Invalid; a change runs OnFingerTypeChangedCallback, which refreshes the
        /// description and reads the enrollment state for the new type.
        /// </summary>
        public static readonly DependencyProperty FingerTypeProperty =
            DependencyProperty.Register("FingerType", typeof(FingerType), typeof(FingerControl),
                                        new UIPropertyMetadata(FingerType.Invalid,
                                                               OnFingerTypeChangedCallback));

        /// <summary>
        /// A change runs OnFingerStatusChangedCallback; as with any dependency property, assigning
        /// the value it already holds raises no callback and therefore no OnFingerStatusChanged
        /// event.
        /// </summary>
        public static readonly DependencyProperty FingerStatusProperty =
            DependencyProperty.Register("FingerStatus", typeof(FingerStatus), typeof(FingerControl),
                                        new UIPropertyMetadata(FingerStatus.FingerUnenrolled,
                                                               OnFingerStatusChangedCallback));

        /// <summary>
        /// Mirrors _FingerIconList.Count for bindings and for GetFingerDescription; every path that
        /// changes the list writes it before the description is rebuilt.
        /// </summary>
        public static readonly DependencyProperty FingerShortcutCountProperty =
            DependencyProperty.Register("FingerShortcutCount", typeof(int), typeof(FingerControl),
                                        new UIPropertyMetadata(0));
        /// <summary>
        /// Items source of _FingerIconItemsControl. Once the handler is attached, adding or
        /// removing items here creates or deletes macros, while Clear raises a reset that the
        /// handler does not turn into macro deletions.
        /// </summary>
        public ObservableCollection<ShortcutItem> _FingerIconList;

        /// <summary>
        /// Item dropped on this finger while it was unenrolled or enrolling; the status callback
        /// applies it once the finger becomes enrolled, or discards it if enrolling ends in
        /// Unenrolled.
        /// </summary>
        private ShortcutItem _ItemToAddAfterEnrollment;
        /// <summary>
        /// Finger the pending item was dragged from; when set and the pending add succeeds, the
        /// item is removed from it so the drop acts as a move.
        /// </summary>
        private FingerControl _DragSourceFinger;
        private MainWindow _MainWindow;
       
        #endregion

        #region Constructors
        public FingerControl()
        {
            try
            {
                InitializeComponent();
                // Created empty here; the Loaded handler fills it and only then attaches the
                // collection handler.
                _FingerIconList = new ObservableCollection<ShortcutItem>();
                _FingerIconItemsControl.ItemsSource = _FingerIconList;

                // These subscriptions are to static events, so each instance is notified about
                // every finger, every view change and every list update.
                OnFingerStatusChanged += FingerControl_OnFingerStatusChanged;
                MainWindow.OnViewStateChanged += MainWindow_OnViewStateChanged;

                _MainWindow = Application.Current.MainWindow as MainWindow;

                Loaded += FingerControl_Loaded;
                ShortcutItem.OnItemDeleted += ShortcutItem_OnItemDeleted;
                MainWindow.OnUpdatedUIControl += MainWindow_OnUpdatedUIControl;
                ShortcutItemList.OnUpdatedMacroIconList += ShortcutItemList_OnUpdatedMacroIconList;
                // Takes the two-letter language of the UI culture: a neutral culture such as "he"
                // is used as is, while a specific one such as "he-IL" yields its parent "he",
                // which then switches the control to right-to-left layout.
                string isoLanguage = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                if (isoLanguage == "ar" || isoLanguage == "he")
                {
                    this.FlowDirection = FlowDirection.RightToLeft;
                }
            }
            catch (Exception e)
            {
                // The message goes to the console and the exception is rethrown, so a failed
                // construction still reaches the caller.
                Console.WriteLine(e.Message);
                throw e;
            }
        }
     
        /// <summary>
        /// Rebuilds the icons only when the control is visible and the flag is true; a hidden
        /// control keeps its current list until the next rebuild.
        /// </summary>
        public void MainWindow_OnUpdatedUIControl(bool status)
        {
            if (IsVisible)
            {
                if (status)
                {
                    // Detached during the rebuild so that re-adding icons for macros that already
                    // exist does not call CreateMacro again; it is reattached at the end.
                    _FingerIconList.CollectionChanged -= FingerIconList_CollectionChanged;
                    MainWindow window = Application.Current.MainWindow as MainWindow;
                    _FingerIconList.Clear();
                    // Each macro whose finger matches this control is mapped back to the first
                    // quick-launch item whose Uri string equals the macro key; a key with no such
                    // item adds nothing.
                    foreach (KeyValuePair<string, FingerType> p in window.TrueAPI.Macros)
                    {
                        if (p.Value == FingerType)
                        {
                            foreach (ShortcutItem shortcutItem in window.QuickLaunchList)
                            {
                                if (shortcutItem.Uri.ToString() == p.Key)
                                {
                                    _FingerIconList.Add(shortcutItem);
                                    break;
                                }
                            }
                        }
                    }
                    // Count is written before GetFingerDescription because the tooltip for an
                    // enrolled finger depends on it.
                    FingerShortcutCount = _FingerIconList.Count;
                    GetFingerDescription();
                    // Icons show at full opacity for an enrolled finger; for an unenrolled one
                    // they are hidden during first enrollment and otherwise shown at half opacity.
                    if (Enrollment.IsFingerEnrolled(FingerType))
                    {
                        FingerStatus = FingerStatus.FingerEnrolled;
                        _FingerIconItemsControl.Visibility = Visibility.Visible;
                        _FingerIconItemsControl.Opacity = 1.0;
                    }
                    else
                    {
                        FingerStatus = FingerStatus.FingerUnenrolled;
                        if (_MainWindow.View == MainWindow.ViewState.FirstEnrollment)
                        {
                            _FingerIconItemsControl.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            _FingerIconItemsControl.Visibility = Visibility.Visible;
                            _FingerIconItemsControl.Opacity = 0.5;
                        }
                    }
                    _FingerIconList.CollectionChanged += FingerIconList_CollectionChanged;
                }
            }
        }
        /// <summary>
        /// Runs the same rebuild as MainWindow_OnUpdatedUIControl, but without the visibility or
        /// flag check, whenever the shortcut item list reports a change to the macro icons.
        /// </summary>
        public void ShortcutItemList_OnUpdatedMacroIconList()
        {
            _FingerIconList.CollectionChanged -= FingerIconList_CollectionChanged;
            MainWindow window = Application.Current.MainWindow as MainWindow;
            _FingerIconList.Clear();
            foreach (KeyValuePair<string, FingerType> p in window.TrueAPI.Macros)
            {
                if (p.Value == FingerType)
                {
                    foreach (ShortcutItem shortcutItem in window.QuickLaunchList)
                    {
                        if (shortcutItem.Uri.ToString() == p.Key)
                        {
                            _FingerIconList.Add(shortcutItem);
                            break;
                        }
                    }
                }
            }
            FingerShortcutCount = _FingerIconList.Count;
            GetFingerDescription();
            if (Enrollment.IsFingerEnrolled(FingerType))
            {
                FingerStatus = FingerStatus.FingerEnrolled;
                _FingerIconItemsControl.Visibility = Visibility.Visible;
                _FingerIconItemsControl.Opacity = 1.0;
            }
            else
            {
                FingerStatus = FingerStatus.FingerUnenrolled;
                if (_MainWindow.View == MainWindow.ViewState.FirstEnrollment)
                {
                    _FingerIconItemsControl.Visibility = Visibility.Hidden;
                }
                else
                {
                    _FingerIconItemsControl.Visibility = Visibility.Visible;
                    _FingerIconItemsControl.Opacity = 0.5;
                }
            }
            _FingerIconList.CollectionChanged += FingerIconList_CollectionChanged;
        }

        #region EventHandlers
        /// <summary>
        /// Raised statically for any deleted item, so every finger drops it; the loop removes every
        /// copy, and each removal raises a Remove change that deletes that finger's macro.
        /// </summary>
        private void ShortcutItem_OnItemDeleted(ShortcutItem item)
        {
            while (_FingerIconList.Contains(item))
                _FingerIconList.Remove(item);
        }

        /// <summary>
        /// Menu, icon and tooltip state all depend on the current view, so all three are reapplied.
        /// </summary>
        private void MainWindow_OnViewStateChanged(MainWindow.ViewState newState, MainWindow.ViewState oldState)
        {
            SetContextMenuVisibility(FingerStatus);
            SetIconListVisibility(FingerStatus);
            GetFingerDescription();
        }

        /// <summary>
        /// Runs once: the handler removes itself first, so a control that is unloaded and loaded
        /// again does not add the same icons a second time.
        /// </summary>
        private void FingerControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= FingerControl_Loaded;
            MainWindow window = Application.Current.MainWindow as MainWindow;
            // If the main window is not a MainWindow the list stays empty, but the collection
            // handler is still attached below.
            if (window != null)
            {
                foreach (KeyValuePair<string, FingerType> p in window.TrueAPI.Macros)
                {
                    if (p.Value == FingerType)
                    {
                        foreach (ShortcutItem shortcutItem in window.QuickLaunchList)
                        {
                            if (shortcutItem.Uri.ToString() == p.Key)
                            {
                                _FingerIconList.Add(shortcutItem);
                                break;
                            }
                        }
                    }
                }
                FingerShortcutCount = _FingerIconList.Count;
                GetFingerDescription();
                if (Enrollment.IsFingerEnrolled(FingerType))
                {
                    FingerStatus = FingerStatus.FingerEnrolled;
                    _FingerIconItemsControl.Visibility = Visibility.Visible;
                    _FingerIconItemsControl.Opacity = 1.0;
                }
                else
                {
                    FingerStatus = FingerStatus.FingerUnenrolled;
                    if (_MainWindow.View == MainWindow.ViewState.FirstEnrollment)
                    {
                        _FingerIconItemsControl.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        _FingerIconItemsControl.Visibility = Visibility.Visible;
                        _FingerIconItemsControl.Opacity = 0.5;
                    }
                }
            }

            // Attached only after the initial fill, so loading icons for stored macros does not
            // create those macros again.
            _FingerIconList.CollectionChanged += FingerIconList_CollectionChanged;
        }

        /// <summary>
        /// Keeps the stored macros in step with the list: on Add each new item gets a macro for
        /// this finger and this finger's flag set in MacroFinger; on Remove the macro is deleted
        /// and the flag cleared. Reset, Move and Replace touch no macros. For example, an item on
        /// LeftIndex and RightThumb that is removed from LeftIndex keeps only RightThumb in
        /// MacroFinger.
        /// </summary>
        private void FingerIconList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FingerShortcutCount = _FingerIconList.Count;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ShortcutItem item in e.NewItems)
                {
                    ShortcutItem.TrueAPI.CreateMacro(FingerType, item);
                    item.MacroFinger = item.MacroFinger | FingerType;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ShortcutItem item in e.OldItems)
                {
                    ShortcutItem.TrueAPI.DeleteMacro(FingerType, item.Uri);
                    item.MacroFinger &= ~FingerType;
                }
            }

            GetFingerDescription();
        }

        /// <summary>
        /// Filtered by sender because the event is static and every FingerControl is subscribed to
        /// it.
        /// </summary>
        private void FingerControl_OnFingerStatusChanged(FingerControl fingerControl,
                                                         FingerStatus oldStatus,
                                                         FingerStatus newStatus)
        {
            if (fingerControl == this)
            {
                SetContextMenuVisibility(newStatus);
                SetIconListVisibility(newStatus);
                GetFingerDescription();
            }
        }
        #endregion
        /// <summary>
        /// This method hides the icons during first enrollment. Otherwise it changes them only
        /// while MainWindow._sensorConnected is true: an unenrolled finger with icons shows them at
        /// half opacity and an enrolled finger at full; an unenrolled finger with no icons, an
        /// enrolling finger, or a disconnected sensor leaves the current visibility as it is.
        /// </summary>
        private void SetIconListVisibility(FingerStatus newStatus)
        {
            if (_MainWindow.View == MainWindow.ViewState.FirstEnrollment)
            {
                _FingerIconItemsControl.Visibility = Visibility.Hidden;
            }
            else
            {
                if (MainWindow._sensorConnected)
                {
                    if (newStatus == FingerStatus.FingerUnenrolled && _FingerIconList.Count > 0)
                    {
                        _FingerIconItemsControl.Visibility = Visibility.Visible;
                        _FingerIconItemsControl.Opacity = 0.5;
                    }
                    else if (newStatus == FingerStatus.FingerEnrolled)
                    {
                        _FingerIconItemsControl.Visibility = Visibility.Visible;
                        _FingerIconItemsControl.Opacity = 1.0;
                    }
                }
            }
        }

        /// <summary>
        /// The context menu is visible only for an enrolled finger in the Launch view; in every
        /// other case it is collapsed so it takes no space.
        /// </summary>
        private void SetContextMenuVisibility(FingerStatus newStatus)
        {
            _FingerContextMenu.Visibility = (newStatus == FingerStatus.FingerEnrolled) &&
                                            (_MainWindow.View == MainWindow.ViewState.Launch)
                                                ? Visibility.Visible
                                                : Visibility.Collapsed;
        }
        #endregion

        #region Public Properties
        public string FingerDescription
        {
            get { return (string)GetValue(FingerDescriptionProperty); }
            set { SetValue(FingerDescriptionProperty, value); }
        }

        /// <summary>
        /// Picks the tooltip from view, status, type and shortcut count, assigns it to ToolTip and
        /// returns it. In FirstEnrollment or PreLaunch an unenrolled or enrolling finger gets the
        /// first tooltip and an enrolled one its localized finger name. In other views an enrolled
        /// finger gets one text for zero shortcuts, one for exactly three and another for any other
        /// count, so two and four shortcuts share the third. Without a main window the tooltip
        /// becomes empty.
        /// </summary>
        private string GetFingerDescription()
        {
            string description = string.Empty;

            if (_MainWindow != null)
            {
                if (_MainWindow.View == MainWindow.ViewState.FirstEnrollment ||
                    _MainWindow.View == MainWindow.ViewState.PreLaunch)
                {
                    // In these two views any status other than the three checked here leaves the
                    // description empty.
                    if ((FingerStatus == FingerStatus.FingerUnenrolled) ||
                        (FingerStatus == FingerStatus.FingerEnrolling))
                        description = Properties.Resources.txtFingerTooltip1;
                    else if (FingerStatus == FingerStatus.FingerEnrolled)
                        switch (FingerType)
                        {
                            case FingerType.LeftIndex:
                                description = Properties.Resources.txtLeftIndexFinger;
                                break;
                            case FingerType.LeftMiddle:
                                description = Properties.Resources.txtLeftMiddleFinger;
                                break;
                            case FingerType.LeftPinky:
                                description = Properties.Resources.txtLeftPinkyFinger;
                                break;
                            case FingerType.LeftRing:
                                description = Properties.Resources.txtLeftRingFinger;
                                break;
                            case FingerType.LeftThumb:
                                description = Properties.Resources.txtLeftThumb;
                                break;
                            case FingerType.RightIndex:
                                description = Properties.Resources.txtRightIndexFinger;
                                break;
                            case FingerType.RightMiddle:
                                description = Properties.Resources.txtRightMiddleFinger;
                                break;
                            case FingerType.RightPinky:
                                description = Properties.Resources.txtRightPinkyFinger;
                                break;
                            case FingerType.RightRing:
                                description = Properties.Resources.txtRightRingFinger;
                                break;
                            case FingerType.RightThumb:
                                description = Properties.Resources.txtRightThumb;
                                break;
                            // A type with no resource string, such as Invalid, shows the enum's
                            // own name.
                            default:
                                description = FingerType.ToString();
                                break;
                        }
                }
                else if ((FingerStatus == FingerStatus.FingerUnenrolled) ||
                         (FingerStatus == FingerStatus.FingerEnrolling))
                    description = Properties.Resources.txtFingerTooltip1;
                else if (FingerShortcutCount == 0)
                    description = Properties.Resources.txtFingerTooltip2;
                else if (FingerShortcutCount == 3)
                    description = Properties.Resources.txtFingerTooltip4;
                else
                    description = Properties.Resources.txtFingerTooltip3;
            }
            ToolTip = description;
            return description;
        }

        /// <summary>
        /// Returns the tooltip text and, as a side effect, reassigns ToolTip.
        /// </summary>
        public override string ToString()
        {
            return GetFingerDescription();
        }

        public FingerType FingerType
        {
            get { return (FingerType)GetValue(FingerTypeProperty); }
            set { SetValue(FingerTypeProperty, value); }
        }

        /// <summary>
        /// Skipped at design time. Otherwise the description is recomputed and the status is read
        /// from Enrollment for the new type; setting the status can in turn run the status
        /// callback.
        /// </summary>
        private static void OnFingerTypeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(d))
            {
                var fingerControl = d as FingerControl;
                if (fingerControl != null)
                {
                    var newFingerType = (FingerType)e.NewValue;
                    fingerControl.FingerDescription = fingerControl.GetFingerDescription();

                    if (Enrollment.IsFingerEnrolled(fingerControl.FingerType))
                        fingerControl.FingerStatus = FingerStatus.FingerEnrolled;
                    else
                        fingerControl.FingerStatus = FingerStatus.FingerUnenrolled;
                }
            }
        }

        public FingerStatus FingerStatus
        {
            get { return (FingerStatus)GetValue(FingerStatusProperty); }
            set { SetValue(FingerStatusProperty, value); }
        }

        /// <summary>
        /// Applies the effects of a status change, then raises OnFingerStatusChanged with the old
        /// and new values. Becoming enrolled applies a pending dropped item; going from enrolled to
        /// unenrolled removes the finger's macros and its enrollment; going from enrolling to
        /// unenrolled discards the pending item.
        /// </summary>
        private static void OnFingerStatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fingerControl = d as FingerControl;
            if (fingerControl != null)
            {
                var status = (FingerStatus)e.NewValue;
                if (status == FingerStatus.FingerEnrolled)
                {
                    if (fingerControl._ItemToAddAfterEnrollment != null)
                    {
                        // AddIcon resolves the pending item to its quick-launch instance again and
                        // checks the Action rule and the limit; the item leaves the source finger
                        // only when the add succeeded, so a rejected drop stays where it was.
                        bool added = fingerControl.AddIcon(fingerControl._ItemToAddAfterEnrollment);
                        if (fingerControl._DragSourceFinger != null)
                        {
                            if (added)
                                fingerControl._DragSourceFinger._FingerIconList.Remove(fingerControl._ItemToAddAfterEnrollment);
                            fingerControl._DragSourceFinger = null;
                        }

                        fingerControl._ItemToAddAfterEnrollment = null;
                    }
                }
                else
                {
                    if ((status == FingerStatus.FingerUnenrolled) && ((FingerStatus)e.OldValue == FingerStatus.FingerEnrolled))
                    {
                        // Remove icons for this finger
                        foreach (ShortcutItem icon in fingerControl._FingerIconList)
                        {
                            ShortcutItem.TrueAPI.DeleteMacro(fingerControl.FingerType, icon.Uri);
                            icon.MacroFinger &= ~fingerControl.FingerType;
                        }
                        // Clear raises only a reset, which FingerIconList_CollectionChanged
                        // ignores, so the macros and flags were removed one by one above.
                        fingerControl._FingerIconList.Clear();

                        // Delete enrollment, fingerprintstore, and fingerprint record if this is the last
                        // enrolled finger (and ensure windows password prompt is set to Never)
                        if (Enrollment.UnenrollFinger(fingerControl.FingerType) && (Enrollment.GetEnrollmentCount() == 0))
                        {
                            // Reached only when UnenrollFinger reports success and no enrolled
                            // finger is left: the Windows password option is turned off and saved,
                            // and the main window returns to first enrollment.
                            var mainWindow = Application.Current.MainWindow as MainWindow;
                            mainWindow._MainMenu._SetUpWinPwdRadioButton.Tag = @"off";
                            Settings.Default.IsSetWindowsPW = false;
                            Settings.Default.Save();
                            mainWindow.View = MainWindow.ViewState.FirstEnrollment;
                        }
                    }
                    else if ((status == FingerStatus.FingerUnenrolled) && ((FingerStatus)e.OldValue == FingerStatus.FingerEnrolling))
                    {
                        // Don't add any pending icon.
                        fingerControl._ItemToAddAfterEnrollment = null;
                        fingerControl._DragSourceFinger = null;
                    }
                }
                // Raised for every change, including those made by the rebuild methods and by the
                // finger-type callback.
                if (OnFingerStatusChanged != null)
                    OnFingerStatusChanged(fingerControl, (FingerStatus)e.OldValue, (FingerStatus)e.NewValue);
            }
        }

        public int FingerShortcutCount
        {
            get { return (int)GetValue(FingerShortcutCountProperty); }
            set { SetValue(FingerShortcutCountProperty, value); }
        }

        /// <summary>
        /// Queues an item dropped on a finger that is not yet enrolled, to be added once enrollment
        /// finishes. It succeeds only for an unenrolled or enrolling finger below the shortcut
        /// limit, when the item exists in the quick-launch list and that instance is not already on
        /// this finger; a later successful call replaces an earlier pending item.
        /// </summary>
        internal bool SetPostEnrollShortcutItem(ShortcutItem item, FingerControl sourceFinger)
        {
            bool success = false;

            // Check if the finger already has this item.
            ShortcutItem existingItem = GetActualShortcutItem(item);

            if (((FingerStatus == FingerStatus.FingerEnrolling)
                || (FingerStatus == FingerStatus.FingerUnenrolled))
                && (_FingerIconList.Count < Settings.Default.FingerShortcutLimit) && (existingItem != null) && (!_FingerIconList.Contains(existingItem)))
            {
                // The dropped item itself is stored, not its quick-launch instance; AddIcon
                // resolves it again when the finger becomes enrolled.
                _ItemToAddAfterEnrollment = item;
                _DragSourceFinger = sourceFinger;
                success = true;
            }


            return success;
        }

        /// <summary>
        /// True while a dropped item waits for this finger's enrollment to finish.
        /// </summary>
        internal bool IsPostEnrollShortcutItemSet()
        {
            return (_ItemToAddAfterEnrollment != null);
        }
        #endregion

        #region Non-Public Methods

        /// <summary>
        /// True only for an enrolled finger and an item found in the quick-launch list; the limit,
        /// duplicates and the Action rule are checked by AddIcon instead.
        /// </summary>
        internal bool CanAddIcon(ShortcutItem icon)
        {
            bool success = false;
            // Check if the finger already has this item.
            ShortcutItem existingItem = GetActualShortcutItem(icon);

            if ((FingerStatus == FingerStatus.FingerEnrolled) && (existingItem != null))
            {
                success = true;
            }

            return success;
        }
        /// <summary>
        /// Returns the quick-launch instance that Equals the given item, or null if none does, so
        /// all fingers hold the same instance for a shortcut.
        /// </summary>
        internal static ShortcutItem GetActualShortcutItem(ShortcutItem draggedItem)
        {
            // We don't want to be able to drag links from one finger to another. To ensure this, ignore the
            // drag source's FingerControl.FingerType property which would otherwise be be set anyway during the call to the
            // AddIcon below (as this parameter is compared).
            ShortcutItem masterItem = null;

            foreach (ShortcutItem item in (Application.Current.MainWindow as MainWindow).QuickLaunchList)
            {
                if (draggedItem.Equals(item))
                { 
                    masterItem = item;
                    break;
                }
            }
            return masterItem;
        }
        /// <summary>
        /// Adds a shortcut to this finger and reports whether it did. Checks run in order: a null
        /// or unknown item fails silently; an Action item cannot join a non-empty finger and
        /// nothing can join a finger holding an Action; a full finger shows the limit message; an
        /// unenrolled finger or an item already present fails silently.
        /// </summary>
        internal bool AddIcon(ShortcutItem icon)
        {
            bool success = false;
            // Check if the finger already has this item.
            ShortcutItem existingItem = (icon == null) ? null : GetActualShortcutItem(icon);
            if (existingItem == null)
                return success;

            // Only the first icon is checked for Action because this same rule keeps an Action
            // item alone on its finger.
            if ((existingItem.Kind == ShortcutKind.Action && _FingerIconList.Count != 0) || (_FingerIconList.Count > 0 && _FingerIconList[0].Kind == ShortcutKind.Action))
            {
                ShowActionItemsSoloError();
            }
            else if (_FingerIconList.Count >= Settings.Default.FingerShortcutLimit)
            {
                    ShowTooManyIconsError();
            } else if(CanAddIcon(existingItem) && !_FingerIconList.Contains(existingItem))
            { 

                // The Add raises CollectionChanged, which creates the macro and sets this finger
                // in the item's MacroFinger.
                _FingerIconList.Add(existingItem);
                success = true;
                    // The first successful add turns Quick Launch on, saves the setting and shows
                    // a five-second notice; later adds find it already on.
                    if (Settings.Default.QuickLaunch == false)
                    {
                        Settings.Default.QuickLaunch = true;
                        Settings.Default.Save();
                        _MainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(
                            Properties.Resources.txtQuickLaunchEnabled, DetailViewer.MessageFlags.None,
                            TimeSpan.FromSeconds(5));
                    }
                    // Records once, and saves, that the user has dragged an icon onto a finger.
                    if (Settings.Default.IsUserDragedIcon == false)
                    {
                        Settings.Default.IsUserDragedIcon = true;
                        Settings.Default.Save();
                    }
            }
            return success;
        }

        private void _FingerButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnFingerButtonClicked != null) OnFingerButtonClicked(this);
        }

        /// <summary>
        /// The sender's DataContext is the icon row's item; removing it raises a Remove change,
        /// which deletes the macro for this finger.
        /// </summary>
        private void RemoveLink_Click(object sender, RoutedEventArgs e)
        {
            if ((sender is FrameworkElement) && (sender as FrameworkElement).DataContext is ShortcutItem)
            {
                _FingerIconList.Remove((sender as FrameworkElement).DataContext as ShortcutItem);
                SetContextMenuVisibility(FingerStatus);
            }
        }

        /// <summary>
        /// For an enrolled finger, removing the last enrollment first asks for confirmation, and
        /// only an explicit false dialog result cancels; otherwise setting Unenrolled runs the
        /// status callback, which deletes the macros and the enrollment.
        /// </summary>
        private void UnEnroll_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (FingerStatus == FingerStatus.FingerEnrolled)
            {
                int enrollmentCount = Enrollment.GetEnrollmentCount();
                bool proceed = true;
                if (enrollmentCount == 1)
                {
                    var warningDeleteLastDialog = new Dialogs.WarningDeleteLast();
                    warningDeleteLastDialog.ShowDialog();
                    if (warningDeleteLastDialog.DialogResult == false)
                        proceed = false;
                }
                if (proceed)
                    FingerStatus = FingerStatus.FingerUnenrolled;
            }
            else if (FingerStatus == FingerStatus.FingerUnenrolled)
            {
                // Remove all icons when in unenrolled state and deleting an unenrolled finger
                // (this state exists when changing the quicklaunch icon).
                int i = _FingerIconList.Count;
                // Removes items one at a time from the end, so each raises a Remove change and its
                // macro is deleted, which a single Clear would not do.
                for (int j = i - 1; j >= 0; j--)
                {
                    _FingerIconList.RemoveAt(j);
                }
            }
        }

        /// <summary>
        /// Shown for five seconds when a drop would put an Action item together with other icons.
        /// </summary>
        internal void ShowActionItemsSoloError()
        {
            _MainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(
              Properties.Resources.txtActionItemsSolo, DetailViewer.MessageFlags.None, TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Shown for ten seconds when the finger already holds the maximum number of shortcuts.
        /// </summary>
        internal void ShowTooManyIconsError()
        {
            _MainWindow._QuickLaunchEnrollment._DetailViewer.ShowMessage(
                    Properties.Resources.txtPleaseRemoveShortcutFromFinger, DetailViewer.MessageFlags.None, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Moves a dragged icon from srcfinger to this finger. A drop on the same finger does
        /// nothing; otherwise the icon is added here first and removed from the source only if the
        /// add succeeded, so a rejected move leaves the source unchanged. Each side's collection
        /// handler then creates the new macro and deletes the old one.
        /// </summary>
        internal void MoveIcon(FingerControl srcfinger, ShortcutItem draggedItem)
        {
            ShortcutItem masterItem =  GetActualShortcutItem(draggedItem);
            //Move icons between fingers, without deleting the icon itself.
            if (srcfinger != this)
            {
                if (AddIcon(masterItem))
                {
                    srcfinger._FingerIconList.Remove(masterItem);
                }
            }
        }
        private void _FingerButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (OnFingerButtonClicked != null) OnFingerButtonClicked(this);
        }

        /// <summary>
        /// Hands the pressed icon button to the quick-launch enrollment view to handle.
        /// </summary>
        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _MainWindow._QuickLaunchEnrollment.HandleImageButtonClicked(sender);
        }

        /// <summary>
        /// Deletes each icon's macro and clears this finger's flag before clearing the list,
        /// because Clear raises a reset that the collection handler does not act on.
        /// </summary>
        private void RemoveAllLink_Click(object sender, RoutedEventArgs e)
        {
            foreach (ShortcutItem icon in _FingerIconList)
            {
                ShortcutItem.TrueAPI.DeleteMacro(FingerType, icon.Uri);
                icon.MacroFinger &= ~FingerType;
            }
            _FingerIconList.Clear();
        }
        #endregion
    }
}
