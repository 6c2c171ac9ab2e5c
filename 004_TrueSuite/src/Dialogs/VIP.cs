/*
 * Dialog window whose content comes from its XAML through InitializeComponent.
 */
namespace TrueSuite.Dialogs
{
    public partial class VIP : DialogBase
    {
        public VIP()
        {
            this.InitializeComponent();
        }
    }
}
