// Stands in for the MaterialDesignThemes.Wpf package, which is not served here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows DialogContent over its Content while IsOpen. The dialog is presented inside this control's own
    /// template (Themes/Generic.xaml: "PART_Overlay" over the content), so routed commands raised from inside the
    /// dialog bubble up to the host.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand("OpenDialog", typeof(DialogHost));
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CloseOnClickAwayProperty = DependencyProperty.Register(
            nameof(CloseOnClickAway), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));

        private UIElement _overlay;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
            CommandManager.RegisterClassCommandBinding(typeof(DialogHost),
                new CommandBinding(OpenDialogCommand, (s, e) => SetOpen(s, e, true)));
            CommandManager.RegisterClassCommandBinding(typeof(DialogHost),
                new CommandBinding(CloseDialogCommand, (s, e) => SetOpen(s, e, false)));
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool CloseOnClickAway
        {
            get => (bool)GetValue(CloseOnClickAwayProperty);
            set => SetValue(CloseOnClickAwayProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (_overlay != null)
                _overlay.MouseLeftButtonDown -= Overlay_MouseLeftButtonDown;

            base.OnApplyTemplate();

            _overlay = GetTemplateChild("PART_Overlay") as UIElement;
            if (_overlay != null)
                _overlay.MouseLeftButtonDown += Overlay_MouseLeftButtonDown;
        }

        // A press on the dimmed overlay itself (not on the dialog) closes the dialog when CloseOnClickAway.
        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CloseOnClickAway && ReferenceEquals(e.OriginalSource, _overlay))
            {
                IsOpen = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The command parameter is ignored in this stub, while the library's OpenDialogCommand
        /// shows a parameter as the dialog content and CloseDialogCommand passes its parameter on
        /// as the close result.
        /// </summary>
        private static void SetOpen(object sender, ExecutedRoutedEventArgs e, bool open)
        {
            ((DialogHost)sender).SetCurrentValue(IsOpenProperty, open);
            e.Handled = true;
        }
    }
}
