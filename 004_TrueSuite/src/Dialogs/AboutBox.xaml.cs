/*
 * Fills the about dialog's title and text with the product name and the running assembly's file
 * version, and closes the dialog with a true result when OK is pressed.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Shows the product name and the program's file version.
    /// </summary>
    public partial class AboutBox : DialogBase
    {
        public AboutBox()
        {
            InitializeComponent();
            // The biometricless build shows its own full name instead of the standard one.
            string name = Properties.Settings.Default.IsBiometriclessVersion
                ? Properties.Settings.Default.AppPEFullName : Properties.Settings.Default.AppFullName;
            Title = name;
            _ProductName.Text = name;
            _Version.Text = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        private void _OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
