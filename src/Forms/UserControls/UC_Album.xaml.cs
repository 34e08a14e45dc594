/*
 * Shows one album's header and song list inside the main window and starts playback of that album.
 * The constructor reads the album from JSON, checks whether the main window's audio player already
 * has this album loaded, fills the header through SetUp and starts LoadAlbumsSongs without
 * awaiting it. The loader filters, numbers and marks the songs, then binds them to ListSongs. The
 * play button and each song row's button pass the same _songList and album id to
 * AudioPlayer.InitializeAlbum, so playback follows the list exactly as it was filtered here.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Language;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_Album.xaml
    /// </summary>
    public partial class UC_Album : UserControl
    {
        private readonly MainWindow MainContext;
        /// <summary>
        /// Set once in the constructor; LoadAlbumsSongs reads it to decide which song row gets the
        /// pause icon.
        /// </summary>
        private readonly bool isCurrentlyPlayingThisAlbum;
        private readonly DataAlbumsObject albumData;
        /// <summary>
        /// Starts empty and is replaced by a new collection when songs load, so a play click before
        /// loading finishes passes an empty list to the player.
        /// </summary>
        private ObservableCollection<SongDataClass> _songList = new ObservableCollection<SongDataClass>();

        public UC_Album(MainWindow main, string data)
        {
            try
            {
                InitializeComponent();

                MainContext = main;

                // The list stays hidden and the progress bar visible until LoadAlbumsSongs
                // finishes; each path through that method, including its catch, collapses the
                // progress bar.
                ListSongs.Visibility = Visibility.Hidden;
                ProgressBar.Visibility = Visibility.Visible;

                // The album arrives as a JSON string; if it deserializes to null, neither SetUp
                // nor the loader runs, so the progress bar stays visible and the list stays
                // hidden.
                albumData = JsonConvert.DeserializeObject<DataAlbumsObject>(data);
                if (albumData != null)
                {
                    // Album ids are compared as strings, matching how BtnPlay_OnClick stores
                    // PlayingAlbumId, so reopening the album that is playing shows its current
                    // state.
                    if (MainContext.AudioPlayer.PlayingAlbumId.Equals(albumData.Id.ToString()))
                    {
                        isCurrentlyPlayingThisAlbum = true;

                        if (MainContext.AudioPlayer.isPlaying)
                        {
                            btnPlay.Content = LocalResource.btn_Pause;
                        }
                    }

                    // The returned task is not awaited, so SetUp fills the header right away while
                    // songs are still being fetched; the loader catches its own exceptions.
                    LoadAlbumsSongs(albumData.Id).ConfigureAwait(false);
                    SetUp();
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        private void SetUp()
        {
            try
            {
                // Invoke runs the header updates on the control's UI thread and waits for them to
                // finish.
                Dispatcher?.Invoke(() =>
                {
                    Avatar.ImageSource = IMethods.GetImageFromCache("Albums", albumData.Thumbnail);
                    ListName.Text = IMethods.HtmlDecodestring(albumData.Title);
                    // Publisher is optional; without it PublisherName keeps whatever text the XAML
                    // gives it.
                    TimeAgo.Text = IMethods.Time.TimeAgo(albumData.Time);

                    if (albumData.Publisher != null)
                    {
                        PublisherName.Text = IMethods.HtmlDecodestring(albumData.Publisher.Name);
                    }
                });
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        private async Task LoadAlbumsSongs(long id)
        {
            try
            {
                // With no connection no request is sent and only the progress bar is hidden, so
                // the list stays hidden and empty.
                if (IMethods.CheckForInternetConnection())
                {
                    var (apiStatus, respond) = await RequestsAsync.Albums.GetAlbumSongsAsync(id.ToString());
                    switch (apiStatus)
                    {
                        case 200:
                        {
                            if (respond is GetAlbumSongsObject result)
                            {
                                // A null or empty Songs list goes to the else branch, which
                                // applies the StyleNoContent style instead of binding items.
                                if (result.Songs?.Count > 0)
                                {
                                    // Each API song is copied field by field into a SongDataClass;
                                    // only Description and Title are HTML-decoded, and all other
                                    // fields are passed through unchanged.
                                    var list = result.Songs.Select(t => new SongDataClass
                                    {
                                        Id = t.Id,
                                        Thumbnail = t.Thumbnail,
                                        Url = t.Url,
                                        Time = t.Time,
                                        AudioId = t.AudioId,
                                        CategoryName = t.CategoryName,
                                        Price = t.Price,
                                        IsOwner = t.IsOwner,
                                        IsPurchased = t.IsPurchased,
                                        AgeRestriction = t.AgeRestriction,
                                        AlbumId = t.AlbumId,
                                        ArtistId = t.ArtistId,
                                        AudioLocation = t.AudioLocation,
                                        AudioLocationOriginal = t.AudioLocationOriginal,
                                        Availability = t.Availability,
                                        CategoryId = t.CategoryId,
                                        CountComment = t.CountComment,
                                        CountFavorite = t.CountFavorite,
                                        CountLikes = t.CountLikes,
                                        Views = t.Views,
                                        CountShares = t.CountShares,
                                        DarkWave = t.DarkWave,
                                        CountViews = t.CountViews,
                                        Description = IMethods.HtmlDecodestring(t.Description),
                                        Duration = t.Duration,
                                        Size = t.Size,
                                        Shares = t.Shares,
                                        IsFavoriated = t.IsFavoriated,
                                        Spotlight = t.Spotlight,
                                        Registered = t.Registered,
                                        Tags = t.Tags,
                                        Title = IMethods.HtmlDecodestring(t.Title),
                                        UserId = t.UserId,
                                        ThumbnailOriginal = t.ThumbnailOriginal,
                                        TimeFormatted = t.TimeFormatted,
                                        LightWave = t.LightWave,
                                        SecureUrl = t.SecureUrl,
                                        TagsDefault = t.TagsDefault,
                                        Publisher = t.Publisher,
                                        Comments = t.Comments,
                                        SongArray = t.SongArray,
                                        TagsArray = t.TagsArray,
                                        TagsFiltered = t.TagsFiltered,
                                        CanListen = t.CanListen,
                                    }).ToList();

                                    _songList = new ObservableCollection<SongDataClass>(list);
                                    // Iterating over a ToList copy lets songs be removed from
                                    // _songList inside the loop without invalidating the
                                    // enumerator.
                                    foreach (var song in _songList.ToList())
                                    {
                                        // Songs whose AudioLocation is not a well-formed relative
                                        // or absolute URI are dropped, so they never reach the
                                        // player or the song count.
                                        var validUrl = Uri.IsWellFormedUriString(song.AudioLocation, UriKind.RelativeOrAbsolute);
                                        if (validUrl == false)
                                        {
                                            _songList.Remove(song);
                                            continue;
                                        }

                                        // The counter is taken after earlier removals, so
                                        // numbering stays consecutive; for songs A (bad URI), B
                                        // and C, A is removed, B gets 1 and C gets 2.
                                        song.SongCounter = _songList.IndexOf(song) + 1;
                                        // The pause icon is shown only when this album was already
                                        // playing at construction, the current track's AudioId
                                        // matches this song and the player has audio loaded; every
                                        // other song gets the play icon.
                                        if (isCurrentlyPlayingThisAlbum && MainContext.CurrentTrack.AudioId.Equals(song.AudioId) && MainContext.AudioPlayer.HasAudio)
                                        {
                                            song.isPlaying = MaterialDesignThemes.Wpf.PackIconKind.PauseCircle;
                                        }
                                        else
                                        {
                                            song.isPlaying = MaterialDesignThemes.Wpf.PackIconKind.PlayCircle;
                                        }
                                    }

                                    Dispatcher?.Invoke(() =>
                                    {
                                        // The count reflects the list after invalid songs were
                                        // removed, not the number the API returned.
                                        SongCount.Text = _songList.Count + " " + LocalResource.label_Songs;

                                        ListSongs.ItemsSource = _songList;
                                        btnPlay.Visibility = Visibility.Visible;
                                        ListSongs.Visibility = Visibility.Visible;
                                        ProgressBar.Visibility = Visibility.Collapsed;
                                    });
                                }
                                else
                                {
                                    Dispatcher?.Invoke(() =>
                                    {
                                        ProgressBar.Visibility = Visibility.Collapsed;
                                        ListSongs.Style = (Style)FindResource("StyleNoContent");
                                    });

                                    ListSongs.Style = (Style)FindResource("StyleNoContent");
                                }
                            }

                            break;
                        }
                        // A 400 response that carries an ErrorObject is ignored, and so are status
                        // codes with no case; all of them fall through to hiding the progress bar.
                        case 400 when respond is ErrorObject:
                        {
                            break;
                        }
                        case 404:
                            // A 404 response is passed as text to the error report instead of
                            // being thrown.
                            IMethods.DisplayReportResultTrack(respond.ToString());
                            break;
                    }

                    Dispatcher?.Invoke(() => { ProgressBar.Visibility = Visibility.Collapsed; });
                }
                else
                {
                    Dispatcher?.Invoke(() => { ProgressBar.Visibility = Visibility.Collapsed; });
                }
            }
            catch (Exception e)
            {
                // The progress bar is hidden before the error is reported, so a failed load does
                // not leave the spinner running.
                Dispatcher?.Invoke(() => { ProgressBar.Visibility = Visibility.Collapsed; });
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    button.SetPlayedButton();
                }

                // The whole album is queued from index 0 and PlayingAlbumId is recorded
                // afterwards, which is what the constructor checks when this album is opened
                // again.
                MainContext.AudioPlayer.InitializeAlbum(_songList, albumData.Id.ToString(), 0);
                MainContext.AudioPlayer.PlayingAlbumId = albumData.Id.ToString();
            }
            catch (Exception exception)
            {
                // If playback setup fails after the button already shows the pause label, the
                // label is set back to play so the button does not show pause when nothing
                // started.
                if (btnPlay.Content.Equals(LocalResource.btn_Pause))
                {
                    btnPlay.Content = LocalResource.btn_Play;
                }

                exception.DisplayReportResultTrack();
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    // The clicked button's DataContext is the song item of its row, which is used
                    // to find that row's ListBoxItem.
                    var data = button.DataContext;

                    // If no container exists for the item, the click does nothing.
                    if (ListSongs.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem listBoxItem)
                    {
                        listBoxItem.IsSelected = true;
                        if (listBoxItem.DataContext is SongDataClass item)
                        {
                            // The song is mapped to SoundDataObject for the main window's display,
                            // and then the full album is queued starting at the clicked song's
                            // position in _songList.
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(item));
                            MainContext.AudioPlayer.InitializeAlbum(_songList, albumData.Id.ToString(), _songList.IndexOf(item));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        private void Btn_Return_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The main window removes this control from its appended views, which returns the
                // user to the previous view.
                MainContext.UC_RemoveAppended(this);
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
    }
}
