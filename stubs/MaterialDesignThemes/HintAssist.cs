// Stands in for the MaterialDesignThemes.Wpf package, which is not served here.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>The hint (label) a text field shows; the MaterialDesignFloatingHint* styles display it.</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
    }
}
