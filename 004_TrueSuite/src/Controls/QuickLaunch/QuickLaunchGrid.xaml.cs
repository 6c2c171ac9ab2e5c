/*
 * Backs a WPF list of shortcut items. It fills the list from the main window's collection view and
 * opens a row's address with the shell when its image is clicked or double-clicked. Per-row
 * buttons edit, print or hide an item. Hiding and removing both delete the item and then fire the
 * shortcut database event; hiding asks first and also raises OnItemDeleted. Left and Right keys
 * move focus between a row's Edit, Delete and Print buttons, tracked in focusedColumnIndex: hiding
 * and Up/Down reset it, and Tab sets it to Edit. Import and export wrap a file dialog and a
 * passphrase dialog around the profile-management singleton and report the outcome in a message
 * box, right-to-left for Arabic or Hebrew and titled by the biometricless setting.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using TrueSuite.Data;
using TrueSuite.Dialogs;
using TrueSuite.Util;
using System.Globalization;

namespace TrueSuite.Controls.QuickLaunch
{
    /// <summary>
    /// Display/Manage the quicklaunch page
    /// </summary>
    public partial class QuickLaunchGrid : UserControl
    {
        private string _TitleNameForSort = String.Empty;
        /// <summary>
        /// Main window captured in the constructor. It is null when the application's main window
        /// is not a MainWindow, and then the list-loaded subscription is skipped. The add, import
        /// and export handlers call into it for list refresh, card update and authentication.
        /// </summary>
        private MainWindow _MainWindow;
        private ListSortDirection _ListSortDirection;

        /// <summary>
        /// The values double as child indexes into a row's GridViewRowPresenter: Edit is child 5,
        /// Delete child 6 and Print child 7. The keyboard handler steps through them with ++ and
        /// --, so the three must stay consecutive. Invalid marks that no button cell has keyboard
        /// focus.
        /// </summary>
        public enum ColumnIndex
        {
            Invalid = -1,
            Edit = 5,
            Delete, 
            Print,
        }

        /// <summary>
        /// Button cell the arrow keys last moved to. It starts as Invalid, so the first Left or
        /// Right lands on Edit.
        /// </summary>
        private ColumnIndex focusedColumnIndex = ColumnIndex.Invalid;
        
        /// <summary>
        /// Event handler for a selected listviewitem being changed
        /// </summary>
        public delegate void SelectedItemChanged(object newItem);
        /// <summary>
        /// Raised with the list's current selection on each selection change, and again just before
        /// the edit dialog opens.
        /// </summary>
        public event SelectedItemChanged OnSelectedItemChanged;

        /// <summary>
        /// Event handler for ListView item being deleted.
        /// </summary>
        public delegate void ItemDeleted();
        /// <summary>
        /// Raised only after a hide is confirmed and the item deleted; the remove handler does not
        /// raise it.
        /// </summary>
        public event ItemDeleted OnItemDeleted;

        public delegate void FilterChangedEvent(ShortcutKind? newKind);
        public event FilterChangedEvent OnFilterChanged;


        private bool firstTime = true;

        /// <summary>
        /// Simple contructor
        /// </summary>
        public QuickLaunchGrid()
        {
            InitializeComponent();

            // Subscribes before any list is loaded, so ItemsSource gets set whenever the main
            // window publishes its collection view.
            _MainWindow = Application.Current.MainWindow as MainWindow;
            if (_MainWindow != null)
            {
                _MainWindow.OnQuickLaunchListLoaded += new MainWindow.QuickLaunchListLoaded(_MainWindow_OnQuickLaunchListLoaded);
            }

            _ListView.SelectionChanged += new SelectionChangedEventHandler(_ListView_SelectionChanged);
        }

        /// <summary>
        /// Remove a quick launch item.
        /// </summary>
        private void _RemoveItems_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the selected row only; with nothing selected it does nothing. Unlike hiding,
            // it deletes without asking and raises no OnItemDeleted.
            ShortcutItem shortcut = _ListView.SelectedItem as ShortcutItem;
            if (shortcut != null)
            {
                shortcut.Delete();
                // Notify the database layer after the delete; the arguments (shortcut event, 0) are
                // the same at every delete site in this class.
                BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
            }
        }

        /// <summary>
        /// Add a quicklaunch item
        /// </summary>
        private void _AddItems_Click(object sender, RoutedEventArgs e)
        {
            AddWebsite dialog = new AddWebsite();

            // HasValue is tested rather than the value, so the list is refreshed whenever the
            // dialog returns a result, true or false.
            if (dialog.ShowDialog().HasValue)
            {
                _MainWindow.UpdateQuickLaunchList();
            }
        }

        /// <summary>
        /// When changing an item in the listview, pop any inline editors for the controls visible.
        /// </summary>
        private void _ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Forwards the new selection to subscribers; the value is null when the selection is
            // cleared.
            if (OnSelectedItemChanged != null)
                OnSelectedItemChanged(_ListView.SelectedItem);
        }

        /// <summary>
        /// Callback for the QuickLaunchList being loaded
        /// </summary>
        private void _MainWindow_OnQuickLaunchListLoaded(CollectionViewSource QuickLaunchList)
        {
            // Binding to the View means sorting and filtering applied to that CollectionViewSource
            // show up in this list without further code here.
            _ListView.ItemsSource = QuickLaunchList.View;
        }        

        public void ReSortListView()
        {
        }

        /// <summary>
        /// Mouse-up and Click handlers route to one shared Handle method per action, so both paths
        /// behave the same.
        /// </summary>
        private void Print_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HandlePrintClicked(sender);
        }

        private void Print_click(object sender, RoutedEventArgs e)
        {
            HandlePrintClicked(sender);
        }

        /// <summary>
        /// Common code for handling for both PreviewMouseDown & click
        /// </summary>
        private void HandlePrintClicked(object sender)
        {
            // Prints only a selected item that has an identity card; the clicked button takes
            // focus in every case.
            ShortcutItem shortcut = _ListView.SelectedItem as ShortcutItem;
            if (shortcut != null && shortcut.HasIdentityCard)
            {
                shortcut.Print();
            }
            (sender as Button).Focus();
        }
        private void Hide_click(object sender, RoutedEventArgs e)
        {
            HandleHideClicked(sender);
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HandleImageButtonClicked(sender);
        }
        private void Hide_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HandleHideClicked(sender);
        }

        private void Edit_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HandleEditClicked(sender);
        }

        /// <summary>
        /// Common code for handling for both PreviewMouseDown & click
        /// </summary>
        private void HandleImageButtonClicked(object sender)
        {
            // The row's item comes from the button's DataContext, not from the list selection, so
            // clicking a row's image works even when that row is not selected.
            Button button = sender as Button;
            if (button != null && button.DataContext is ShortcutItem)
            {
                ShortcutItem shortcut = button.DataContext as ShortcutItem;
                try
                {
                    // Action, Application and Folder items are never launched here; every other
                    // kind is handed to Process.Start, which lets the shell open the address.
                    if (shortcut.Kind != ShortcutKind.Action && shortcut.Kind != ShortcutKind.Application && shortcut.Kind != ShortcutKind.Folder)
                    {
                        // Items with an identity card open their login address; others open their
                        // plain address.
                        if (shortcut.HasIdentityCard)
                        {
                            Process.Start(shortcut.LoginUriString);
                        }
                        else
                        {
                            Process.Start(shortcut.UriString);
                        }
                    }
                }
                catch (System.ComponentModel.Win32Exception Exception)
                {

                    // Only a Win32Exception, which Process.Start throws when the shell cannot open
                    // the address, is caught. It is logged and the user is told to set a default
                    // browser.
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, String.Format("{0} in launching browser", Exception.ToString()));

                    // Reduces the UI culture to its neutral language. A neutral culture such as ar
                    // keeps its own name, and a specific one such as he-IL uses its parent, he.
                    string CurrentCulture = (CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name);
                    // Arabic and Hebrew get a right-aligned, right-to-left message box. In every
                    // branch the title is AppPEFullName when IsBiometriclessVersion is set and
                    // AppFullName otherwise.
                    if (CurrentCulture == "ar" || CurrentCulture == "he")
                    {
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                                            Properties.Settings.Default.AppPEFullName
                                                            , MessageBoxButton.OK, MessageBoxImage.Error,
                                                            MessageBoxResult.OK,
                                                            MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                                          Properties.Settings.Default.AppFullName
                                                          , MessageBoxButton.OK, MessageBoxImage.Error,
                                                          MessageBoxResult.OK,
                                                          MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                        }
                    }
                    else
                    {
                        // Other languages get the default left-to-right layout, with the same
                        // title choice.
                        if (Properties.Settings.Default.IsBiometriclessVersion)
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                                            Properties.Settings.Default.AppPEFullName
                                                            , MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                                            Properties.Settings.Default.AppFullName
                                                            , MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }

                }

            }
        }
        private void HandleEditClicked(object sender)
        {
            // The edited item is the clicked row's DataContext, while the event raised first
            // carries the list's selection, which can be a different row.
            ShortcutItem shortcut = (sender as FrameworkElement).DataContext as ShortcutItem;
            if (shortcut != null)
            {
                if (OnSelectedItemChanged != null)
                    OnSelectedItemChanged(_ListView.SelectedItem);

                //Edit the item...
                ShortcutItemDetail dialog = new ShortcutItemDetail();
                dialog.DataContext = (sender as FrameworkElement).DataContext;
                // Modal: the handler returns only after the detail dialog closes. The dialog's
                // DataContext is the same item object the row shows.
                dialog.ShowDialog();
            }
        }

        private void HideOrDelete_Loaded(object sender, RoutedEventArgs e){
            // Collapses the hide/delete button on load for Application, Action and Folder items,
            // the same kinds that image clicks never launch; other kinds keep it visible.
            if((sender as FrameworkElement).DataContext is ShortcutItem){
                ShortcutItem shortcut = (sender as FrameworkElement).DataContext as ShortcutItem;
                if (shortcut.Kind == ShortcutKind.Application || shortcut.Kind == ShortcutKind.Action || shortcut.Kind == ShortcutKind.Folder)
                {
                    (sender as Button).Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Common code for handling for both PreviewMouseDown & click
        /// </summary>
        private void HandleHideClicked(object sender)
        {
            ShortcutItem shortcut = (sender as FrameworkElement).DataContext as ShortcutItem;
            if (shortcut != null)
            {
                // Same language reduction as in the launch handler: Arabic and Hebrew get
                // right-to-left confirmation boxes, and the title follows IsBiometriclessVersion.
                // Answering No leaves the item untouched.
                string CurrentCulture = (System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture ? System.Globalization.CultureInfo.CurrentUICulture.Name : System.Globalization.CultureInfo.CurrentUICulture.Parent.Name);
                if( CurrentCulture == "ar" || CurrentCulture == "he")
                {
                    if (Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        if (MessageBox.Show(Properties.Resources.txtConfirmHide, Properties.Settings.Default.AppPEFullName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                                MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) == MessageBoxResult.Yes)
                        {
                            // On a confirmed hide, the handler deletes the item, notifies the
                            // database layer, tells subscribers, then resets the keyboard column
                            // so the next Left or Right starts from Edit. The four branches differ
                            // only in the message box shown.
                            shortcut.Delete();
                            BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);

                            if (OnItemDeleted != null)
                                OnItemDeleted();

                            this.focusedColumnIndex = ColumnIndex.Invalid;
                        }
                    }
                    else
                    {
                        if (MessageBox.Show(Properties.Resources.txtConfirmHide, Properties.Settings.Default.AppFullName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                               MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) == MessageBoxResult.Yes)
                        {
                            shortcut.Delete();
                            BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);

                            if (OnItemDeleted != null)
                                OnItemDeleted();

                            this.focusedColumnIndex = ColumnIndex.Invalid;
                        }
                    }
                }
                else
                {
                    if (Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        if (MessageBox.Show(Properties.Resources.txtConfirmHide, Properties.Settings.Default.AppPEFullName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            shortcut.Delete();
                            BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);

                            if (OnItemDeleted != null)
                                OnItemDeleted();

                            this.focusedColumnIndex = ColumnIndex.Invalid;
                        }
                    }
                    else
                    {
                        if (MessageBox.Show(Properties.Resources.txtConfirmHide, Properties.Settings.Default.AppFullName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            shortcut.Delete();
                            BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);

                            if (OnItemDeleted != null)
                                OnItemDeleted();

                            this.focusedColumnIndex = ColumnIndex.Invalid;
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Find the first child control of the desired type.
        /// </summary>
        private static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Depth-first, pre-order search: each child is tested before its own subtree, so the
            // first match in visual-tree order wins. obj itself is never tested, and null is
            // returned when no descendant matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void _ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click whose original source is an Image launches anything; the item
            // launched is the list's selected item.
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;

            if (originalSource != null && originalSource is Image)
            {
                ShortcutItem shortcut = _ListView.SelectedItem as ShortcutItem;
                if (shortcut != null)
                {
                    try
                    {
                        // Same launch rules and failure handling as the row image button.
                        if (shortcut.Kind != ShortcutKind.Action && shortcut.Kind != ShortcutKind.Application && shortcut.Kind != ShortcutKind.Folder)
                        {
                            if (shortcut.HasIdentityCard)
                            {
                                Process.Start(shortcut.LoginUriString);
                            }
                            else
                            {
                                Process.Start(shortcut.UriString);
                            }
                        }
                    }
                    catch (System.ComponentModel.Win32Exception Exception)
                    {

                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, String.Format("{0} in launching browser", Exception.ToString()));

                        string CurrentCulture = (CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name);
                        if (CurrentCulture == "ar" || CurrentCulture == "he")
                        {
                            if (Properties.Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                                                Properties.Settings.Default.AppPEFullName
                                                                , MessageBoxButton.OK, MessageBoxImage.Error,
                                                                MessageBoxResult.OK,
                                                                MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                            }
                            else
                            {
                                System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                                              Properties.Settings.Default.AppFullName
                                                              , MessageBoxButton.OK, MessageBoxImage.Error,
                                                              MessageBoxResult.OK,
                                                              MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);

                            }

                        }
                        else
                        {
                            if (Properties.Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                                                Properties.Settings.Default.AppPEFullName
                                                                , MessageBoxButton.OK, MessageBoxImage.Error);

                            }
                            else
                            {
                                System.Windows.MessageBox.Show(Properties.Resources.txtSetDefaultBrowserWarning,
                                                               Properties.Settings.Default.AppFullName  
                                                               , MessageBoxButton.OK, MessageBoxImage.Error);

                            }

                        }


                    }

                }
            }
        }

        private void _ListView_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Left and Right set processing and move focus; Tab, Up and Down only update the
            // tracked column.
            bool processing = false;

            if (e.Key.Equals(Key.Left))
            {
                processing = true;

                // Left wraps from Edit to Print and otherwise steps back, for example from Print
                // (7) to Delete (6). From Invalid it starts at Edit.
                if (focusedColumnIndex == ColumnIndex.Edit)
                {
                    focusedColumnIndex = ColumnIndex.Print;
                }
                else if (focusedColumnIndex == ColumnIndex.Invalid)
                {
                    focusedColumnIndex = ColumnIndex.Edit;
                }
                else
                {
                    focusedColumnIndex--;
                }
            }

            else if (e.Key.Equals(Key.Right))
            {
                processing = true;

                // Right wraps from Print to Edit and otherwise steps forward, for example from
                // Edit (5) to Delete (6). From Invalid it also starts at Edit.
                if (focusedColumnIndex == ColumnIndex.Print)
                {
                    focusedColumnIndex = ColumnIndex.Edit;
                }
                else if (focusedColumnIndex == ColumnIndex.Invalid)
                {
                    focusedColumnIndex = ColumnIndex.Edit;
                }
                else
                {
                    focusedColumnIndex++;
                }
            }
            else if (e.Key.Equals(Key.Tab))
            {
                // Tab sets Edit as the target without moving focus; the next Left from here wraps
                // to Print.
                focusedColumnIndex = ColumnIndex.Edit;

            }
            else if (e.Key.Equals(Key.Up) || e.Key.Equals(Key.Down))
            {
                // Moving to another row clears the column, so the next Left or Right starts again
                // at Edit.
                focusedColumnIndex=ColumnIndex.Invalid;
            }


            if (processing) 
            {

                //first get the selected ListViewItem - basically the row you clicked on.
                ListViewItem lvi = (ListViewItem)_ListView.ItemContainerGenerator.ContainerFromItem(_ListView.SelectedItem);

                // ContainerFromItem gives null when nothing is selected or the row's container has
                // not been generated. Then no focus moves, though the tracked column has already
                // changed.
                if (lvi != null)
                {
                    try
                    {
                        //now find the GridViewRowPresenter so we can get the corrent column that you clicked on.
                        GridViewRowPresenter viewRowPresenter = FindVisualChild<GridViewRowPresenter>(lvi);

                        // The enum value is the cell's child index; for example, Delete asks for
                        // child 6 of the row presenter.
                        DependencyObject columnDependencyObject = VisualTreeHelper.GetChild(viewRowPresenter, (int)focusedColumnIndex);

                        if (columnDependencyObject != null)
                        {
                            // Focus goes to the first Button found inside that cell, searching
                            // depth-first.
                            Button columnButton = FindVisualChild<Button>(columnDependencyObject);
                            if (columnButton != null)
                            {
                                columnButton.Focus();
                            }
                        }

                    }
                    catch (Exception)
                    { //outofbounds probably - no need to do anything.
                    }
                }
            }
        }
        private void _Import_Click(object sender, RoutedEventArgs e)
        {
            //Get the ImportPassword from User   
            //Get Import File path from User                     
            try
            {
                // Import picks the file first, then asks for the passphrase and what to replace;
                // cancelling either dialog ends with no import. Any exception anywhere in the
                // import is caught and ignored, so the user sees no message for it.
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Filter = Properties.Resources.txtExportFilter;
                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                // The suggested file name is the lower-cased Windows user name, and .tsd is
                // appended when the user types no extension.
                dlg.FileName = Environment.UserName.ToLower();
                dlg.AddExtension = true;
                dlg.DefaultExt = ".tsd";

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    EnterPassPhrase PassPhraseDlg = new EnterPassPhrase();

                    if (PassPhraseDlg.ShowDialog() == true)
                    {
                        // Each ticked box adds one flag. Ticking both passes ImportUserShortCuts |
                        // ImportUserProfile, and ticking neither passes 0.
                        int ImportFlags = 0;
                        int LastImportResult = 0;
                        if (PassPhraseDlg._ReplaceExistingWebsitesChk.IsChecked == true)
                        {
                            ImportFlags |= (int)ProfileManagement.ImportFlags.ImportUserShortCuts;
                        }
                        if (PassPhraseDlg._ReplaceExistingProfileChk.IsChecked == true)
                        {
                            ImportFlags |= (int)ProfileManagement.ImportFlags.ImportUserProfile ;
                        }
                        // Returns a status that picks the message and fills LastImportResult with
                        // bits telling what was actually imported.
                        ProfileManagement.UserProfileStatus OperationResult = ProfileManagement.CProfileManagement.GetInstance().ImportUserProfile(PassPhraseDlg._PasswordBox.Password, dlg.FileName, ImportFlags, out LastImportResult);
                        String OperationMsg = "";
                        // On success a second line is added, chosen by whether a sensor is
                        // connected. CRC and passphrase failures get their own text, and every
                        // other status gets the generic import error.
                        if (OperationResult == ProfileManagement.UserProfileStatus.Success)
                        {
                               if (MainWindow._sensorConnected)
                                {
                                OperationMsg = Properties.Resources.txtImportSuccess + '\n' + Properties.Resources.txtImportSuccessWarning;
                               }
                               else
                               {
                                OperationMsg = Properties.Resources.txtImportSuccess + '\n' + Properties.Resources.txtImportSuccessWarningForBiometricless;
                               }
                        }
                        else if (ProfileManagement.UserProfileStatus.ImportCRCCheckError == OperationResult)
                        {
                            OperationMsg = Properties.Resources.txtImportCRCCheckError;
                        }
                        else if (ProfileManagement.UserProfileStatus.ImportPasswordError == OperationResult)
                        {
                            OperationMsg = Properties.Resources.txtImportInvalidPassPhraseError;
                        }
                        else
                        {
                            OperationMsg = Properties.Resources.txtImportError;
                        }
                        
                        // Shown with the WinForms MessageBox, using the same Arabic/Hebrew
                        // right-to-left and title rules as the WPF boxes above.
                        string CurrentCulture = (CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name);
                        if (CurrentCulture == "ar" || CurrentCulture == "he")
                        {
                            if (Properties.Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.Forms.MessageBox.Show(OperationMsg,
                                                                Properties.Settings.Default.AppPEFullName
                                                                , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information,
                                                                System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                                System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);

                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(OperationMsg,
                                                                 Properties.Settings.Default.AppFullName
                                                                 , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information,
                                                                 System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                                 System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);
                            }
                        }
                        else
                        {
                            if (Properties.Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.Forms.MessageBox.Show(OperationMsg,
                                                                       Properties.Settings.Default.AppPEFullName
                                                                        , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(OperationMsg,
                                                                      Properties.Settings.Default.AppFullName
                                                                       , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                            }

                        }
                        // The refreshes run only after a successful import, and only after the
                        // user has dismissed the result message.
                        if (OperationResult == ProfileManagement.UserProfileStatus.Success)
                        {
                            // Bit 0 means a profile was imported, bit 1 a folder and bit 2 a
                            // policy. For example, LastImportResult 5 gives 1, 0, 1: the card is
                            // updated, the shortcut list is reloaded and the database event fires.
                            int ProfileImported = (LastImportResult & 0x01);
                            int FolderImported = (LastImportResult & 0x02) >> 1;
                            int PolicyImported = (LastImportResult & 0x04) >> 2;
                            if (1 == ProfileImported)
                            {
                                _MainWindow.UpdateHCard();
                            }

                            if (1 == FolderImported || 1 == PolicyImported)
                            {
                                _MainWindow.QuickLaunchList.Enrollment_OnShortcutListChanged();

                                BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

        }
        private void _Export_Click(object sender, RoutedEventArgs e)
        {
            // Any exception during export is caught and ignored, without a message.
            try
            {
                //Get the PassWord from User
                //Get Export File path from User                     
 
                CreatePassPhrase dlg = new CreatePassPhrase();

                // Export asks for the new passphrase first, then the target file; cancelling
                // either dialog ends with nothing written.
                if (dlg.ShowDialog() == true)  
                {
                    //This section shows the save file dialog.
                    System.Windows.Forms.SaveFileDialog ldlg = new System.Windows.Forms.SaveFileDialog();
                    ldlg.Filter = Properties.Resources.txtExportFilter;
                    ldlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    ldlg.FileName = Environment.UserName.ToLower();
                    ldlg.AddExtension = true;
                    ldlg.DefaultExt = ".tsd";

                    // Because of the &&, authentication is requested only after a file is chosen.
                    // If it fails, no export runs and no message is shown.
                    if (ldlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && _MainWindow.TrueAPI.GetAuthentication())
                    {
                        String OperationMsg = "";
                        // On success a second line is added, chosen by the sensor connection; any
                        // other status shows the export error.
                        if (ProfileManagement.UserProfileStatus.Success == ProfileManagement.CProfileManagement.GetInstance().ExportUserProfile(dlg._PasswordBox.Password, ldlg.FileName))
                        {
                            if (MainWindow._sensorConnected)
                                {
                                    OperationMsg = Properties.Resources.txtExportSuccess + '\n' + Properties.Resources.txtExportSuccessWarning;
                               }
                            else
                               {
                                    OperationMsg = Properties.Resources.txtExportSuccess + '\n' + Properties.Resources.txtExportSuccessWarningForBiometricless;
                                }
                        }
                        else
                        {
                            OperationMsg = Properties.Resources.txtExportError;
                        }
                       
                        // Same culture and title rules as the import result box.
                        string CurrentCulture = (CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name);
                        if (CurrentCulture == "ar" || CurrentCulture == "he")
                        {
                            if (Properties.Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.Forms.MessageBox.Show(OperationMsg,
                                                               Properties.Settings.Default.AppPEFullName
                                                               , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information,
                                                               System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                               System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading);

                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(OperationMsg,
                                                               Properties.Settings.Default.AppFullName
                                                               , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information,
                                                               System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                               System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading); 

                            }
                        
                           }
                         else
                           {
                            if (Properties.Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.Forms.MessageBox.Show(OperationMsg,
                                                                        Properties.Settings.Default.AppPEFullName
                                                                         , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(OperationMsg,
                                                                        Properties.Settings.Default.AppFullName
                                                                         , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                            }
                         
                           }
                   }

                }
            }
            catch (System.Exception)
            {
            }

        }

        private void _ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Make the first column fill whatever width the fixed second column leaves. The result
            // is kept at zero or more, since a negative width would throw.
            _FirstColumn.Width = Math.Max(0, _ListView.ActualWidth - _SecondColumn.ActualWidth);
        }

    }
}
