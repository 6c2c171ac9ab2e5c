/*
 * Edits one quick-launch shortcut in a dialog: its category, its thumbnail, its saved login cards
 * (username and password), and its website-logon, verified-prompt and bypass flags. The Loaded
 * handler takes the item from DataContext, SetupUI fills the controls, and later handlers keep
 * card edits in the dialog's own fields: per-card passwords, cards to delete, the chosen default
 * card and a new image path. The save handler writes these to the item in a fixed order. When the
 * default card also belongs to other shortcuts of the same website, it repeats most of those
 * writes on them. Showing a stored password first needs TrueAPI.GetAuthentication to return true,
 * and Cancel discards every pending edit.
 */
namespace TrueSuite.Dialogs
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using TrueSuite.Util;
    using System.Web;
    using System.Globalization;

    using System.Windows.Forms;
    using TrueSuite.Properties;


    /// <summary>
    /// ShortcutItemDetail
    /// </summary>
    public partial class ShortcutItemDetail : DialogBase
    {
        /// <summary>
        /// main window of application
        /// </summary>
        private MainWindow _MainWindow;

        /// <summary>
        /// password update flag
        /// </summary>
        private bool _PasswordTextBoxUpdated;

        /// <summary>
        /// thumbnail path
        /// </summary>
        private string _thumbnailImage;

        /// <summary>
        /// flag to indicate that all card has been deleted.
        /// </summary>
        private bool _AllDeleted;

        /// <summary>
        /// delete card list
        /// </summary>
        private List<int> _cardToDeleteList = new List<int>();

        /// <summary>
        /// card-password pair
        /// </summary>
        private IDictionary<int, string> _cardPasswordMap = new Dictionary<int, string>();

        /// <summary>
        /// shortcutItem was selected
        /// </summary>
        private Data.ShortcutItem _selectedItem;

        /// <summary>
        /// default login card ID
        /// </summary>
        private int _defaultCardId = -1;

        /// <summary>
        /// last edited card ID
        /// </summary>
        private int _lastCardId = -1;

        /// <summary>
        /// whether the uri is in the WhiteList
        /// </summary>
        private bool _isOTPUri = true;

        /// <summary>
        /// Initializes a new instance of the ShortcutItemDetail class.
        /// </summary>
        public ShortcutItemDetail()
        {
            // InitializeComponent has to run before any named control is touched. The main window
            // is fetched with an "as" cast, so it is null if the application's main window is some
            // other type. The save, reveal and delete handlers all go through it for TrueAPI and
            // QuickLaunchList.
            this.InitializeComponent();
            this._MainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            // Setup waits for Loaded because the shortcut is only read from DataContext there.
            // Until then _selectedItem is null, and any handler that reads it would hit a null
            // reference.
            this.Loaded += ShortcutItemDetail_Loaded;
        }

        /// <summary>
        /// Loaded, the main thing is to initialize SetupUI
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void ShortcutItemDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // When DataContext is not a ShortcutItem, nothing below runs: _selectedItem stays null
            // and the controls keep their XAML defaults.
            if (this.DataContext is Data.ShortcutItem)
            {
                this._selectedItem = this.DataContext as Data.ShortcutItem;
                this.Title = this._selectedItem.Title;
                // SetupUI must run before the visibility tests further down. It decides whether
                // _CheckDefaultAccount is visible, and that decides whether the default-login
                // column is removed from the grid.
                this.SetupUI();
                // These locals only carry each checkbox state from the stored flag into the
                // control. Save reads the controls again rather than these values.
                bool webSiteLogonIsChecked = false;
                bool EVIPSitchChecked = false;
                bool bypassCheckIsChecked = false;

                // The verified-prompt checkbox, its text block and its link stay usable only when
                // an OTP type is configured and OTPSearchURL finds the login address. Both other
                // cases hide the same three controls and clear _isOTPUri.
                if (Data.TrueAPI.OTPType != Data.TrueAPI.UseOTPType.None)
                {
                    // firstTime is a static flag on QuickLaunchDock and is shared by every dialog.
                    // The whitelist JSON next to the entry assembly is therefore read only by the
                    // first caller that gets here, and later dialogs skip the read and search
                    // whatever OTPReadJsonFile loaded then.
                    if (Controls.QuickLaunch.QuickLaunchDock.firstTime)
                    {
                        Util.BioLayConvert.OTPReadJsonFile(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "WhiteListExample.json"));
                        Controls.QuickLaunch.QuickLaunchDock.firstTime = false;
                    }
                    if (!Util.BioLayConvert.OTPSearchURL(this._selectedItem.LoginUriString))
                    {
                        // The checkbox is Hidden rather than Collapsed, so it keeps its layout
                        // slot. Its whole grid row is removed further down because its Visibility
                        // is no longer Visible.
                        _EnaleVIPProtection.IsEnabled = false;
                        _EnaleVIPProtection.Visibility = Visibility.Hidden;
                        _VIPTextBlock.IsEnabled = false;
                        _VIPTextBlock.Visibility = Visibility.Collapsed;
                        _VIPHyperlink.IsEnabled = false;

                        // This is cleared in the no-whitelist case and in the no-OTP case below,
                        // and stays true only when the address was found.
                        _isOTPUri = false;

                    }
                }
                else
                {

                    // With no OTP type configured, the address is never searched, and the same
                    // three controls are hidden as for an address missing from the whitelist.
                    _EnaleVIPProtection.IsEnabled = false;
                    _EnaleVIPProtection.Visibility = Visibility.Hidden;
                    _VIPTextBlock.IsEnabled = false;
                    _VIPTextBlock.Visibility = Visibility.Collapsed;
                    _VIPHyperlink.IsEnabled = false;

                    _isOTPUri = false;
                }

                //If it is not currently a DT installer, no option.
                if (!Properties.Settings.Default.IsDTInstaller)
                {
                    // Collapsing the bypass option also makes the code below remove its row and
                    // skip loading its state, and it makes save skip writing the bypass flag.
                    _NotRequireAuthenticationLogin.Visibility = Visibility.Collapsed;
                }

                try
                {
                    // A thumbnail that throws while being assigned is ignored. The control keeps
                    // whatever image the XAML gives it, and the user can still choose a new one
                    // with Import.
                    this._Thumbnail.Source = this._selectedItem.Thumbnail;
                }
                catch (Exception)
                {
                    // do nothing
                }
               
                // Starts from the rendered size and subtracts each column or row removed next, so
                // the dialog can be sized to what is left. Each ActualWidth or ActualHeight is
                // read before its definition is removed, while it still has a laid-out size.
                Size s = new Size(this.ActualWidth, this.ActualHeight);

                // SetupUI shows the default-account checkbox only for items with several cards, so
                // every other item loses this column. Removing the column frees its width instead
                // of leaving an empty gap.
                if (this._CheckDefaultAccount.Visibility != Visibility.Visible)
                {
                    s.Width = s.Width - this._DefaultLoginColumn.ActualWidth;
                    this._UserInfoGrid.ColumnDefinitions.Remove(this._DefaultLoginColumn);
                }

                if (this._NotRequireAuthenticationLogin.Visibility != Visibility.Visible)
                {
                    // The row height is subtracted before the row is removed, for the same reason
                    // as the column above.
                    s.Height = s.Height - this.row_NotRequireAuthenticationLogin.ActualHeight;
                    this._Property.RowDefinitions.Remove(this.row_NotRequireAuthenticationLogin);
                }

                // The verified-prompt row goes whenever Loaded hid that checkbox: no OTP type, or
                // an address missing from the whitelist.
                if (this._EnaleVIPProtection.Visibility != Visibility.Visible)
                {
                    s.Height = s.Height - this.row_EnaleVIPProtection.ActualHeight;
                    this._Property.RowDefinitions.Remove(this.row_EnaleVIPProtection);
                }

                // Only one dimension is applied, chosen by a 16:9 test. Example: 800 by 500 gives
                // 800*9/16 = 450, which is less than 500, so Height becomes 500; 800 by 400 gives
                // 450, which is not less than 400, so Width becomes 800.
                if (s.Width * 9.0 / 16.0 < s.Height)
                {
                    this.Height = s.Height;
                }
                else
                {
                    this.Width = s.Width;
                }

                // The logon box shows the inverse of the stored suppression flag, and save writes
                // it back inverted, so a checked box means authentication is not suppressed.
                webSiteLogonIsChecked = !this._selectedItem.IsAuthenticationSuppressed();
                this._WebsiteLogon.IsChecked = webSiteLogonIsChecked;

                if (this._EnaleVIPProtection.Visibility == Visibility.Visible)
                {
                    // Verified-prompt state is read only while its checkbox is shown. Save uses
                    // the same visibility test before it writes the flag back.
                    EVIPSitchChecked = !this._selectedItem.IsVIPSuppressed();
                    this._EnaleVIPProtection.IsChecked = EVIPSitchChecked;
                }

                if (this._NotRequireAuthenticationLogin.Visibility == Visibility.Visible)
                {
                    // Bypass is stored directly, not inverted, and is read only when the option
                    // survived the IsDTInstaller check above.
                    bypassCheckIsChecked = this._selectedItem.IsAuthenticationBypassed();
                    this._NotRequireAuthenticationLogin.IsChecked = bypassCheckIsChecked;
                }

                // The global WebsiteLogon setting only enables or disables the two checkboxes. The
                // checked states loaded above remain and are still written back on save.
                if (Settings.Default.WebsiteLogon)
                {
                    _WebsiteLogon.IsEnabled = true;
                    _NotRequireAuthenticationLogin.IsEnabled = true;
                }
                else
                {
                    _WebsiteLogon.IsEnabled = false;
                    _NotRequireAuthenticationLogin.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Load categories
        /// </summary>
        private void LoadFilterCombo()
        {
            // Index 0 is asked for before any item exists. A later item whose kind equals the
            // shortcut's kind overrides it as items are added.
            this._FilterCombo.SelectedIndex = 0;
            foreach (Data.ShortcutKind k in Enum.GetValues(typeof(Data.ShortcutKind)))
            {
                // Folder, Application and Action are never offered, so this dialog cannot move an
                // item into those kinds.
                if (k != Data.ShortcutKind.Folder && k != Data.ShortcutKind.Application && k != Data.ShortcutKind.Action)
                {
                    // VeriSignVIP is listed only when an OTP type is configured. Every other
                    // remaining kind is always listed.
                    if (k == Data.ShortcutKind.VeriSignVIP)
                    {
                        if (Data.TrueAPI.OTPType != Data.TrueAPI.UseOTPType.None)
                        {
                            // Labels come from the resource named "EnumCategory" plus the enum
                            // name. When that lookup gives null or empty, the bare enum name is
                            // used instead.
                            string localizedString = Properties.Resources.ResourceManager.GetString("EnumCategory" + k.ToString());
                            System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();

                            if (string.IsNullOrEmpty(localizedString))
                            {
                                item.Content = k.ToString();
                            }
                            else
                            {
                                item.Content = localizedString;
                            }

                            // Tag holds the enum value itself. Save casts the selected item's Tag
                            // back to ShortcutKind, so the label text plays no part in what is
                            // stored.
                            item.Tag = k;
                            int index = this._FilterCombo.Items.Add(item);
                            if (k == _selectedItem.Kind)
                            {
                                this._FilterCombo.SelectedIndex = index;
                            }
                        }
                    }
                    else
                    {
                        // This builds the label, tag and selection exactly as the VeriSignVIP
                        // branch above does, only without the OTP condition.
                        string localizedString = Properties.Resources.ResourceManager.GetString("EnumCategory" + k.ToString());
                        System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();

                        if (string.IsNullOrEmpty(localizedString))
                        {
                            item.Content = k.ToString();
                        }
                        else
                        {
                            item.Content = localizedString;
                        }

                        item.Tag = k;
                        int index = this._FilterCombo.Items.Add(item);
                        if (k == _selectedItem.Kind)
                        {
                            this._FilterCombo.SelectedIndex = index;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Initial UI
        /// </summary>
        private void SetupUI()
        {
            this.LoadFilterCombo();
            // The masked box starts with DefaultPassword. The real password is fetched only by the
            // reveal handlers after authentication, through RealDefaultPassword or
            // Password(cardId).
            this._PasswordBox.Password = this._selectedItem.DefaultPassword;
            // With no identity card the dialog works as a blank editor. The masked box is editable
            // and focusable, the reveal button is hidden, focus goes to the username, and the
            // default-account checkbox is collapsed.
            if (!this._selectedItem.HasIdentityCard)
            {
                this._PasswordTextBox.Visibility = Visibility.Hidden;
                this._PasswordBox.Visibility = Visibility.Visible;
                this._PasswordBox.IsEnabled = true;
                this._PasswordBox.Focusable = true;
                this._RevealPassword.Visibility = Visibility.Hidden;

                HelperFunctions.FocusElement(this._UserNameTextBox);

                this._CheckDefaultAccount.Visibility = Visibility.Collapsed;
            }
            else
            {
                // With at least one card, focus starts on the reveal button and the single
                // username text box is shown. The combo replaces the text box only when
                // HasMultipleCards is true.
                HelperFunctions.FocusElement(this._RevealPassword);
                this._CheckDefaultAccount.Visibility = Visibility.Collapsed;

                this._UserNameTextBox.Visibility = Visibility.Visible;
                this._UserNameCombo.Visibility = Visibility.Hidden;
                
                // Only here do the delete-card button and the default-account checkbox become
                // visible, so Loaded keeps the default column only for items with several cards.
                if (this._selectedItem.HasMultipleCards())
                {
                    
                    this._UserNameTextBox.Visibility = Visibility.Hidden;
                    this._UserNameCombo.Visibility = Visibility.Visible;

                    
                    this._DeleteCard.Visibility = Visibility.Visible;
                    this._CheckDefaultAccount.Visibility = Visibility.Visible;

                    this._UserNameCombo.Items.Clear();

                    // Each combo item tags its card ID and shows that card's username.
                    // _defaultCardId stays -1 unless a listed ID equals DefaultCardRefNum, in
                    // which case that card is also preselected. Save changes the default only when
                    // _defaultCardId is not -1.
                    foreach (int cardId in this._selectedItem.CardIDs)
                    {
                        System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                        item.Tag = cardId;
                        item.Content = this._selectedItem.Username(cardId);
                        if (this._selectedItem.DefaultCardRefNum == cardId)
                        {
                            this._defaultCardId = this._selectedItem.DefaultCardRefNum;
                        }
                        int index = this._UserNameCombo.Items.Add(item);
                        if (this._selectedItem.DefaultCardRefNum == cardId)
                        {
                            this._UserNameCombo.SelectedIndex = index;
                        }
                    }
                }

            }

            if (!this._selectedItem.HasIdentityCard)
            {
                // An item without a card gets the delete-card tooltip here. The delete handler
                // restores the same tooltip after it clears a single username.
                this._DeleteCard.ToolTip = Properties.Resources.txtDeleteCardToolTip;
            }
        }

        /// <summary>
        /// Cancel button clicked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing here writes nothing. Pending passwords, queued card deletions, a new default
            // card and a chosen image reach the item only in the save handler.
            System.Windows.Controls.Button sendr = sender as System.Windows.Controls.Button;
            this.Close();
        }

        /// <summary>
        /// Reveal password
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments.</param>
        private void RevealPassword_Click(object sender, RoutedEventArgs e)
        {
            // Single-card items toggle between the masked box and the plain text box. Showing
            // plain text needs GetAuthentication to return true; if it returns false, nothing
            // changes.
            if (!this._selectedItem.HasMultipleCards())
            {
                if (this._PasswordTextBox.Visibility == Visibility.Visible)
                {
                    this._PasswordTextBox.Visibility = Visibility.Hidden;
                    this._PasswordBox.Visibility = Visibility.Visible;
                    // Hiding copies the plain text back into the masked box. An edit made while it
                    // was revealed is therefore what save later reads from PasswordBox.Password.
                    this._PasswordBox.Password = this._PasswordTextBox.Text;
                    this._RevealPassword.ToolTip = Properties.Resources.txtEditPassword;
                }
                else
                {
                    if (this._MainWindow.TrueAPI.GetAuthentication())
                    {
                        // _PasswordTextBoxUpdated records that the real password was shown. When
                        // the masked box is disabled, save uses it to choose between storing
                        // PasswordBox.Password and passing null as the password.
                        this._PasswordTextBoxUpdated = true;
                        this._PasswordTextBox.Text = this._selectedItem.RealDefaultPassword;
                        this._PasswordTextBox.Visibility = Visibility.Visible;
                        this._PasswordBox.Visibility = Visibility.Hidden;
                        HelperFunctions.FocusElement(_PasswordTextBox);
                        // The caret goes to the end of the revealed text, so typing appends to it.
                        this._PasswordTextBox.SelectionStart = this._PasswordTextBox.Text.Length;
                        this._RevealPassword.ToolTip = Properties.Resources.txtHidePassword;
                    }
                }
            }
            else
            {
                // For multi-card items, the revealed text is not copied into the masked box. It is
                // kept in _cardPasswordMap under the shown card, and save later applies every
                // entry with UpdatePassword.
                if (this._PasswordTextBox.Visibility == Visibility.Visible)
                {
                    this._PasswordTextBox.Visibility = Visibility.Hidden;
                    this._PasswordBox.Visibility = Visibility.Visible;
                    this._RevealPassword.ToolTip = Properties.Resources.txtEditPassword;

                    // update password
                    try
                    {
                        // _lastCardId stays -1 until deleting cards leaves only one. Before that,
                        // the key is the combo's selected card; after it, the key is the remaining
                        // card, since the combo is then hidden. Remove followed by Add replaces an
                        // older pending entry. If nothing is selected, the cast throws and the
                        // catch leaves the map unchanged.
                        if (this._lastCardId == -1)
                        {
                            if (this._cardPasswordMap.ContainsKey((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag))
                            {
                                this._cardPasswordMap.Remove((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag);
                            }
                            this._cardPasswordMap.Add((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag, this._PasswordTextBox.Text);
                        }
                        else
                        {
                            if (this._cardPasswordMap.ContainsKey(this._lastCardId))
                            {
                                this._cardPasswordMap.Remove(this._lastCardId);
                            }
                            this._cardPasswordMap.Add(this._lastCardId, this._PasswordTextBox.Text);
                        }
                    }
                    catch
                    {
                        //do nothing
                    }
                }
                else
                {
                    // Revealing prefers a pending edit in _cardPasswordMap over the stored
                    // Password(cardId), so a password changed earlier in this dialog reappears as
                    // edited. Example: card 12 is edited to "abc" and hidden; revealing card 12
                    // again shows "abc", not the stored value.
                    if (this._MainWindow.TrueAPI.GetAuthentication())
                    {
                        try
                        {
                            if (this._lastCardId == -1)
                            {
                                if (this._cardPasswordMap.ContainsKey((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag))
                                {
                                    this._PasswordTextBox.Text = this._cardPasswordMap[(int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag];
                                }
                                else
                                {
                                    this._PasswordTextBox.Text = this._selectedItem.Password((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag);
                                }
                            }
                            else
                            {
                                if (this._cardPasswordMap.ContainsKey(this._lastCardId))
                                {
                                    this._PasswordTextBox.Text = this._cardPasswordMap[this._lastCardId];
                                }
                                else
                                {
                                    this._PasswordTextBox.Text = this._selectedItem.Password(this._lastCardId);
                                }
                            }
                        }
                        catch
                        {
                            //do nothing
                        }

                        // The text box is shown even when the lookup above threw. In that case it
                        // still holds its previous text.
                        this._PasswordTextBox.Visibility = Visibility.Visible;
                        this._PasswordBox.Visibility = Visibility.Hidden;
                        HelperFunctions.FocusElement(this._PasswordTextBox);
                        this._PasswordTextBox.SelectionStart = this._PasswordTextBox.Text.Length;
                        this._RevealPassword.ToolTip = Properties.Resources.txtHidePassword;
                    }
                }
            }

            
        }

        /// <summary>
        /// Hide password
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments.</param>
        private void HidePassword_Click(object sender, RoutedEventArgs e)
        {
            // This only swaps which control is visible. Unlike the reveal toggle, it neither
            // copies the text into the masked box nor records it in _cardPasswordMap.
            this._PasswordTextBox.Visibility = Visibility.Hidden;
            this._PasswordBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// PasswordBox Init Event Handler.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments.</param>
        private void _PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts DefaultPassword back into the masked box each time it loads. It reads
            // _selectedItem, which the dialog's Loaded handler sets from DataContext.
            this._PasswordBox.Password = this._selectedItem.DefaultPassword;
        }


        /// <summary>
        /// The user clicked the save account settings button.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments.</param>
        private void _SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Each flag is overwritten from its checkbox before use. The verified-prompt and
            // bypass values are read only while their controls are visible.
            bool webSiteLogonIsChecked = true;
            bool verifiedPromptIsChecked = true;
            bool bypassCheckIsChecked = false;


            // With no image chosen, _thumbnailImage is null and the stored thumbnail path is kept.
            if (_thumbnailImage != null)
            {
                // The chosen file is split into a directory and a file name. Example:
                // C:\Pics\logo.png stores C:\Pics and logo.png. UpdateShortCut then runs with both
                // the new image and the new kind.
                this._selectedItem.ThumbnailPath = Path.GetDirectoryName(_thumbnailImage);
                this._selectedItem.ThumbnailFileName = Path.GetFileName(_thumbnailImage);
            }
            // The category comes from the Tag that LoadFilterCombo stored on the selected combo
            // item. If no item is selected, the cast throws before the kind or any card data is
            // written.
            Data.ShortcutKind kind = (Data.ShortcutKind)(this._FilterCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag;
            this._selectedItem.Kind = kind;
            this._selectedItem.UpdateShortCut();

            // The displayed thumbnail is rebuilt whenever both parts are known, whether they were
            // just chosen or were stored earlier.
            if (this._selectedItem.ThumbnailPath != null && this._selectedItem.ThumbnailFileName != null)
            {
                this._selectedItem.Thumbnail = this._selectedItem.GetThumbSource(this._selectedItem.ThumbnailPath, this._selectedItem.ThumbnailFileName);
            }

            // For these two titles, a newly chosen icon is also copied to the first other entry with
            // the same title but a different kind. The loop stops after that one entry.
            if (this._thumbnailImage != null && (this._selectedItem.Title.ToLower() == "ebay" || this._selectedItem.Title.ToLower() == "paypal"))
            {
                // ToLower makes the title match ignore case. The copy reuses this item's freshly
                // built Thumbnail rather than loading the file a second time.
                foreach (Data.ShortcutItem item in this._MainWindow.QuickLaunchList)
                {
                    if (item.Title.ToLower() == this._selectedItem.Title.ToLower() && item.Kind != this._selectedItem.Kind)
                    {
                        item.ThumbnailPath = Path.GetDirectoryName(this._thumbnailImage);
                        item.ThumbnailFileName = Path.GetFileName(this._thumbnailImage);
                        item.UpdateShortCut();
                        item.Thumbnail = this._selectedItem.Thumbnail;
                        break;
                    }
                }
            }
             {
                // This domain is the key for finding sibling shortcuts. When it is null or empty,
                // no sibling gets the default card, isChanged stays false, and so none of the
                // later sibling loops run.
                string topLevelDomain = _MainWindow.TrueAPI.GetTopLevelDomain(this._selectedItem.LoginUriString);
                
            
                // isChanged becomes true only when at least one other shortcut of the same website
                // also has its default card changed. After that, later steps are repeated on every
                // website-type shortcut of that domain other than this one, and those loops no
                // longer check for the card.
                bool isChanged = false;
                if (this._defaultCardId != -1)
                {
                    // _defaultCardId is -1 when the item had no matching default and none was
                    // chosen. In that case no default card, macro or sibling is changed.
                    this._selectedItem.ChangeDefaultCard(this._defaultCardId);
                    // A macro keyed by this item's URI string is pointed at the new default card.
                    // Only the first matching key is updated.
                    foreach (KeyValuePair<string, Controls.Hand.FingerType> fingerItem in _MainWindow.TrueAPI.Macros)
                    {
                        if (this._selectedItem.Uri.ToString() == fingerItem.Key)
                        {
                            _MainWindow.TrueAPI.UpdateMacro(this._selectedItem.Uri, this._defaultCardId);
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(topLevelDomain))
                    {
                        foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                        {
                            // A sibling qualifies when it is not an Action, Application or Folder,
                            // CheckIsSameWebsite matches the domain, its URI string differs from
                            // this one, and it holds the same card ID.
                            if (shortcutItem.Kind != Data.ShortcutKind.Action && 
                                shortcutItem.Kind != Data.ShortcutKind.Application && 
                                shortcutItem.Kind != Data.ShortcutKind.Folder && 
                                this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) && 
                                shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString() &&
                                shortcutItem.CardIDs.Contains(this._defaultCardId))
                            {
                                isChanged = true;
                                // The sibling gets the same default card, and its macro, if one is
                                // keyed by its URI, is updated the same way as this item's.
                                shortcutItem.ChangeDefaultCard(this._defaultCardId);

                                foreach (KeyValuePair<string, Controls.Hand.FingerType> fingerItem in _MainWindow.TrueAPI.Macros)
                                {
                                    if (shortcutItem.Uri.ToString() == fingerItem.Key)
                                    {
                                        _MainWindow.TrueAPI.UpdateMacro(shortcutItem.Uri, this._defaultCardId);
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    
                }

                // Pending passwords are written before deletions, so an entry for a card that is
                // also in _cardToDeleteList is first updated and then deleted. This loop touches
                // no siblings.
                foreach (KeyValuePair<int, string> cardPasswordItem in this._cardPasswordMap)
                {
                    this._selectedItem.UpdatePassword(cardPasswordItem.Key, cardPasswordItem.Value);
                }

                // Cards removed in the dialog are deleted from the item now. The same IDs are
                // removed from siblings below only when isChanged is true.
                foreach (int id in this._cardToDeleteList)
                {
                    this._selectedItem.DeleteCard(id);
                }

                if (isChanged)
                {
                    foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                    {
                        if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                            shortcutItem.Kind != Data.ShortcutKind.Application &&
                            shortcutItem.Kind != Data.ShortcutKind.Folder &&
                            this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                            shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                        {
                            // Each sibling loses only those deleted IDs that it actually holds.
                            foreach (int id in this._cardToDeleteList)
                            {
                                if (shortcutItem.CardIDs.Contains(id))
                                {
                                    shortcutItem.DeleteCard(id);
                                }
                            }
                        }
                    }
                }

                // _AllDeleted is set when the single username was cleared with the delete-card
                // button. The whole identity is removed here and, when isChanged is true, on the
                // siblings too.
                if (this._AllDeleted)
                {
                    this._selectedItem.DeleteIdentity();
                    if (isChanged)
                    {
                        foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                        {
                            if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                shortcutItem.Kind != Data.ShortcutKind.Application &&
                                shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                            {
                                shortcutItem.DeleteIdentity();
                            }
                        }
                    }
                }

                // For an item that now has at most one card, the first matching branch decides. An
                // empty username deletes the identity. Revealed non-empty text is saved if
                // anything changed. A non-empty visible masked box is saved according to whether
                // it is enabled. An empty masked box shows an error and stops.
                if (!this._selectedItem.HasMultipleCards())
                {
                    if (string.IsNullOrEmpty(this._UserNameTextBox.Text))
                    {
                        // username must be specified
                        this._selectedItem.DeleteIdentity();
                        // Siblings lose their identities only when isChanged is true. The same
                        // gate guards every sibling loop that follows in this method.
                        if (isChanged)
                        {
                            foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                            {
                                if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                    shortcutItem.Kind != Data.ShortcutKind.Application &&
                                    shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                    this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                    shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                {
                                    shortcutItem.DeleteIdentity();
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(this._PasswordTextBox.Text) && this._PasswordTextBox.Visibility == Visibility.Visible)
                    {
                        // The identity is written only on a real change: the revealed text is
                        // compared with RealDefaultPassword and the username with DefaultUsername.
                        // Opening, revealing and saving without edits writes nothing in this
                        // branch.
                        if (this._selectedItem.RealDefaultPassword != this._PasswordTextBox.Text || this._selectedItem.DefaultUsername != this._UserNameTextBox.Text)
                        {
                            this._selectedItem.CreateOrUpdateIdentity(this._UserNameTextBox.Text, this._PasswordTextBox.Text);
                            if (isChanged)
                            {
                                foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                                {
                                    if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                        shortcutItem.Kind != Data.ShortcutKind.Application &&
                                        shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                        this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                        shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                    {
                                        shortcutItem.CreateOrUpdateIdentity(this._UserNameTextBox.Text, this._PasswordTextBox.Text);
                                    }
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(this._PasswordBox.Password) && this._PasswordBox.Visibility == Visibility.Visible)
                    {
                        if (this._PasswordBox.IsEnabled)
                        {
                            // An enabled masked box is saved only when its text differs from
                            // DefaultPassword, the value SetupUI put there. A disabled box is
                            // decided by _PasswordTextBoxUpdated instead.
                            if (this._PasswordBox.Password != this._selectedItem.DefaultPassword)
                            {
                                this._selectedItem.CreateOrUpdateIdentity(this._UserNameTextBox.Text, this._PasswordBox.Password);
                                if (isChanged)
                                {
                                    foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                                    {
                                        if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                            shortcutItem.Kind != Data.ShortcutKind.Application &&
                                            shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                            this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                            shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                        {
                                            shortcutItem.CreateOrUpdateIdentity(this._UserNameTextBox.Text, this._PasswordBox.Password);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (this._PasswordTextBoxUpdated)
                            {
                                // A disabled box whose password was revealed holds the text that
                                // was copied back on hiding, so that text is saved as the
                                // password.
                                this._selectedItem.CreateOrUpdateIdentity(this._UserNameTextBox.Text, this._PasswordBox.Password);
                                if (isChanged)
                                {
                                    foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                                    {
                                        if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                            shortcutItem.Kind != Data.ShortcutKind.Application &&
                                            shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                            this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                            shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                        {
                                            shortcutItem.CreateOrUpdateIdentity(this._UserNameTextBox.Text, this._PasswordBox.Password);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without a reveal, only the username is passed on, and the
                                // password argument is null.
                                this._selectedItem.CreateOrUpdateIdentity(this._UserNameTextBox.Text, null);
                                if (isChanged)
                                {
                                    foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                                    {
                                        if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                            shortcutItem.Kind != Data.ShortcutKind.Application &&
                                            shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                            this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                            shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                        {
                                            shortcutItem.CreateOrUpdateIdentity(this._UserNameTextBox.Text, null);
                                        }
                                    }
                                }

                            }

                        }
                    }
                    else if (string.IsNullOrEmpty(this._PasswordBox.Password))
                    {
                        // Gets the language for the message box. A neutral UI culture is used as
                        // it is; a specific one goes through its parent, so he-IL gives he.
                        string culture = CultureInfo.CurrentUICulture.IsNeutralCulture ?
                        CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                        // The two culture names tested get a right-aligned, right-to-left message
                        // box. The caption is AppPEFullName in the biometricless build and
                        // AppFullName otherwise.
                        if (culture == "ar" || culture == "he")
                        {
                            if (Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorTextInCreatePassPhrase,
                                    Properties.Settings.Default.AppPEFullName,
                                    System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Hand,
                                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                    System.Windows.Forms.MessageBoxOptions.RightAlign |
                                    System.Windows.Forms.MessageBoxOptions.RtlReading);
                            }

                            else
                            {
                                System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorTextInCreatePassPhrase,
                                    Properties.Settings.Default.AppFullName,
                                   System.Windows.Forms.MessageBoxButtons.OK,
                                   System.Windows.Forms.MessageBoxIcon.Hand,
                                   System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                   System.Windows.Forms.MessageBoxOptions.RightAlign |
                                   System.Windows.Forms.MessageBoxOptions.RtlReading);
                            }
                        }
                        else
                        {
                            // Every other culture gets the same error text and caption choice,
                            // without the right-to-left options.
                            if (Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorTextInCreatePassPhrase,
                                    Properties.Settings.Default.AppPEFullName, 
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand,
                                    MessageBoxDefaultButton.Button1);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(Properties.Resources.txtErrorTextInCreatePassPhrase,
                                    Properties.Settings.Default.AppFullName, 
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand,
                                    MessageBoxDefaultButton.Button1);
                            }
                        }
                        
                        // Returning here skips the flags, the database event and Close, so the
                        // dialog stays open. The kind, thumbnail, default card, pending passwords
                        // and card deletions above have already been written.
                        return;

                    }

                }
                else
                {
                    // For items with several cards, only a password that is still revealed at save
                    // time is written here, to the card selected in the combo. Edits that were
                    // hidden earlier were already applied from _cardPasswordMap. HasMultipleCards
                    // is checked after the deletions, so an item left with one card takes the
                    // branch above instead.
                    if (this._PasswordTextBox.Visibility == Visibility.Visible)
                    {
                        this._PasswordTextBox.Visibility = Visibility.Hidden;
                        this._PasswordBox.Visibility = Visibility.Visible;
                        this._RevealPassword.ToolTip = Properties.Resources.txtEditPassword;
                        // The text box is hidden before the write so the dialog shows the masked
                        // state.
                        this._selectedItem.UpdatePassword((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag, this._PasswordTextBox.Text);

                        if (isChanged)
                        {
                            foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                            {
                                if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                    shortcutItem.Kind != Data.ShortcutKind.Application &&
                                    shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                    this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                    shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                {
                                    shortcutItem.UpdatePassword((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag, this._PasswordTextBox.Text);
                                }
                            }
                        }
                    }
                }
                webSiteLogonIsChecked = (bool)this._WebsiteLogon.IsChecked;
                // The logon flag is stored inverted, matching how Loaded read it.
                this._selectedItem.SetAuthenticationSuppressed(!webSiteLogonIsChecked);
                if (isChanged)
                {
                    foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                    {
                        if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                            shortcutItem.Kind != Data.ShortcutKind.Application &&
                            shortcutItem.Kind != Data.ShortcutKind.Folder &&
                            this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                            shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                        {
                            shortcutItem.SetAuthenticationSuppressed(!webSiteLogonIsChecked);
                        }
                    }
                }

                // A visible verified-prompt checkbox saves its inverted state and sets the Filled
                // display. Otherwise the display becomes IntegratedVerified, so every save that
                // gets this far sets one of the two.
                if (this._EnaleVIPProtection.Visibility == Visibility.Visible)
                {   
                    verifiedPromptIsChecked = (bool)this._EnaleVIPProtection.IsChecked;
                    this._selectedItem.SetVIPSuppressed(!verifiedPromptIsChecked);
                    this._selectedItem.SetAuthenticationDisplay(BioLayerAdapter.AuthenticationDisplayType.Filled);

                    if (isChanged)
                    {
                        foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                        {
                            if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                shortcutItem.Kind != Data.ShortcutKind.Application &&
                                shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                            {
                                shortcutItem.SetVIPSuppressed(!verifiedPromptIsChecked);
                                shortcutItem.SetAuthenticationDisplay(BioLayerAdapter.AuthenticationDisplayType.Filled);
                            }
                        }
                    }
                }
                else
                {
                    // This branch is taken when the prompt was hidden in Loaded, that is, with no
                    // OTP type or an address missing from the whitelist.
                    this._selectedItem.SetAuthenticationDisplay(BioLayerAdapter.AuthenticationDisplayType.IntegratedVerified);
                    if (isChanged)
                    {
                        foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                        {
                            if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                shortcutItem.Kind != Data.ShortcutKind.Application &&
                                shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                            {
                                shortcutItem.SetAuthenticationDisplay(BioLayerAdapter.AuthenticationDisplayType.IntegratedVerified);
                            }
                        }
                    }
                }

                // Bypass is written only when its checkbox is shown. Loaded collapses it when
                // IsDTInstaller is false.
                if (this._NotRequireAuthenticationLogin.Visibility == Visibility.Visible)
                {
                    bypassCheckIsChecked = (bool)this._NotRequireAuthenticationLogin.IsChecked;
                    this._selectedItem.SetAuthenticationBypassed(bypassCheckIsChecked);
                    if (isChanged)
                    {
                        foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                        {
                            if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                shortcutItem.Kind != Data.ShortcutKind.Application &&
                                shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                            {
                                shortcutItem.SetAuthenticationBypassed(bypassCheckIsChecked);
                            }
                        }
                    }

                }

                // The shortcut database event is fired once, after every write to this item and
                // its siblings, and then the dialog closes.
                BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                this.Close();
            }
        }

        /// <summary>
        /// _Delete button clicked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void _Delete_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation in one of four message-box forms: right-to-left or not, with
            // the biometricless caption or the normal one. Yes deletes the item and closes the
            // dialog; No changes nothing.
            string culture = CultureInfo.CurrentUICulture.IsNeutralCulture ?
                CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
            if (culture == "ar" || culture == "he")
            {
                if (Settings.Default.IsBiometriclessVersion)
                {
                    if (System.Windows.Forms.MessageBox.Show(Properties.Resources.txtConfirmHide,
                        Properties.Settings.Default.AppPEFullName,
                        System.Windows.Forms.MessageBoxButtons.YesNo,
                        System.Windows.Forms.MessageBoxIcon.Question,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1,
                        System.Windows.Forms.MessageBoxOptions.RightAlign |
                        System.Windows.Forms.MessageBoxOptions.RtlReading) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // This deletes the shortcut at once, outside the save handler, and closes
                        // the dialog. Any pending edits are dropped.
                        this._selectedItem.Delete();
                        this.Close();
                    }
                }
                else
                {
                    if (System.Windows.Forms.MessageBox.Show(Properties.Resources.txtConfirmHide,
                        Properties.Settings.Default.AppFullName,
                        System.Windows.Forms.MessageBoxButtons.YesNo,
                        System.Windows.Forms.MessageBoxIcon.Question,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1,
                        System.Windows.Forms.MessageBoxOptions.RightAlign |
                        System.Windows.Forms.MessageBoxOptions.RtlReading) == System.Windows.Forms.DialogResult.Yes)
                    {
                        this._selectedItem.Delete();
                        this.Close();
                    }
                }
            }
            else
            {
                if (Settings.Default.IsBiometriclessVersion)
                {
                    if (System.Windows.Forms.MessageBox.Show(Properties.Resources.txtConfirmHide,
                        Properties.Settings.Default.AppPEFullName, 
                        System.Windows.Forms.MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        this._selectedItem.Delete();
                        this.Close();
                    }
                }
                else
                {
                    if (System.Windows.Forms.MessageBox.Show(Properties.Resources.txtConfirmHide, 
                        Properties.Settings.Default.AppFullName, 
                        System.Windows.Forms.MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        this._selectedItem.Delete();
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Print button clicked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void _Print_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is disabled and dimmed while Print runs on this thread, then restored.
            // Print uses DataContext directly and is skipped when that is not a ShortcutItem.
            this.IsEnabled = false;
            this.Opacity = 0.9;

            Data.ShortcutItem item = this.DataContext as Data.ShortcutItem;
            if (item != null)
            {
                item.Print();
            }

            this.Opacity = 1.0;
            this.IsEnabled = true;
        }

        /// <summary>
        /// The delete-card button has three outcomes, chosen by which controls are visible. With
        /// the single username field empty, it deletes the whole shortcut after confirmation. With
        /// a username, it clears the fields and marks the identity or the last remaining card for
        /// deletion at save. With the combo, it drops the selected card from the list and queues
        /// it.
        /// </summary>
        private void _DeleteCard_Click(object sender, RoutedEventArgs e)
        {
            if (this._UserNameTextBox.Visibility == Visibility.Visible)
            {
                if (string.IsNullOrEmpty(this._UserNameTextBox.Text))
                {
                    // delete website
                    string topLevelDomain = _MainWindow.TrueAPI.GetTopLevelDomain(this._selectedItem.LoginUriString);
                    // The culture test works as in the save handler: a specific UI culture goes
                    // through its parent, and the two names tested get right-to-left message
                    // boxes.
                    string culture = CultureInfo.CurrentUICulture.IsNeutralCulture ?
                        CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                    if (culture == "ar" || culture == "he")
                    {
                        if (Settings.Default.IsBiometriclessVersion)
                        {
                            if (System.Windows.Forms.MessageBox.Show(Properties.Resources.txtConfirmHide,
                                Properties.Settings.Default.AppPEFullName,
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Question,
                                System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                System.Windows.Forms.MessageBoxOptions.RightAlign |
                                System.Windows.Forms.MessageBoxOptions.RtlReading) == System.Windows.Forms.DialogResult.Yes)
                            {
                                // Deletion happens now rather than at save. The shortcut is
                                // deleted, the database event fires, and every other website-type
                                // shortcut of the same domain loses its identity, whatever
                                // isChanged would be. The three branches below differ only in the
                                // message-box form.
                                this._selectedItem.Delete();
                                BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                                foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                                {
                                    if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                        shortcutItem.Kind != Data.ShortcutKind.Application &&
                                        shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                        this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                        shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                    {
                                        shortcutItem.DeleteIdentity();
                                    }
                                }
                                this.Close();
                            }
                        }
                        else
                        {
                            if (System.Windows.Forms.MessageBox.Show(Properties.Resources.txtConfirmHide,
                                Properties.Settings.Default.AppFullName,
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Question,
                                System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                System.Windows.Forms.MessageBoxOptions.RightAlign |
                                System.Windows.Forms.MessageBoxOptions.RtlReading) == System.Windows.Forms.DialogResult.Yes)
                            {
                                this._selectedItem.Delete();
                                BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                                foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                                {
                                    if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                        shortcutItem.Kind != Data.ShortcutKind.Application &&
                                        shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                        this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                        shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                    {
                                        shortcutItem.DeleteIdentity();
                                    }
                                }
                                this.Close();
                            }
                        }
                    }
                    else
                    {
                        if (Settings.Default.IsBiometriclessVersion)
                        {
                            if (System.Windows.Forms.MessageBox.Show(Properties.Resources.txtConfirmHide,
                                Properties.Settings.Default.AppPEFullName,
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                            {
                                this._selectedItem.Delete();
                                BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                                foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                                {
                                    if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                        shortcutItem.Kind != Data.ShortcutKind.Application &&
                                        shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                        this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                        shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                    {
                                        shortcutItem.DeleteIdentity();
                                    }
                                }
                                this.Close();
                            }
                        }
                        else
                        {
                            if (System.Windows.Forms.MessageBox.Show(Properties.Resources.txtConfirmHide, 
                                Properties.Settings.Default.AppFullName, 
                                System.Windows.Forms.MessageBoxButtons.YesNo, 
                                MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                            {
                                this._selectedItem.Delete();
                                BioLayConvert.FireDataBaseEvent((uint)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT, 0);
                                foreach (Data.ShortcutItem shortcutItem in this._MainWindow.QuickLaunchList)
                                {
                                    if (shortcutItem.Kind != Data.ShortcutKind.Action &&
                                    shortcutItem.Kind != Data.ShortcutKind.Application &&
                                    shortcutItem.Kind != Data.ShortcutKind.Folder &&
                                        this._MainWindow.TrueAPI.CheckIsSameWebsite(shortcutItem.LoginUriString, topLevelDomain) &&
                                        shortcutItem.Uri.ToString() != this._selectedItem.Uri.ToString())
                                    {
                                        shortcutItem.DeleteIdentity();
                                    }
                                }
                                this.Close();
                            }
                        }
                    }
                }
                else
                {
                    // A filled single username is cleared along with both password fields. The
                    // plain text box is left visible and empty and the reveal button is hidden, so
                    // a new username and password can be typed and saved as a fresh identity.
                    this._UserNameTextBox.Text = "";
                    this._PasswordTextBox.Text = "";
                    if (this._PasswordBox.Visibility == Visibility.Visible)
                    {
                        this._PasswordBox.Password = "";
                    }

                    this._DeleteCard.ToolTip = Properties.Resources.txtDeleteCardToolTip;
                    this._RevealPassword.Visibility = Visibility.Hidden;
                    this._PasswordBox.Visibility = Visibility.Hidden;
                    this._PasswordTextBox.Visibility = Visibility.Visible;

                    // If this single card is what was left after deleting others from the combo,
                    // only that card is queued, and _lastCardId goes back to -1. Otherwise the
                    // whole identity is flagged with _AllDeleted. Save applies either one.
                    if (this._lastCardId != -1)
                    {
                        this._cardToDeleteList.Add(this._lastCardId);
                        this._lastCardId = -1;
                        return;
                    }

                    this._AllDeleted = true;
                }
            }
            else
            {
                // The card is only queued here; the item keeps it until save runs DeleteCard.
                int cardId = (int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag;
                this._cardToDeleteList.Add(cardId);

                // RemoveAt raises SelectionChanged with the removed item. If its password was
                // revealed, that text is stored under the deleted card before the default is
                // reassigned below.
                this._UserNameCombo.Items.RemoveAt(this._UserNameCombo.SelectedIndex);

                // Example: cards 11, 12 and 13, with 12 as default. Deleting 12 leaves two items,
                // so the default moves to item 0 (card 11) and 11 is selected. Deleting 11 next
                // leaves only 13, which becomes both the default and _lastCardId, and the dialog
                // switches to the single username field.
                if (this._UserNameCombo.Items.Count == 1)
                {
                    this._defaultCardId = (int)(this._UserNameCombo.Items[0] as System.Windows.Controls.ComboBoxItem).Tag;
                    this._lastCardId = (int)(this._UserNameCombo.Items[0] as System.Windows.Controls.ComboBoxItem).Tag;
                    this._UserNameTextBox.Visibility = Visibility.Visible;
                    // The username shown is the combo item's Content, which SetupUI set to that
                    // card's Username.
                    this._UserNameTextBox.Text = (string)((System.Windows.Controls.ComboBoxItem)this._UserNameCombo.Items[0]).Content;
                    this._PasswordTextBox.Visibility = Visibility.Hidden;
                    this._PasswordBox.Visibility = Visibility.Visible;
                    this._RevealPassword.Visibility = Visibility.Visible;

                    HelperFunctions.FocusElement(this._UserNameTextBox);

                    // Hidden keeps the layout space of the checkbox and the combo, so the dialog's
                    // shape does not change.
                    this._CheckDefaultAccount.Visibility = Visibility.Hidden;
                    this._UserNameCombo.Visibility = Visibility.Hidden;
                }
                else if (this._UserNameCombo.Items.Count > 1)
                {
                    // The default is moved only when the deleted card was the default. Otherwise
                    // the earlier choice stays.
                    if (this._defaultCardId == cardId)
                    {
                        System.Windows.Controls.ComboBoxItem mi = (System.Windows.Controls.ComboBoxItem)this._UserNameCombo.Items[0];
                        this._defaultCardId = (int)mi.Tag;
                    }

                    // Selecting item 0 raises SelectionChanged, which masks the password again and
                    // sets the default checkbox to match the new selection.
                    this._UserNameCombo.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Runs on every combo change, including removals by the delete-card button. When exactly
        /// one item left the selection while its password was revealed, that text goes into
        /// _cardPasswordMap under the card that was left, so switching cards keeps the edit. The
        /// new selection always starts masked.
        /// </summary>
        private void _UserNameCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 1 && this._PasswordTextBox.Visibility == Visibility.Visible)
            {
                if (this._cardPasswordMap.ContainsKey((int)(e.RemovedItems[0] as System.Windows.Controls.ComboBoxItem).Tag))
                {
                    this._cardPasswordMap.Remove((int)(e.RemovedItems[0] as System.Windows.Controls.ComboBoxItem).Tag);
                }
                this._cardPasswordMap.Add((int)(e.RemovedItems[0] as System.Windows.Controls.ComboBoxItem).Tag, this._PasswordTextBox.Text);
            }

            if (this._UserNameCombo.SelectedItem != null)
            {
                if (this._PasswordTextBox.Visibility == Visibility.Visible)
                {
                    this._PasswordTextBox.Visibility = Visibility.Hidden;
                    this._PasswordBox.Visibility = Visibility.Visible;
                    this._RevealPassword.ToolTip = Properties.Resources.txtEditPassword;
                }

                // The checkbox shows whether the newly selected card is the pending default.
                if ((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag == this._defaultCardId)
                {
                    // If the box was unchecked, this raises Checked, whose handler stores this
                    // same card ID again.
                    this._CheckDefaultAccount.IsChecked = true;
                }
                else
                {
                    this._CheckDefaultAccount.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Makes the combo's current card the default that save applies. It reads SelectedItem, so
        /// a selection must exist.
        /// </summary>
        private void _CheckDefaultAccount_Checked(object sender, RoutedEventArgs e)
        {
            this._defaultCardId = (int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag;
        }


        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the application's help through MainMenu.LaunchHelp.
            Controls.MainMenu.LaunchHelp();
        }
    
        /// <summary>
        /// Import button clicked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Only one file can be picked, using the title and image filter from the resources.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = Properties.Resources.txtChooseImage;
            openFileDialog.Filter = Properties.Resources.txtImageFilter;
            openFileDialog.Multiselect = false;

            // The picker opens in the Pictures folder, or in Documents when that path is empty or
            // does not exist.
            string imageDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (string.IsNullOrEmpty(imageDirectory) || !Directory.Exists(imageDirectory))
            {
                imageDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            openFileDialog.InitialDirectory = imageDirectory;

            // A picked file is previewed at once but is stored on the item only by save. If the
            // bitmap cannot be built, _thumbnailImage is reset to null so save keeps the old
            // thumbnail, and the error is logged.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                try
                {
                    this._thumbnailImage = openFileDialog.FileName;
                    this._Thumbnail.Source = new BitmapImage(new Uri(this._thumbnailImage));
                }
                catch (Exception ex)
                {
                    this._thumbnailImage = null;
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "Import_Click", "Error loading image", ex);
                }
            }

            // After the file dialog closes, focus goes back to the application's main window,
            // whether or not a file was picked.
            System.Windows.Application.Current.MainWindow.Focus();
        }

        /// <summary>
        /// Clicking the masked box does what the reveal button does, but only for items that
        /// already have an identity card. It toggles between masked and plain text, requires
        /// GetAuthentication before showing a stored password, and for several cards stores or
        /// reads edits in _cardPasswordMap.
        /// </summary>
        private void _PasswordBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "********Enter _PasswordBox_MouseLeftButtonUp********");
            // Items without a card skip everything and only log entering and leaving, so their
            // masked box stays a plain editor.
            if (this._selectedItem.HasIdentityCard)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "This shortcut item has Identity card");
                if (!this._selectedItem.HasMultipleCards())
                {
                    if (this._PasswordTextBox.Visibility == Visibility.Visible)
                    {
                        this._PasswordTextBox.Visibility = Visibility.Hidden;
                        this._PasswordBox.Visibility = Visibility.Visible;
                        // As in RevealPassword_Click, hiding copies the revealed text into the
                        // masked box, where save reads it.
                        this._PasswordBox.Password = this._PasswordTextBox.Text;
                        this._RevealPassword.ToolTip = Properties.Resources.txtEditPassword;
                    }
                    else
                    {
                        if (this._MainWindow.TrueAPI.GetAuthentication())
                        {
                            // Sets the same flag as the reveal button, so save treats a disabled
                            // masked box as revealed.
                            this._PasswordTextBoxUpdated = true;
                            this._PasswordTextBox.Text = this._selectedItem.RealDefaultPassword;
                            this._PasswordTextBox.Visibility = Visibility.Visible;
                            this._PasswordBox.Visibility = Visibility.Hidden;
                            HelperFunctions.FocusElement(_PasswordTextBox);
                            this._PasswordTextBox.SelectionStart = this._PasswordTextBox.Text.Length;
                            this._RevealPassword.ToolTip = Properties.Resources.txtHidePassword;
                        }
                    }
                }
                else
                {
                    if (this._PasswordTextBox.Visibility == Visibility.Visible)
                    {
                        this._PasswordTextBox.Visibility = Visibility.Hidden;
                        this._PasswordBox.Visibility = Visibility.Visible;
                        this._RevealPassword.ToolTip = Properties.Resources.txtEditPassword;

                        // update password
                        try
                        {
                            // Uses the same key choice as RevealPassword_Click: the combo
                            // selection until only one card is left, then _lastCardId. A missing
                            // selection throws and is caught, leaving the map unchanged.
                            if (this._lastCardId == -1)
                            {
                                if (this._cardPasswordMap.ContainsKey((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag))
                                {
                                    this._cardPasswordMap.Remove((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag);
                                }
                                this._cardPasswordMap.Add((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag, this._PasswordTextBox.Text);
                            }
                            else
                            {
                                if (this._cardPasswordMap.ContainsKey(this._lastCardId))
                                {
                                    this._cardPasswordMap.Remove(this._lastCardId);
                                }
                                this._cardPasswordMap.Add(this._lastCardId, this._PasswordTextBox.Text);
                            }
                        }
                        catch
                        {
                            //do nothing
                        }
                    }
                    else
                    {
                        if (this._MainWindow.TrueAPI.GetAuthentication())
                        {
                            try
                            {
                                // A pending edit in _cardPasswordMap wins over the stored
                                // Password(cardId) here too.
                                if (this._lastCardId == -1)
                                {
                                    if (this._cardPasswordMap.ContainsKey((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag))
                                    {
                                        this._PasswordTextBox.Text = this._cardPasswordMap[(int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag];
                                    }
                                    else
                                    {
                                        this._PasswordTextBox.Text = this._selectedItem.Password((int)(this._UserNameCombo.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag);
                                    }
                                }
                                else
                                {
                                    if (this._cardPasswordMap.ContainsKey(this._lastCardId))
                                    {
                                        this._PasswordTextBox.Text = this._cardPasswordMap[this._lastCardId];
                                    }
                                    else
                                    {
                                        this._PasswordTextBox.Text = this._selectedItem.Password(this._lastCardId);
                                    }
                                }
                            }
                            catch
                            {
                                //do nothing
                            }

                            // The text box is shown even when the lookup threw, keeping whatever
                            // text it had before.
                            this._PasswordTextBox.Visibility = Visibility.Visible;
                            this._PasswordBox.Visibility = Visibility.Hidden;
                            HelperFunctions.FocusElement(this._PasswordTextBox);
                            this._PasswordTextBox.SelectionStart = this._PasswordTextBox.Text.Length;
                            this._RevealPassword.ToolTip = Properties.Resources.txtHidePassword;
                        }
                    }
                }

            }
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "********Leave _PasswordBox_MouseLeftButtonUp********");
        }
    }
}
