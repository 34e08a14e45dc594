// Stands in for the MaterialDesignThemes.Wpf package, which is not served here.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Shadow depth of a Card.</summary>
    public enum Elevation
    {
        Dp0,
        Dp2 = 2,
    }

    /// <summary>Attached Elevation; a Card draws a drop shadow that deepens with it (Dp0: none).</summary>
    public static class ElevationAssist
    {
        public static readonly DependencyProperty ElevationProperty = DependencyProperty.RegisterAttached(
            "Elevation", typeof(Elevation), typeof(ElevationAssist),
            new FrameworkPropertyMetadata(Elevation.Dp0, (d, e) => (d as Card)?.UpdateBorder()));

        public static Elevation GetElevation(DependencyObject element) => (Elevation)element.GetValue(ElevationProperty);

        public static void SetElevation(DependencyObject element, Elevation value) => element.SetValue(ElevationProperty, value);
    }
}
