using System.Windows;
using System.Windows.Controls;

namespace DeepSoundDesktop.Helpers
{
    public static class ControlHelper
    {
        /// <summary>
        ///     Lets a TextBox take several lines: Enter makes a new line, long lines wrap.
        /// </summary>
        public static void MakeMultiLineTextBox(TextBox textBox)
        {
            if (textBox == null) return;

            textBox.AcceptsReturn = true;
            textBox.TextWrapping = TextWrapping.Wrap;
            textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        ///     Enables or disables a button and shows the given text on it (e.g. "Please wait" while
        ///     busy, the action's name again afterwards); a null text keeps the current content.
        /// </summary>
        public static void SetEnabled(Button button, bool enabled, string text)
        {
            if (button == null) return;

            button.Dispatcher.Invoke(() =>
            {
                button.IsEnabled = enabled;
                if (text != null) button.Content = text;
            });
        }
    }
}
