using System.Windows;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Asks before the last enrolled finger is deleted; ShowDialog returns true to go ahead.
    /// </summary>
    public partial class WarningDeleteLast : DialogBase
    {
        public WarningDeleteLast()
        {
            InitializeComponent();
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void _OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
