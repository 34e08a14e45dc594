/*
 * Imports a track from a user-entered URL. The button handler disables the import button, rejects
 * a blank URL, then awaits ImportAsync. On status 200 with an ImportTrackObject, it clears the box
 * and either shows a conversion notice or appends an edit view for the returned data to the main
 * window. Other statuses go to the shared error display, exceptions go to the report helper, and
 * the button is always re-enabled afterwards.
 */
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Logique d'interaction pour UC_ImportMusic.xaml
    /// </summary>
    public partial class UC_ImportMusic : UserControl
    {
        /// <summary>
        /// Lets this control append the edit view and pass error responses through the main window.
        /// </summary>
        private readonly MainWindow MainContext;

        public UC_ImportMusic(MainWindow main)
        { 
            MainContext = main;
            InitializeComponent(); 
        }

        private void ShowMessage(string message = "")
        {
            MessageBox.Show(message);
        }

        private async void BtnImport(object sender, RoutedEventArgs e)
        {
            ResourceManager rm = new ResourceManager("DeepSoundDesktop.Language.LocalResource", System.Reflection.Assembly.GetExecutingAssembly());

            try
            {
                ControlHelper.SetEnabled(btn_Import, false, rm.GetString("lblPleaseWait"));

                if (string.IsNullOrWhiteSpace(MusicUrlTextBox.Text))
                {
                    ShowMessage(rm.GetString("lblEmptyTrackUrl"));
                    // Returning here still runs the finally block, so the button comes back
                    // enabled.
                    return;
                }

                var (apiStatus, respond) = await RequestsAsync.Common.ImportAsync(MusicUrlTextBox.Text);
                switch (apiStatus)
                {
                    case 200:
                        {
                            // A 200 whose payload is not an ImportTrackObject falls through with
                            // no message or view.
                            if (respond is DeepSoundClient.Classes.Tracks.ImportTrackObject result)
                            {
                                MusicUrlTextBox.Text = string.Empty;

                                // A message containing this phrase means the track is still being
                                // converted, so only an info dialog is shown and no edit view
                                // opens.
                                if (result.Message != null && result.Message.Contains("converted to mp3 soon"))
                                {
                                    Forms.DialogHelper dialog = new Forms.DialogHelper(DeepSoundDesktop.Language.LocalResource.Lbl2_ImportSong_YoutubeMsg);
                                    dialog.ShowDialog();
                                    return;
                                }

                                // Passes this control along with the imported data so the edit
                                // view can refer back to it.
                                UC_EditImportedTrack uc_EditImportedTrack = new UC_EditImportedTrack(MainContext, result.Data, this);
                                MainContext.UC_Append(uc_EditImportedTrack);
                            }

                            break;
                        }
                    default:
                        IMethods.DisplayAndHudErrorResult(MainContext, respond);
                        break;
                }
            }
            catch (Exception ex)
            {
                IMethods.DisplayReportResultTrack(ex);
            }
            finally
            {
                // Runs after success, early return or exception, restoring the import label.
                ControlHelper.SetEnabled(btn_Import, true, rm.GetString("lblImport"));
            }
        }

    }
}
