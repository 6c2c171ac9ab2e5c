/*
 * Modal dialog whose Cancel and OK buttons set DialogResult to false or true for the code that
 * showed it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for FirstEnrollment.xaml
    /// </summary>
    public partial class FirstEnrollment : DialogBase
    {
        public FirstEnrollment()
        {
            InitializeComponent();
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void _OK_Click(object sender, RoutedEventArgs e)
        {
            // In a WPF dialog, setting DialogResult also closes the window.
            DialogResult = true;
        }
    }
}
