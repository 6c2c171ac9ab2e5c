/*
 * A RadioButton that adds a CornerRadius dependency property, which defaults to 3 on every corner,
 * so a template can bind its rounding. The static constructor registers this property once per
 * type.
 */
using System.Windows;
using System.Windows.Controls;

namespace TrueSuite.Controls
{
    public class RadiusedRadioButton : RadioButton
    {
        public static DependencyProperty CornerRadiusProperty;
        static RadiusedRadioButton()
        {
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius),
                                                typeof(RadiusedRadioButton), new UIPropertyMetadata(new CornerRadius(3)));
            // Without this override the control would keep RadioButton's default style key, and
            // WPF would not look up a theme style for this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadiusedRadioButton),
                    new FrameworkPropertyMetadata(typeof(RadiusedRadioButton)));
        }
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }

}
