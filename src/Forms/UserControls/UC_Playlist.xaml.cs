/*
 * Shows one playlist: it reads the playlist from a JSON string, fills the header, downloads the
 * playlist's songs and binds them to the list. The constructor records whether the audio player is
 * already on this playlist, then starts GetPlaylist without waiting for it. GetPlaylist fills the
 * header through SetUp, then loads songs under a retry policy when a connection exists. LoadSongs
 * turns the response into _songList, which both play handlers pass to the audio player. The
 * whole-list button starts at the first track, and a row button starts at that row's track.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AutoMapper;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Language;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls;

public partial class UC_Playlist
{
    /// <summary>
    /// Replaced by a new collection in LoadSongs, so the play handlers always pass the filtered
    /// list from the latest load; until a load succeeds it is empty.
    /// </summary>
    private ObservableCollection<SongDataClass> _songList = new ObservableCollection<SongDataClass>();
    private readonly MainWindow MainContext;
    /// <summary>
    /// Set only in the constructor; LoadSongs reads it to decide which row shows the disc icon.
    /// </summary>
    private readonly bool isCurrentlyPlayingThisPlaylist;
    
    private readonly PlaylistDataObject playlistData;
    /// <summary>
    /// data must hold a JSON PlaylistDataObject; the list stays collapsed and the progress bar
    /// visible until loading ends.
    /// </summary>
    public UC_Playlist(MainWindow main, string data)
    {
        try
        {
            InitializeComponent();
            MainContext = main;
            ListSongs.Visibility = Visibility.Collapsed;
            ProgressBar.Visibility = Visibility.Visible;

            // If the JSON is the literal null, nothing loads and the progress bar stays visible;
            // malformed JSON throws into the catch below.
            playlistData = Newtonsoft.Json.JsonConvert.DeserializeObject<PlaylistDataObject>(data);
            if (playlistData is not null)
            {
                // Ids are compared as strings, which matches the Id.ToString() value that
                // BtnPlay_OnClick stores.
                if (MainContext.AudioPlayer.PlayingPlaylistId.Equals(playlistData.Id.ToString()))
                {
                    isCurrentlyPlayingThisPlaylist = true;

                    if (MainContext.AudioPlayer.isPlaying)
                    { 
                        btnPlay.Content = LocalResource.btn_Pause;
                    }
                }
                 
                // This call is not awaited, so the constructor returns before any song arrives;
                // GetPlaylist catches its own errors.
                GetPlaylist();
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private async void GetPlaylist()
    {
        try
        {
            // SetUp runs on a pool thread but marshals its work to the dispatcher; awaiting it
            // fills the header before the song request starts.
            await Task.Run(SetUp);
             
            if (IMethods.CheckForInternetConnection())
            {
                // LoadPlaylistSongs throws on any status other than 200, which is how the policy
                // sees a failed attempt.
                await PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                {
                    () => LoadPlaylistSongs(playlistData.Id)
                }, 4, 4);
            }
            else
            {
                // Offline there is no request and no retry; only the style changes and the spinner
                // hides.
                ListSongs.Style =(Style)FindResource("StyleNoConnection");
                ProgressBar.Visibility = Visibility.Hidden;
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private async Task LoadPlaylistSongs(int id)
    {
        var (apiStatus, respond) = await RequestsAsync.Playlist.GetPlaylistSongsAsync(id.ToString());
        switch (apiStatus)
        {
            case 200:
            {
                if (respond is PlaylistSongsObject songs)
                {
                    LoadSongs(songs);
                }
                break;
            }
            default:
                // A 200 answer that is not a PlaylistSongsObject falls through silently and leaves
                // the progress bar showing.
                throw new Exception();
        }
    }
     
    private void LoadSongs(PlaylistSongsObject songs)
    {
        try
        {
            // A null or empty song list both take the no-content branch.
            if (songs.Songs?.Count > 0)
            {
                // SongCounter is each song's position in the unfiltered response, so if the second
                // of three songs is later removed, the remaining rows show 1 and 3. A row gets the
                // disc icon only if this playlist is playing, its AudioId equals the current
                // track's and the player has audio; every other row gets the play icon.
                var list = songs.Songs?.Select(SongClass => new SongDataClass
                {
                    Id = SongClass.Id,
                    Thumbnail = SongClass.Thumbnail,
                    Url = SongClass.Url,
                    Time = SongClass.Time,
                    AudioId = SongClass.AudioId,
                    CategoryName = SongClass.CategoryName,
                    Price = SongClass.Price,
                    IsOwner = SongClass.IsOwner,
                    IsPurchased = SongClass.IsPurchased,
                    AgeRestriction = SongClass.AgeRestriction,
                    AlbumId = SongClass.AlbumId,
                    ArtistId = SongClass.ArtistId,
                    AudioLocation = SongClass.AudioLocation,
                    AudioLocationOriginal = SongClass.AudioLocationOriginal,
                    Availability = SongClass.Availability,
                    CategoryId = SongClass.CategoryId,
                    CountComment = SongClass.CountComment,
                    CountFavorite = SongClass.CountFavorite,
                    CountLikes = SongClass.CountLikes,
                    Views = SongClass.Views,
                    CountShares = SongClass.CountShares,
                    DarkWave = SongClass.DarkWave,
                    CountViews = SongClass.CountViews,
                    Description = IMethods.HtmlDecodestring(SongClass.Description),
                    Duration = SongClass.Duration,
                    Size = SongClass.Size,
                    Shares = SongClass.Shares,
                    IsFavoriated = SongClass.IsFavoriated,
                    Spotlight = SongClass.Spotlight,
                    Registered = SongClass.Registered,
                    Tags = SongClass.Tags,
                    Title = IMethods.HtmlDecodestring(SongClass.Title),
                    UserId = SongClass.UserId,
                    ThumbnailOriginal = SongClass.ThumbnailOriginal,
                    TimeFormatted = SongClass.TimeFormatted,
                    LightWave = SongClass.LightWave,
                    SecureUrl = SongClass.SecureUrl,
                    TagsDefault = SongClass.TagsDefault,
                    Publisher = SongClass.Publisher,
                    Comments = SongClass.Comments,
                    SongArray = SongClass.SongArray,
                    TagsArray = SongClass.TagsArray,
                    TagsFiltered = SongClass.TagsFiltered,
                    CanListen = SongClass.CanListen,
                    isPlaying = isCurrentlyPlayingThisPlaylist && MainContext.CurrentTrack.AudioId.Equals(SongClass.AudioId) && MainContext.AudioPlayer.HasAudio ? PackIconKind.DiscPlayer : PackIconKind.Play,
                    SongCounter = songs.Songs.IndexOf(SongClass) + 1
                }).ToList();

                // Tracks whose AudioLocation is not a well-formed relative or absolute URI are
                // dropped, including a null one, before counting or binding.
                list.RemoveAll(track => Uri.IsWellFormedUriString(track.AudioLocation, UriKind.RelativeOrAbsolute) == false);

                _songList = new ObservableCollection<SongDataClass>(list);
                // The count shown is taken after filtering; if every track was removed it reads 0
                // while the empty list is still shown.
                SongCount.Text = _songList.Count + " " + LocalResource.label_Songs;
                ListSongs.ItemsSource = _songList;
                btnPlay.Visibility = Visibility.Visible;
                  
                ListSongs.Visibility = Visibility.Visible; 
                ProgressBar.Visibility = Visibility.Hidden;
            }
            else
            {
                ProgressBar.Visibility = Visibility.Hidden;
                ListSongs.Style = (Style)FindResource("StyleNoContent");
            }
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
        }
    }
    
    private void SetUp()
    {
        try
        {
            Dispatcher.Invoke(() =>
            {
                // Invoke is needed because SetUp runs through Task.Run, off the UI thread, and
                // these are UI elements.
                Avatar.ImageSource = IMethods.GetImageFromCache("Playlists", playlistData.ThumbnailReady);
                ListName.Text = playlistData.Name;
                TimeAgo.Text = IMethods.Time.TimeAgo(playlistData.Time);
                if (playlistData.Publisher != null)
                { 
                    // The header stays empty when the playlist has no publisher.
                    PublisherName.Text = playlistData.Publisher.Value.PublisherClass.Name;
                }
            });
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            {
                IMethods.SetPlayedButton(button);
            }

            // Index 0 is the first track remaining after filtering; the playlist id is stored
            // afterwards so a later UC_Playlist for the same id sees it as playing.
            MainContext.AudioPlayer.InitializePlaylist(_songList,playlistData.Id.ToString(), 0);
            MainContext.AudioPlayer.PlayingPlaylistId = playlistData.Id.ToString();
        }
        catch (Exception exception)
        {
            // On failure a Pause caption goes back to Play, so the button does not claim playback
            // that never started.
            if (Equals(this.btnPlay.Content, LocalResource.btn_Pause))
                this.btnPlay.Content = LocalResource.btn_Play;
                
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void Btn_Return_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Asks the main window to take this control off its stack of appended views.
            MainContext.UC_RemoveAppended(this);
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            {
                var item = button.DataContext;

                // ContainerFromItem returns null when the row has no generated container, and then
                // the click does nothing.
                if (this.ListSongs.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem myContent)
                { 
                    myContent.IsSelected = true;
                    if (myContent.DataContext is SongDataClass track)
                    {
                        // The song is shown on a pool thread; the continuation starts the playlist
                        // once that task ends, whatever its outcome.
                        Task.Run(() =>
                        {
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(track));
                        }).ContinueWith((i) =>
                        {
                            // The start index is the track's place in _songList, so clicking the
                            // third visible row starts at index 2.
                            MainContext.AudioPlayer.InitializePlaylist(_songList,playlistData.Id.ToString(), _songList.IndexOf(track));
                        });
                    }
                }
            }
        }
        catch (Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }
    }
     
}
