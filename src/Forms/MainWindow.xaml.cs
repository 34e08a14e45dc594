using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Forms.UserControls;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using MaterialDesignThemes.Wpf;

namespace DeepSoundDesktop.Forms
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the left menu switches the page shown in the content
    /// area, screens opened from a page are stacked over it (UC_Append / UC_RemoveAppended), and the
    /// bottom bar drives the AudioPlayer.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Variables

        /// <summary>
        /// Set by the caller right after construction; shown as the first page on Loaded.
        /// </summary>
        public UC_Home _ucHome;

        public AudioPlayer AudioPlayer;

        public SoundDataObject CurrentTrack;

        /// <summary>
        /// Holds the UC_Favourites page once the menu has created it.
        /// </summary>
        public ObservableCollection<UserControl> UcFavouritesList { get; } = new ObservableCollection<UserControl>();

        private UC_Discover _ucDiscover;
        private UC_Genres _ucGenres;
        private UC_Music _ucMusic;
        private UC_RecentlyPlayed _ucRecentlyPlayed;
        private UC_MyPlaylists _ucMyPlaylists;
        private UC_ImportMusic _ucImportMusic;
        private UC_SelectFileToUpload _ucSelectFileToUpload;
        private UC_Search _ucSearch;

        /// <summary>
        /// The page chosen in the menu (or the search page); appended pages lie over it.
        /// </summary>
        private UserControl _menuPage;
        private readonly List<UserControl> _appendedPages = new List<UserControl>();

        private bool _isLoggingOut;

        #endregion

        #region General

        public MainWindow()
        {
            try
            {
                // Created before InitializeComponent: the XAML event handlers use it.
                AudioPlayer = new AudioPlayer(this);

                InitializeComponent();

                BtnImport.Visibility = AppSettings.ShowButtonImportSong ? Visibility.Visible : Visibility.Collapsed;
                BtnUpload.Visibility = AppSettings.ShowButtonUploadSingleSong ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FlowDirection = AppSettings.FlowDirectionRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

                ShowPage(_ucHome);

                // UC_MyPlaylists fetches the user's playlists in its static constructor on a worker
                // thread and fills the collection its page binds on the UI thread; run it now, so
                // the add-to-playlist button has the playlists before the page is first opened.
                RuntimeHelpers.RunClassConstructor(typeof(UC_MyPlaylists).TypeHandle);

                TxtUsername.Text = UserDetails.Username;
                ImageAvatar.ImageSource = IMethods.GetImageFromCache("Users", UserDetails.Avatar);

                await new ApiHelper(this, Dispatcher).GetOptions_Async();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            try
            {
                AudioPlayer.Dispose();

                // The login form is only hidden, so closing this window alone would not end the app.
                if (!_isLoggingOut)
                    Application.Current.Shutdown();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion

        #region Pages

        private void ShowPage(UserControl page)
        {
            if (page == null) return;

            _appendedPages.Clear();
            _menuPage = page;
            ContentArea.Content = page;
        }

        public void UC_Append(UserControl uc)
        {
            try
            {
                if (uc == null) return;

                _appendedPages.Remove(uc);
                _appendedPages.Add(uc);
                ContentArea.Content = uc;
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        public void UC_RemoveAppended(UserControl uc)
        {
            try
            {
                if (uc == null || !_appendedPages.Remove(uc)) return;

                ContentArea.Content = _appendedPages.LastOrDefault() ?? _menuPage;
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void MenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender == BtnHome)
                {
                    ShowPage(_ucHome);
                }
                else if (sender == BtnDiscover)
                {
                    ShowPage(_ucDiscover ??= new UC_Discover(this));
                }
                else if (sender == BtnGenres)
                {
                    ShowPage(_ucGenres ??= new UC_Genres(this));
                }
                else if (sender == BtnMusic)
                {
                    ShowPage(_ucMusic ??= new UC_Music(this));
                }
                else if (sender == BtnFavourites)
                {
                    var favourites = UcFavouritesList.FirstOrDefault();
                    if (favourites == null)
                    {
                        favourites = new UC_Favourites(this);
                        UcFavouritesList.Add(favourites);
                    }

                    ShowPage(favourites);
                }
                else if (sender == BtnRecentlyPlayed)
                {
                    ShowPage(_ucRecentlyPlayed ??= new UC_RecentlyPlayed(this));
                }
                else if (sender == BtnMyPlaylists)
                {
                    ShowPage(_ucMyPlaylists ??= new UC_MyPlaylists(this));
                }
                // Import and upload open over the current page: their follow-up screens remove
                // both on success, which returns the user to that page.
                else if (sender == BtnImport)
                {
                    UC_Append(_ucImportMusic ??= new UC_ImportMusic(this));
                }
                else if (sender == BtnUpload)
                {
                    UC_Append(_ucSelectFileToUpload ??= new UC_SelectFileToUpload(this));
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private async void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Enter || string.IsNullOrWhiteSpace(SearchTextBox.Text)) return;

                ShowPage(_ucSearch ??= new UC_Search(this));
                await _ucSearch.SearchAsync(SearchTextBox.Text);
            }
            catch (Exception exception)
            {
                // SearchAsync throws on a failed request before it hides the bar.
                SearchProgressBar.Visibility = Visibility.Collapsed;
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private async void BtnLogout_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                await new ApiHelper(this, Dispatcher).LogoutUserAsync();

                // The list is static: the next user's must not start from this one's playlists.
                UC_MyPlaylists._myPlaylists.Clear();

                // Static too, and the next user's page starts from it when the database holds none.
                UC_RecentlyPlayed._recentlyPlayed.Clear();

                // Static as well; their songs carry this user's IsOwner/IsPurchased and /listen/ URLs.
                UC_Music._topSongs.Clear();
                UC_Music._bestNewReleases.Clear();
                UC_Music._latestSongs.Clear();
                UC_Genres._genresMusicList.Clear();
                UC_Genres._previousPlayed.Clear();

                var loginForm = Application.Current.Windows.OfType<LoginForm>().FirstOrDefault() ?? new LoginForm();
                loginForm.Show();

                _isLoggingOut = true;
                Close();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion

        #region Player

        public void DisplaySongOnUi(SoundDataObject song)
        {
            try
            {
                if (song == null) return;

                CurrentTrack = song;

                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        TxtSongTitle.Text = IMethods.HtmlDecodestring(song.Title);
                        TxtSongArtist.Text = IMethods.HtmlDecodestring(song.Publisher?.Name);
                        ImageSongCover.Source = IMethods.GetImageFromCache("Songs", song.Thumbnail);
                    }
                    catch (Exception e)
                    {
                        IMethods.DisplayReportResultTrack(e);
                    }
                });
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void BtnPlayPause_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                AudioPlayer.TogglePlayPause();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnPrevious_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentTrack == null) return;

                // Opening the next stream can take a while, so it runs off the UI thread like the
                // screens' own play calls.
                Task.Run(AudioPlayer.PreviousSong);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentTrack == null) return;

                Task.Run(AudioPlayer.NextSong);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnShuffle_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShuffleList also switches the icon inside BtnShuffle.
                AudioPlayer.ShuffleList();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnRepeat_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                AudioPlayer.isRepeat = !AudioPlayer.isRepeat;
                IconRepeat.Kind = AudioPlayer.isRepeat ? PackIconKind.Repeat : PackIconKind.RepeatOff;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void SliderSongProgress_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The player's timer moves the slider every second; only a release of the mouse on it
                // (a click on the track or the end of a thumb drag) is a seek by the user.
                if (AudioPlayer.GetLengthInSeconds() > 0)
                    AudioPlayer.SetPosition(SliderSongProgress.Value);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void SliderVolume_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                AudioPlayer.SetAudioVolume((float)e.NewValue);
                IconVolume.Kind = PackIconKind.VolumeHigh;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnMute_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IconVolume.Kind == PackIconKind.VolumeOff)
                {
                    AudioPlayer.SetAudioVolume((float)SliderVolume.Value);
                    IconVolume.Kind = PackIconKind.VolumeHigh;
                }
                else
                {
                    AudioPlayer.SetAudioMute();
                    IconVolume.Kind = PackIconKind.VolumeOff;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void BtnAddToPlaylist_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentTrack == null) return;

                // Built on each click: UC_MyPlaylists replaces its list object when it reloads.
                var menu = new ContextMenu { PlacementTarget = btnAddToPlaylist, Placement = PlacementMode.Top };
                foreach (var playlist in UC_MyPlaylists._myPlaylists)
                {
                    var item = new MenuItem { Header = playlist.Name, Tag = playlist.Id.ToString() };
                    item.Click += PlaylistMenuItem_OnClick;
                    menu.Items.Add(item);
                }

                menu.IsOpen = true;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private async void PlaylistMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentTrack == null || !(sender is MenuItem item)) return;

                await new ApiHelper(this, Dispatcher).AddToPlaylist(CurrentTrack.Id.ToString(), item.Tag.ToString());
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Called when the free part of a paid song is over: asks the user to buy it on the website.
        /// </summary>
        public void ShowPaidSongPopOut()
        {
            try
            {
                Dispatcher.Invoke(() => PaidSongDialog.IsOpen = true);
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void BtnPurchaseSong_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                PaidSongDialog.IsOpen = false;

                var uri = AudioPlayer.GetCurrentSongUri();
                if (string.IsNullOrEmpty(uri)) return;

                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion
    }
}
