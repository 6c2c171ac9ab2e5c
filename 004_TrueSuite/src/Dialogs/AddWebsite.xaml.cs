/*
 * Dialog that creates a user web shortcut from a typed name, address, category and optional
 * thumbnail image. The category list is built from ShortcutKind at construction, leaving out the
 * Folder, Application and Action kinds. Save validates the name and the address, showing a
 * localized message box and refocusing the field on failure. It then asks the BioLayer adapter for
 * icon data for the site and adds the shortcut to the main window's QuickLaunchList, with or
 * without that data. The dialog closes only when the list accepts the shortcut; otherwise a
 * duplicate-shortcut message is shown and the user can edit and retry.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Globalization;
using Forms = System.Windows.Forms;

using TrueSuite.Data;
using TrueSuite.Properties;
using TrueSuite.Util;
using BioLayerAdapter;


namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for AddWebsite.xaml
    /// </summary>
    public partial class AddWebsite : DialogBase
    {
        #region Member-Variables
        /// <summary>
        /// Created in the constructor and used by Save to look up icon data for the site address.
        /// </summary>
        BioLayerAdapter.BioLayer objBioLayer;
        /// <summary>
        /// Path of the image picked in Import; null until one is chosen, and passed to the shortcut
        /// list as the thumbnail either way.
        /// </summary>
        string _thumbnailImage;
        #endregion //Member-Variables

        #region Constructor

        public AddWebsite()
        {
            this.InitializeComponent();

            // The category combo is filled here. Save reads the Tag of its selected item, so an
            // item must be selected by the time Save runs.
            LoadFilterCombo();
            _Uri.Focus();
            objBioLayer = new BioLayer();
        }
        #endregion //Constructor

        #region Click-Handlers

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Single-file image picker that starts in My Pictures, or in the Personal folder when
            // the My Pictures path is empty or does not exist.
            Forms.OpenFileDialog openFileDialog = new Forms.OpenFileDialog();
            openFileDialog.Title = Properties.Resources.txtChooseImage;
            openFileDialog.Filter = Properties.Resources.txtImageFilter;

            openFileDialog.Multiselect = false;

            string initialDir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (string.IsNullOrEmpty(initialDir) || (!System.IO.Directory.Exists(initialDir)))
                initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            openFileDialog.InitialDirectory = initialDir;

            if (openFileDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(openFileDialog.FileName))
                {
                    try
                    {
                        // The path is stored before the bitmap is built, so it is kept even when
                        // loading throws; the error only goes to the log and the preview stays as
                        // it was.
                        _thumbnailImage = openFileDialog.FileName;
                        _Thumbnail.Source = new BitmapImage(new Uri(_thumbnailImage));
                    }
                    catch (Exception ex)
                    {
                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "Import_Click", "Error loading image", ex);
                    }

                }
            }

            // Focus returns to the application's main window after the picker closes, whether or
            // not a file was chosen.
            Application.Current.MainWindow.Focus();
        }
        #endregion //Click-Handlers

        #region Private methods

        /// <summary>
        /// Adds one ComboBoxItem per ShortcutKind value, in enum order, except Folder, Application
        /// and Action, the same kinds AddLaunch hides when no kind filter is set. VeriSignVIP is
        /// also skipped while TrueAPI.OTPType is None. Each item's Tag holds the kind, which Save
        /// reads back.
        /// </summary>
        private void LoadFilterCombo()
        {
            _FilterCombo.SelectedIndex = 0;

            ShortcutKind[] kinds = (ShortcutKind[])Enum.GetValues(typeof(ShortcutKind));

            foreach (ShortcutKind kind in kinds)
            {
                if ((kind != ShortcutKind.Folder) && (kind != ShortcutKind.Application) && (kind != ShortcutKind.Action))
                {
                    // lets hide OTP if nothing has been selected
                    if (kind == ShortcutKind.VeriSignVIP)
                    {
                        if (TrueAPI.OTPType == TrueAPI.UseOTPType.None)
                        {
                            continue;
                        }
                    }

                    // The label comes from the resource named EnumCategory plus the enum name, for
                    // example EnumCategoryVeriSignVIP; when that resource is missing or empty the
                    // plain enum name is shown.
                    string localizedString = Properties.Resources.ResourceManager.GetString("EnumCategory" + kind);
                    ComboBoxItem item = new ComboBoxItem();
                    if (string.IsNullOrEmpty(localizedString))
                    {
                        item.Content = kind.ToString();
                    }
                    else
                    {
                        item.Content = localizedString;
                    }
                    item.Tag = kind;
                    _FilterCombo.Items.Add(item);
                }
            }
        }
        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Validation and saving happen in one pass; each failed step shows a message box and
        /// returns, leaving the dialog open.
        /// </summary>
        private void Save_Clicked(object sender, RoutedEventArgs e)
        {
            string name = _Name.Text.Trim();
            // A specific culture is reduced to its parent neutral culture, so he-IL becomes he.
            // Arabic and Hebrew then get right-aligned, right-to-left message boxes. Every box is
            // captioned with AppPEFullName in the biometricless build and with AppFullName
            // otherwise.
            String currentCultureName = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
            // The trimmed name must be non-empty, so a name made only of spaces is rejected here.
            if (string.IsNullOrEmpty(name))
            {

                if (currentCultureName == "ar" || currentCultureName == "he")
                {
                    if (TrueSuite.Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtWebNameError, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading); //this is RTL
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtWebNameError, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading); //this is RTL
                    }
                }
                else
                {
                    if (TrueSuite.Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtWebNameError, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtWebNameError, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk);
                    }
                }
                _Name.Focus();
                return;
            }

            if (!_Uri.Text.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) &&
                !_Uri.Text.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
            {
                _Uri.Text = _Uri.Text.Insert(0, "http://");
            }

            Uri uri;
            // Only an absolute URI passes; the prefixed text is parsed again below to build
            // siteuri.
            if (!Uri.TryCreate(_Uri.Text, UriKind.Absolute, out uri))
            {

                if (currentCultureName == "ar" || currentCultureName == "he")
                {
                    if (TrueSuite.Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtInvalidWebFormat, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading); //this is RTL
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtInvalidWebFormat, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading); //this is RTL
                    }
                }
                else
                {
                    if (TrueSuite.Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtInvalidWebFormat, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtInvalidWebFormat, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk);
                    }
                }
                _Uri.Focus();
                return;
            }

            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

            // The kind comes from the Tag set in LoadFilterCombo; the cast expects the selected
            // item to be a ComboBoxItem.
            ShortcutKind kind = (ShortcutKind)(_FilterCombo.SelectedItem as ComboBoxItem).Tag;

            if (string.IsNullOrEmpty(_Name.Text))
            {
                _Name.Text = _Uri.Text;
            }
            bool isReadSuccess = false;
            WEBShortcut webShortcut = new WEBShortcut();
            Uri siteuri = new Uri(_Uri.Text);
            // Hosts containing hotmail.com or gmail.com are replaced by those providers' sign-in
            // pages before the icon lookup and the add, so the stored shortcut points at the
            // sign-in page instead of the typed address. The test is a substring match on the
            // host, so any subdomain matches too.
            if (siteuri.Host.IndexOf("hotmail.com") > -1)
            {
                siteuri = new Uri("https://login.live.com/");
            }
            else if (siteuri.Host.IndexOf("gmail.com") > -1)
            {
                siteuri = new Uri("https://accounts.google.com/");
            }
            // GetShortcutIconRef fills webShortcut by reference for the site's original string. On
            // success the filled object goes to AddUserWebShortcut; otherwise the overload taking
            // two empty strings and the thumbnail path is used.
            isReadSuccess = objBioLayer.GetShortcutIconRef(siteuri.OriginalString, ref webShortcut);
            if (isReadSuccess)
            {
                isReadSuccess = false;

                isReadSuccess = mainWindow.QuickLaunchList.AddUserWebShortcut(siteuri, name, kind, _thumbnailImage, webShortcut);

            }
            else
            {
                isReadSuccess= false;                
                isReadSuccess = mainWindow.QuickLaunchList.AddUserWebShortcut(siteuri, name, kind, "", "", _thumbnailImage);


            }

            // A false result from either AddUserWebShortcut overload is reported with the
            // duplicate-shortcut text and leaves the dialog open. On success the dialog closes
            // without setting a DialogResult.
            if(isReadSuccess == false)
            {
            

                if (currentCultureName == "ar" || currentCultureName == "he")
                {
                    if (TrueSuite.Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtDuplicateShortcut, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading); //this is RTL
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtDuplicateShortcut, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk, Forms.MessageBoxDefaultButton.Button1, Forms.MessageBoxOptions.RightAlign | Forms.MessageBoxOptions.RtlReading); //this is RTL
                    }
                }
                else
                {
                    if (TrueSuite.Properties.Settings.Default.IsBiometriclessVersion)
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtDuplicateShortcut, Properties.Settings.Default.AppPEFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        Forms.MessageBox.Show(Properties.Resources.txtDuplicateShortcut, Properties.Settings.Default.AppFullName, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk);
                    }
                }
            }
            else
            {
                Close();
            }
        }

        #endregion //Private methods
    }
}
