using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using TrueSuite.Dialogs;
using TrueSuite.Util;
using TrueSuite.Properties;

namespace TrueSuite.Controls
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : UserControl
    {
        private MainWindow _MainWindow;


        public MainMenu()
        {
            InitializeComponent();
            // Captured once at construction. The Settings, Windows Logon and update handlers need
            // the main window to already be a MainWindow when this control is built, or they
            // dereference null.
            _MainWindow = Application.Current.MainWindow as MainWindow;
        }

        #region Events
        
        //This handles the click event on the 'About' menu item.  It will result in TrueSuite loading the 'About' dialog box.
        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            aboutBox.ShowDialog();
        }

        private void VIP_Click(object sender, RoutedEventArgs e)
        {
            VIP vipBox = new VIP();
            vipBox.ShowDialog();
        }

        //This handles the click event on the 'Web Store' menu item.  It will result in TrueSuite launching the web store within the system's default browser.
        private void WebStore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string TBA_Request_Type = "tshpstore";
                // The plain text is "s;tshpstore;<UI culture>", for example "s;tshpstore;fr-FR".
                // It is encrypted before it becomes the data query value.
                string Plain_Text = "s;" + TBA_Request_Type + ";" + CultureInfo.CurrentUICulture.ToString();
                ProcessStartInfo startInfo = new ProcessStartInfo("http://redirect.renvinia.com/gather.aspx?data=" + RijndaelSimple.Encrypt(Plain_Text));
                startInfo.CreateNoWindow = false;
                startInfo.WindowStyle = ProcessWindowStyle.Maximized;
                Process.Start(startInfo);
            }
            catch (Win32Exception w32ex)
            {
                // Process.Start raises Win32Exception when no default browser can open the URL, so
                // the user is told to set one.
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, String.Format("{0} in launching web store", w32ex.ToString()));
                // Reduces a specific culture to its language, for example "he-IL" becomes "he", so
                // the right-to-left check below matches every region.
                string culture = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                // Arabic and Hebrew get right-aligned, right-to-left message text. The title
                // follows whether this is the biometricless build.
                if (culture == "ar" || culture == "he")
                    if (Settings.Default.IsBiometriclessVersion)
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                else
                    if (Settings.Default.IsBiometriclessVersion)
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Hand);
                    else
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //This handles the click event on the 'Check for Update' menu item.  It results in TrueSuite validating that it is running the latest version of software.
        private void Updates_Click(object sender, RoutedEventArgs e)
        {
            _MainWindow.CheckSoftwareUpdate(false);
        }

        //Note: The 2 GetFilePathForCurrentCulture functions are duplicated in MainMenu.xaml.cs and VIP.xaml.cs.
        //      If you make any changes here, please remember to update the other file.
        private static string GetFilePathForCurrentCulture(string strFormat)
        {
            //Try full culture name (ex. 'en-US', 'en-IN', etc...)
            string strFilePath = string.Format(strFormat, CultureInfo.CurrentUICulture.Name);
            // Lookup order is the full UI culture name, then its parent, then a language mapping.
            // For the format "Help\{0}_help\index.html" and fr-CA, that tries fr-CA_help, then
            // fr_help.
            if (!File.Exists(strFilePath))
            {
                //If the file for the increased-specific path does not exist, try the parent culture name (ex. 'en' for any form of English is used)
                strFilePath = string.Format(strFormat, CultureInfo.CurrentUICulture.Parent.Name);
            }
            if (!File.Exists(strFilePath))
            {
                string culture = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                // Galician, Basque and Catalan users get the Spanish files, because the comparison
                // reduces them to "es" below.
                if (culture.ToLower() == "gl" || culture.ToLower() == "gl-ES" || culture.ToLower() == "eu" || culture.ToLower() == "eu-ES" ||
                                            culture.ToLower() == "ca" || culture.ToLower() == "ca-ES")
                {
                    culture = "es";
                }
                else if (culture.ToLower() == "pt")
                {
                    // Portuguese keeps the full name (for example pt-BR) rather than the parent
                    // "pt".
                    culture = CultureInfo.CurrentUICulture.Name;
                }
                strFilePath = string.Format(strFormat, culture);
            }
            // The returned path may not exist. Callers check it and fall back to en-US themselves.
            return strFilePath;
        }

        //Note: The 2 LaunchHelp functions are 90% duplicated.
        //      If you make any changes here, please remember to update the other one.
        //This handles the click event on the 'Help' menu item.  It will result in TrueSuite launching help (which is held within an html file and rendered in the system's default browser)
        private void MoreHelp_Click(object sender, RoutedEventArgs e)
        {
            LaunchHelp();
        }

        /// <summary>
        /// Opens index.html from the installed help. Nothing happens if the HKLM key or its
        /// TBA_HOME value is absent or empty.
        /// </summary>
        public static void LaunchHelp()
        {
            try
            {
                //Get the key to the TBA_HOME folder on the HKLM to know where TrueSuite is installed
                RegistryKey OurKey = Registry.LocalMachine.OpenSubKey("Software\\RenviNia\\TrueSuite");
                if (OurKey != null)
                {
                    //Get the value of the TBA_HOME folder key
                    string strTBAHomFolder = Convert.ToString(OurKey.GetValue("TBA_HOME"));

                    // TBA_HOME is joined to "Help\..." with no separator, so it must end in a
                    // backslash.
                    if (strTBAHomFolder != null && "" != strTBAHomFolder)
                    {
                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Software\\RenviNia\\TrueSuite\\TBA_HOME found");
                        //strFilePath = TBA_HOME + ".\Help\culture name\filename
                        string strFilePath = GetFilePathForCurrentCulture(strTBAHomFolder + "Help\\{0}_help\\index.html");
                        if (!File.Exists(strFilePath))
                        {
                            strFilePath = strTBAHomFolder + "Help\\en-US_help\\index.html";
                        }

                        if (File.Exists(strFilePath))
                        {
                            // Makes sure the per-user .html association has a Progid before the
                            // file is opened. IE.AssocFile.HTM is written only when no Progid
                            // exists, so an existing user choice is left as it is.
                            RegistryKey OurKeyUser = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.html\UserChoice");
                            if (OurKeyUser == null)
                                OurKeyUser = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.html\UserChoice");
                            if (OurKeyUser != null)
                            {
                                if (OurKeyUser.GetValue("Progid") == null)
                                    OurKeyUser.SetValue("Progid", "IE.AssocFile.HTM");
                                OurKeyUser.Close();
                                // Opening an .html path through Process.Start goes through the
                                // shell's file association. If no association exists, the
                                // Win32Exception handler below shows the default-browser warning.
                                Process.Start(strFilePath);
                            }
                            else
                                Process.Start(strFilePath);
                        }
                        else
                        {
                            LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, strFilePath + "not exist");
                        }
                    }
                    OurKey.Close();
                }
            }
            catch (Win32Exception w32ex)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "MainMenu.MoreHelp_Click", "threw", w32ex);
                string culture = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                if (culture == "ar" || culture == "he")
                    if (Settings.Default.IsBiometriclessVersion)
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                else
                    if (Settings.Default.IsBiometriclessVersion)
                    MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// index is a file name inside the culture's help folder. The lookup depends on whether a
        /// fingerprint sensor is connected.
        /// </summary>
        public static void LaunchHelp(string index)
        {
            try
            {
                //Get the key to the TBA_HOME folder on the HKLM to know where TrueSuite is installed
                RegistryKey OurKey = Registry.LocalMachine.OpenSubKey("Software\\RenviNia\\TrueSuite");
                if (OurKey != null)
                {
                    //Get the value of the TBA_HOME folder key
                    string strTBAHomFolder = Convert.ToString(OurKey.GetValue("TBA_HOME"));

                    if (strTBAHomFolder != null && "" != strTBAHomFolder)
                    {
                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Software\\RenviNia\\TrueSuite\\TBA_HOME found");
                        string strFilePath;
                        // With a sensor connected, only the Help tree is searched: first the
                        // current culture, then en-US.
                        if (MainWindow._sensorConnected)
                        {
                            strFilePath = GetFilePathForCurrentCulture(strTBAHomFolder + "Help\\{0}_help\\" + index);
                            if (!File.Exists(strFilePath))
                            {
                                strFilePath = strTBAHomFolder + "Help\\en-US_help\\" + index;
                            }
                        }
                        else
                        {
                            //Check for help only directory first, then all in Help directory
                            strFilePath = GetFilePathForCurrentCulture(strTBAHomFolder + "Help_Desktop\\{0}_help\\" + index);
                            if (!File.Exists(strFilePath))
                            {
                                strFilePath = GetFilePathForCurrentCulture(strTBAHomFolder + "Help\\{0}_help\\" + index);
                            }
                            if (!File.Exists(strFilePath))
                            {
                                strFilePath = strTBAHomFolder + "Help_Desktop\\en-US_help\\" + index;
                                if (!File.Exists(strFilePath))
                                {
                                    strFilePath = strTBAHomFolder + "Help\\en-US_help\\" + index;
                                }
                            }
                        }
                        // If every candidate is missing, this logs the last candidate tried, which
                        // is the Help en-US path.
                        if (File.Exists(strFilePath))
                        {
                            RegistryKey OurKeyUser = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.html\UserChoice");
                            if (OurKeyUser == null)
                                OurKeyUser = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.html\UserChoice");
                            if (OurKeyUser != null)
                            {
                                if (OurKeyUser.GetValue("Progid") == null)
                                    OurKeyUser.SetValue("Progid", "IE.AssocFile.HTM");
                                OurKeyUser.Close();
                                Process.Start(strFilePath);
                            }
                            else
                                Process.Start(strFilePath);

                        }
                        else
                        {
                            LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, strFilePath + "not exist");
                        }
                    }
                    OurKey.Close();
                }
            }
            catch (Win32Exception w32ex)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Error, "MainMenu.MoreHelp_Click", "threw", w32ex);
                string culture = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                if (culture == "ar" || culture == "he")
                    if (Settings.Default.IsBiometriclessVersion)
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    else
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                else
                    if (Settings.Default.IsBiometriclessVersion)
                    MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppPEFullName, MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                        MessageBox.Show(TrueSuite.Properties.Resources.txtSetDefaultBrowserWarning, Settings.Default.AppFullName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void MenuItem_SubmenuOpened_Help(object sender, RoutedEventArgs e)
        {
        }

        //This handles the click eveng for the 'Settings' menu.  It results in the 'Control Panel App' screen on the main window to be loaded.
        private void _SettingMenu_Clicked(object sender, RoutedEventArgs e)
        {
            // Switches the main window to the personal settings view, or back to the launch view
            // when that view already shows. The main window itself handles the view change.
            _MainWindow.View = _MainWindow.View == MainWindow.ViewState.PersonalSetting ? MainWindow.ViewState.Launch : MainWindow.ViewState.PersonalSetting;
        }

        private void _SetUpWinPwdRadioButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _MainWindow.View = _MainWindow.View == MainWindow.ViewState.WindowLogonSetting ? MainWindow.ViewState.Launch : MainWindow.ViewState.WindowLogonSetting;
        }

        //This handles the click event on the 'Register' menu item it results in the 'User Registration' dialog box to be loaded.
        private void Register_Click(object sender, RoutedEventArgs e)
        {
            UserRegistration userReg = new UserRegistration();
            userReg.ShowDialog();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The menu header is a Button, which takes the click itself, so the submenu is toggled
            // here. A click while the submenu is open closes it.
            if (_HelpMenu.IsSubmenuOpen)
            {
                _HelpMenu.IsSubmenuOpen = false;
                return;
            }
            _HelpMenu.IsSubmenuOpen = true;           
        }
        #endregion
    }
}
