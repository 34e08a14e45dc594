// Stands in for the MaterialDesignThemes.Wpf package, which is not served here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// A panel with rounded corners (UniformCornerRadius) and a drop shadow per ElevationAssist.Elevation
    /// (template in Themes/Generic.xaml: Border "PART_Border").
    /// </summary>
    public class Card : ContentControl
    {
        public static readonly DependencyProperty UniformCornerRadiusProperty = DependencyProperty.Register(
            nameof(UniformCornerRadius), typeof(double), typeof(Card),
            new PropertyMetadata(2.0, (d, e) => ((Card)d).UpdateBorder()));

        private Border _border;

        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }

        public double UniformCornerRadius
        {
            get => (double)GetValue(UniformCornerRadiusProperty);
            set => SetValue(UniformCornerRadiusProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _border = GetTemplateChild("PART_Border") as Border;
            UpdateBorder();
        }

        internal void UpdateBorder()
        {
            if (_border == null) return;

            _border.CornerRadius = new CornerRadius(UniformCornerRadius);

            var depth = (int)ElevationAssist.GetElevation(this);
            // The shadow here is computed from the enum's number, so Dp2 gives depth 2 and blur 8,
            // whereas the library takes predefined shadow effects for each elevation.
            _border.Effect = depth == 0
                ? null
                : new DropShadowEffect { Color = Colors.Black, Opacity = 0.4, Direction = 270, ShadowDepth = depth, BlurRadius = 4 * depth };
        }
    }
}
