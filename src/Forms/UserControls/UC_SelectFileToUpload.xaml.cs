/*
 * Lets the user pick audio files and uploads each one as soon as it is picked, one after another
 * in the chosen order, with every row of the list showing its own progress bar, success mark or
 * error text. A row whose upload succeeded holds the server's file path in FileLocation, and its
 * Publish button stacks UC_UploadSong over this page through MainWindow.UC_Append, passing this
 * control along.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers.Model;
using DeepSoundDesktop.Helpers.Utils;
using Microsoft.Win32;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_SelectFileToUpload.xaml: the user picks audio files, each is sent to
    /// the server at once, and an uploaded one opens UC_UploadSong to enter its details and publish.
    /// </summary>
    public partial class UC_SelectFileToUpload : UserControl
    {
        private readonly MainWindow MainContext;
        /// <summary>
        /// Bound to ListSongs in the constructor; rows are only added here, so rows from earlier
        /// picks stay listed.
        /// </summary>
        private readonly ObservableCollection<SongViewModel> _songs = new ObservableCollection<SongViewModel>();

        public UC_SelectFileToUpload(MainWindow main)
        {
            try
            {
                InitializeComponent();
                MainContext = main;

                ListSongs.ItemsSource = _songs;
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private async void Btn_SelectFiles_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Multiselect = true,
                    Filter = "Audio files (*.mp3;*.wav;*.ogg;*.m4a)|*.mp3;*.wav;*.ogg;*.m4a"
                };
                // A cancelled or closed dialog returns false or null, so nothing is added.
                if (dialog.ShowDialog() != true) return;

                // ToList makes the rows once, so the objects added to the list are the same ones
                // uploaded below and their property changes reach the shown rows.
                var songs = dialog.FileNames.Select(path => new SongViewModel
                {
                    FileName = Path.GetFileName(path),
                    FileLocation = path,
                    ProgressBarVisibility = Visibility.Visible
                }).ToList();
                _songs.AddRange(songs);

                // Uploads run one at a time; UploadSong catches its own exceptions, so one failed
                // file does not stop the rest.
                foreach (var song in songs)
                    await UploadSong(song);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Sends the local file; on success FileLocation becomes the song's location on the server,
        /// which UC_UploadSong submits with the track details.
        /// </summary>
        private async Task UploadSong(SongViewModel song)
        {
            try
            {
                var (apiStatus, respond) = await RequestsAsync.Tracks.UploadSongAsync(song.FileLocation);
                // A 200 status with another response type also takes the error branch, where
                // ErrorText stays null unless the response is an ErrorObject.
                if (apiStatus == 200 && respond is UploadSongObject result)
                {
                    // From here the row no longer knows the local path; Publish passes this server
                    // path on.
                    song.FileLocation = result.FilePath;
                    song.IsUploaded = true;
                    song.ShowSuccess = Visibility.Visible;
                }
                else
                {
                    song.ErrorText = (respond as ErrorObject)?.Error;
                    song.ShowError = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                song.ErrorText = e.Message;
                song.ShowError = Visibility.Visible;
                IMethods.DisplayReportResultTrack(e);
            }
            finally
            {
                // Hides the progress bar on success, on an error response and on an exception
                // alike.
                song.ProgressBarVisibility = Visibility.Collapsed;
            }
        }

        private void Btn_Publish_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's DataContext is its row; rows still uploading or failed are ignored.
                if (!(sender is Button button) || !(button.DataContext is SongViewModel song) || !song.IsUploaded) return;

                // The title starts as the file name without its extension, e.g. "My Song.mp3"
                // gives "My Song".
                var ucUploadSong = new UC_UploadSong(MainContext, Path.GetFileNameWithoutExtension(song.FileName), song.FileLocation, this);
                MainContext.UC_Append(ucUploadSong);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
    }
}
