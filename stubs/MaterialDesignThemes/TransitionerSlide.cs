// Stands in for the MaterialDesignThemes.Wpf package, which is not served here.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>One page of a Transitioner (its own item container).</summary>
    public class TransitionerSlide : ContentControl
    {
        static TransitionerSlide()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitionerSlide), new FrameworkPropertyMetadata(typeof(TransitionerSlide)));
        }
    }
}
