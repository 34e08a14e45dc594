using System;
using System.Windows;
using DeepSoundDesktop.Functions;

namespace DeepSoundDesktop.Forms
{
    /// <summary>
    /// A small modal window that shows one message and an OK button (opened with ShowDialog).
    /// </summary>
    public partial class DialogHelper : Window
    {
        public DialogHelper(string message)
        {
            try
            {
                InitializeComponent();
                TxtMessage.Text = message;
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
