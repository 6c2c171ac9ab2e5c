/*
 * Base class for dialogs. It builds on WindowBase but makes each dialog fixed-size, sized to its
 * content and hidden from the taskbar, and gives it the main window as owner when that window is
 * visible. It repeats the culture-based font choice, sets right-to-left flow for Arabic and
 * Hebrew, and lays out at 16:9. Once initialized, it applies the application-level DialogBase
 * style.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace TrueSuite.Dialogs
{
    public class DialogBase : WindowBase
    {
        static DialogBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogBase), new FrameworkPropertyMetadata(typeof(DialogBase)));
        }

        public DialogBase()
        {
            // Owner is set here, before Initialized fires, so WindowBase_Initialized (subscribed
            // earlier, in the base constructor) sees it and picks CenterOwner. In the designer, or
            // while the main window is hidden, the dialog centers on the screen.
            if ((!DesignerProperties.GetIsInDesignMode(this)) && (Application.Current.MainWindow.Visibility == Visibility.Visible))
                this.Owner = App.Current.MainWindow;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            // Overrides the default of 45, which OnApplyTemplate copies onto the title bar.
            // Resizable false makes that method collapse the minimize, maximize and resize parts.
            this.TitleBarHeight = 32;
            Resizable = false;
            this.ShowInTaskbar = false;

            string cUiName = System.Globalization.CultureInfo.CurrentUICulture.IsNeutralCulture ? System.Globalization.CultureInfo.CurrentUICulture.Name : System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
            if (cUiName.ToLower() == "zh-hk" || cUiName.ToLower() == "zh-mo" || cUiName.ToLower() == "zh-sg" || cUiName.ToLower() == "zh-cht" || cUiName.ToLower() == "zh-tw")
            {
                FontFamily = new System.Windows.Media.FontFamily("MingLiu");
            }
            else if (cUiName.ToLower() == "zh-chs" || cUiName.ToLower() == "zh-cn")
            {
                FontFamily = new System.Windows.Media.FontFamily("SimSun");
            }
            else if (cUiName.ToLower().Contains("ko"))
            {
                FontFamily = new System.Windows.Media.FontFamily("Gulim");
            }
            else if (cUiName.ToLower().Contains("ja"))
            {
                FontFamily = new System.Windows.Media.FontFamily("MS Mincho");
            }
            else if (cUiName.ToLower().Contains("ar"))
            {
                FontFamily = new System.Windows.Media.FontFamily("Angsan New");
            }
            else
            {
                FontFamily = new System.Windows.Media.FontFamily("Arial");
            }
            if (cUiName == "ar" || cUiName == "he")
            {
                FlowDirection = FlowDirection.RightToLeft;
            }


            this.Initialized += DialogBase_Initialized;

        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // For 800 x 600 bounds, 800*9/16 = 450 < 600, so the height stays 600 and the width
            // becomes about 1066.7. For 1600 x 600, the width stays 1600 and the height becomes
            // 900.
            Size size = new Size();

            // Adjust the width and height so that the window retains the 16:9 aspect ratio
            if (arrangeBounds.Width * 9.0 / 16.0 < arrangeBounds.Height)
            {
                size.Height = arrangeBounds.Height;
                size.Width = arrangeBounds.Height * 16.0 / 9.0;
            }
            else
            {
                size.Width = arrangeBounds.Width;
                size.Height = arrangeBounds.Width * 9.0 / 16.0;
            }

            return base.ArrangeOverride(size);

        }

        private void DialogBase_Initialized(object sender, EventArgs e)
        {
            // Runs after WindowBase_Initialized and replaces the style with the application
            // resource keyed on the DialogBase type.
            Style s = Application.Current.FindResource(typeof(DialogBase)) as Style;
            this.Style = s;
        }
    }
}
