// Stands in for the MaterialDesignThemes.Wpf package, which is not served here.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows only the slide at SelectedIndex (the others are collapsed); MoveNextCommand / MovePreviousCommand,
    /// raised from inside, step SelectedIndex. No animation.
    /// </summary>
    public class Transitioner : Selector
    {
        public static readonly RoutedCommand MoveNextCommand = new RoutedCommand("MoveNext", typeof(Transitioner));
        public static readonly RoutedCommand MovePreviousCommand = new RoutedCommand("MovePrevious", typeof(Transitioner));

        private static readonly CoerceValueCallback BaseCoerceSelectedIndex =
            SelectedIndexProperty.GetMetadata(typeof(Selector)).CoerceValueCallback;

        // A SelectedIndex set (e.g. from XAML) before its slide was added; applied once that slide exists.
        private int _pendingIndex = -1;

        static Transitioner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Transitioner), new FrameworkPropertyMetadata(typeof(Transitioner)));
            SelectedIndexProperty.OverrideMetadata(typeof(Transitioner),
                new FrameworkPropertyMetadata(-1, null, CoerceSelectedIndex));
            CommandManager.RegisterClassCommandBinding(typeof(Transitioner),
                new CommandBinding(MoveNextCommand, (s, e) => Move(s, e, 1)));
            CommandManager.RegisterClassCommandBinding(typeof(Transitioner),
                new CommandBinding(MovePreviousCommand, (s, e) => Move(s, e, -1)));
        }

        private static object CoerceSelectedIndex(DependencyObject d, object value)
        {
            var coerced = BaseCoerceSelectedIndex != null ? BaseCoerceSelectedIndex(d, value) : value;
            ((Transitioner)d)._pendingIndex =
                ReferenceEquals(coerced, DependencyProperty.UnsetValue) && value is int index ? index : -1;
            return coerced;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TransitionerSlide;

        protected override DependencyObject GetContainerForItemOverride() => new TransitionerSlide();

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            UpdateSlides();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (_pendingIndex >= 0 && _pendingIndex < Items.Count)
            {
                var index = _pendingIndex;
                _pendingIndex = -1;
                SetCurrentValue(SelectedIndexProperty, index);
            }
            UpdateSlides();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateSlides();
        }

        private void UpdateSlides()
        {
            for (var i = 0; i < Items.Count; i++)
            {
                var container = Items[i] as TransitionerSlide ?? ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                if (container != null)
                    container.Visibility = i == SelectedIndex ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The command parameter is ignored here, so each command moves exactly one slide, while
        /// the library reads an integer parameter as the number of slides to move.
        /// </summary>
        private static void Move(object sender, ExecutedRoutedEventArgs e, int step)
        {
            var transitioner = (Transitioner)sender;
            var index = transitioner.SelectedIndex + step;
            if (index >= 0 && index < transitioner.Items.Count)
                transitioner.SetCurrentValue(SelectedIndexProperty, index);
            e.Handled = true;
        }
    }
}
