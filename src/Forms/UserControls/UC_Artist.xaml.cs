/*
 * Shows an artist's profile page: the header comes from a user JSON string handed to the
 * constructor, and the albums, latest songs and playlists come from the profile API.
 * SetUpArtistPage fills the header first on a pool thread, using the Dispatcher. If a connection
 * is found, it then calls LoadProfile_API through a retry wrapper. Each of the three loaders
 * merges API results into an ObservableCollection bound to its ListBox. The first load replaces
 * the collection and rebinds it; later loads update matching items in place, add new ones at the
 * front and drop missing ones. Click handlers scroll the album strip, open or play items, follow
 * or unfollow the artist and close the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.Language;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_Artist.xaml
    /// </summary>
    public partial class UC_Artist : UserControl
    {
        /// <summary>
        /// Host window: used to push and pop user controls and to reach the audio player.
        /// </summary>
        private readonly MainWindow MainContext;
        /// <summary>
        /// Stays null when the constructor gets a null string; SetUp and BtnFollow_OnClick check
        /// for that before using it.
        /// </summary>
        private readonly DeepSoundClient.Classes.Global.UserDataObject _userData;
        /// <summary>
        /// Each of these three collections is replaced on its first load, so its ListBox's
        /// ItemsSource is reassigned at the same moment; the merge paths rely on the bound instance
        /// staying the same afterwards.
        /// </summary>
        private ObservableCollection<SongDataClass> _latestSongs = new ObservableCollection<SongDataClass>();
        private ObservableCollection<PlaylistDataClass> _playlists = new ObservableCollection<PlaylistDataClass>();
        private ObservableCollection<AlbumDataClass> _albums = new ObservableCollection<AlbumDataClass>();
        /// <summary>
        /// The user parameter is a JSON-serialized UserDataObject, the same way this control
        /// serializes playlists and albums when it opens their pages.
        /// </summary>
        public UC_Artist(MainWindow main, string user)
        {
            try
            {
                InitializeComponent();

                MainContext = main;
                if (user != null)
                    _userData = Newtonsoft.Json.JsonConvert.DeserializeObject<DeepSoundClient.Classes.Global.UserDataObject>(user);

                // SetUpArtistPage is async void, so the constructor returns before any data
                // arrives; exceptions after its first await are handled inside it, not by this
                // catch.
                SetUpArtistPage();
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Order matters: the header is filled from data already in hand, so it shows even if the
        /// network step fails or is skipped.
        /// </summary>
        private async void SetUpArtistPage()
        {
            try
            {
                // SetUp runs on a pool thread and marshals its control updates back through
                // Dispatcher.Invoke; the await resumes here on the UI thread.
                await Task.Run(SetUp);

                // When offline, only the latest-music list gets the no-connection style; the album
                // and playlist areas keep their default look.
                if (IMethods.CheckForInternetConnection())
                {
                    // LoadProfile_API throws on any non-200 status, so the retry wrapper sees that
                    // as a failed attempt and can call it again.
                    await PollyController.RunRetryPolicyFunction(new List<Func<Task>> { LoadProfile_API }, 4, 4);
                }
                else
                {
                    ListLatestMusic.Style = (Style)FindResource("StyleNoConnection");
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private async Task LoadProfile_API()
        {
            // Asks for the artist's profile with the "all" argument, which is expected to include
            // albums, latest songs and playlists in one reply.
            var (apiStatus, respond) = await RequestsAsync.User.ProfileAsync(_userData.Id.ToString(), "all");
            if (apiStatus == 200)
            {
                // A 200 status whose response isn't a ProfileObject is ignored: nothing is loaded
                // and no retry happens.
                if (respond is ProfileObject result)
                {
                    // Each loader has its own try/catch, so a failure in one section only hides
                    // that section and the other two still load.
                    LoadAlbumsList(result);
                    LoadLatestSongsList(result);
                    LoadPlaylists(result);
                }
            }
            else
            {
                // A bare exception is enough, since it only exists to signal failure to the retry
                // policy.
                throw new Exception();
            }
        }

        /// <summary>
        /// Albums holds lists, and only its first entry is used as the album list.
        /// </summary>
        private void LoadAlbumsList(ProfileObject profile)
        {
            try
            {
                // If Albums is null or empty, FirstOrDefault yields null and the lifted comparison
                // null <= 0 is false, so there is no early return. The list below is then null,
                // the foreach or ObservableCollection constructor throws, and the catch hides the
                // header.
                if (profile.Data.Albums?.FirstOrDefault()?.Count <= 0)
                {
                    AlbumsArrows.Visibility = Visibility.Collapsed;
                    lblAlbums.Visibility = Visibility.Collapsed;
                    ListAlbums.Style = (Style)FindResource("StyleNoContent");
                    return;
                }

                // Title and Description are HTML-decoded here, and the image is resolved through
                // the cache. SongCounter is display text: a count of 12 becomes "12 " followed by
                // the localized songs label.
                List<AlbumDataClass> list = profile.Data.Albums?.FirstOrDefault()?.Select(t => new AlbumDataClass()
                {
                    Id = t.Id,
                    Thumbnail = t.Thumbnail,
                    Url = t.Url,
                    Time = t.Time,
                    CategoryName = t.CategoryName,
                    Price = t.Price,
                    AlbumId = t.AlbumId,
                    CategoryId = t.CategoryId,
                    Description = IMethods.HtmlDecodestring(t.Description),
                    Registered = t.Registered,
                    Title = IMethods.HtmlDecodestring(t.Title),
                    UserId = t.UserId,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    TimeFormatted = t.TimeFormatted,
                    Publisher = t.Publisher,
                    CountSongs = t.CountSongs,
                    SongCounter = t.CountSongs + " " + LocalResource.label_Songs,
                    BitmapImageAlbum = IMethods.GetImageFromCache("Albums", t.Thumbnail),
                })?.ToList();

                // A non-empty collection means an earlier load filled it, so the data is merged
                // into the bound instance rather than replaced, which keeps the current items and
                // their containers.
                if (_albums.Count > 0)
                {
                    foreach (var item in list)
                    {
                        // Albums are matched on Id; only fields that differ are reassigned, so
                        // bound items refresh without the list being rebuilt.
                        var check = _albums.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            if (check.Thumbnail != item.Thumbnail)
                            {
                                check.Thumbnail = item.Thumbnail;
                                // The cached image is fetched again only when the thumbnail path
                                // actually changed.
                                check.BitmapImageAlbum = IMethods.GetImageFromCache("Albums", item.Thumbnail);
                            }
                            if (check.Title != item.Title)
                                check.Title = IMethods.HtmlDecodestring(item.Title);
                            // Only the display text is rebuilt from the new count.
                            if (check.CountSongs != item.CountSongs)
                                check.SongCounter = item.CountSongs + " " + LocalResource.label_Songs;
                        }
                        else
                        {
                            // New albums go to the front, one at a time, so several new ones end
                            // up in reverse response order: new A then B gives B, A, then the
                            // older items.
                            _albums.Insert(0, item);
                        }
                    }

                    // Drops albums the response no longer has: holding ids 1, 2, 3 and receiving
                    // 2, 3, 4 leaves 4, 2, 3.
                    ListUtils.RemoveAll(_albums, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // First load: the collection is created from the whole list and bound, which
                    // is why the list needs no per-item merge here.
                    _albums = new ObservableCollection<AlbumDataClass>(list);
                    ListAlbums.ItemsSource = _albums;
                }

                // Checked after both paths, so the header and arrows also hide when the merge
                // leaves nothing to show.
                if (ListAlbums.Items.Count <= 0)
                {
                    AlbumsArrows.Visibility = Visibility.Collapsed;
                    lblAlbums.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                // Any failure in projecting or merging hides the album header and arrows and
                // reports the error.
                AlbumsArrows.Visibility = Visibility.Collapsed;
                lblAlbums.Visibility = Visibility.Collapsed;
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Follows the same flow as LoadAlbumsList, and also filters out songs whose AudioLocation
        /// isn't a well-formed URI.
        /// </summary>
        private void LoadLatestSongsList(ProfileObject profile)
        {
            try
            {
                // The same null case as for albums applies here. Visibility.Hidden keeps the
                // panel's layout space, unlike the Collapsed used for albums.
                if (profile.Data.Latestsongs?.FirstOrDefault()?.Count <= 0)
                {
                    LatestSongsPanel.Visibility = Visibility.Hidden;
                    return;
                }

                List<SongDataClass> list = profile.Data.Latestsongs?.FirstOrDefault()?.Select(t => new SongDataClass()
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
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                })?.ToList();

                if (_latestSongs.Count > 0)
                {
                    foreach (var item in list)
                    {
                        // Songs with a malformed AudioLocation are neither updated nor inserted.
                        // The removal below compares against the unfiltered list, so a song
                        // already shown is kept while its id is still in the response.
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)) continue;
                        var check = _latestSongs.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            if (check.Thumbnail != item.Thumbnail)
                            {
                                check.Thumbnail = item.Thumbnail;
                                check.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                            }
                            // Title is already decoded during projection, so it is copied as is.
                            if (check.Title != item.Title)
                                check.Title = item.Title;
                            if (check.CategoryName != item.CategoryName)
                                check.CategoryName = item.CategoryName;
                        }
                        else
                        {
                            // New songs go to the front, in reverse response order when several
                            // arrive.
                            _latestSongs.Insert(0, item);
                        }
                    }
                    // Removes shown songs whose Id is missing from the response, the same rule
                    // used for albums.
                    ListUtils.RemoveAll(_latestSongs, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // The first load uses the same URI filter as the merge: with 5 songs of which
                    // 1 has a malformed location, 4 are shown.
                    list.RemoveAll(item => !Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute));

                    _latestSongs = new ObservableCollection<SongDataClass>(list);
                    // The player later gets this same collection and indexes into it, so its order
                    // is the playback order.
                    ListLatestMusic.ItemsSource = _latestSongs;
                }

                // Covers the case where every song was filtered out.
                if (ListLatestMusic.Items.Count <= 0)
                {
                    LatestSongsPanel.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                LatestSongsPanel.Visibility = Visibility.Hidden;
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Follows the same merge pattern; the playlist image comes from ThumbnailReady rather than
        /// Thumbnail.
        /// </summary>
        private void LoadPlaylists(ProfileObject profile)
        {
            try
            {
                if (profile.Data.Playlists?.FirstOrDefault()?.Count <= 0)
                {
                    PlaylistPanel.Visibility = Visibility.Hidden;
                    return;
                }

                // Only Name is HTML-decoded; the whole playlist, including Songs, is carried over
                // so it can be serialized for the playlist page.
                List<PlaylistDataClass> list = profile.Data.Playlists?.FirstOrDefault()?.Select(playlist => new PlaylistDataClass()
                {
                    Thumbnail = playlist.Thumbnail,
                    Id = playlist.Id,
                    Name = IMethods.HtmlDecodestring(playlist.Name),
                    Privacy = playlist.Privacy,
                    Time = playlist.Time,
                    Uid = playlist.Uid,
                    UserId = playlist.UserId,
                    Url = playlist.Url,
                    PrivacyText = playlist.PrivacyText,
                    Songs = playlist.Songs,
                    ThumbnailReady = playlist.ThumbnailReady,
                    Publisher = playlist.Publisher,
                    BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady),
                })?.ToList();

                if (_playlists.Count > 0)
                {
                    foreach (var item in list)
                    {
                        var check = _playlists.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            // ThumbnailReady is the field compared, because it is also the one the
                            // image is loaded from.
                            if (check.ThumbnailReady != item.ThumbnailReady)
                            {
                                check.ThumbnailReady = item.ThumbnailReady;
                                check.BitmapImage = IMethods.GetImageFromCache("Playlists", item.ThumbnailReady);
                            }
                            if (check.Name != item.Name)
                                check.Name = item.Name;
                        }
                        else
                        {
                            _playlists.Insert(0, item);
                        }

                        // This removal runs inside the loop, once per response item. Since list
                        // doesn't change, the first pass removes all stale ids and later passes
                        // find nothing more.
                        ListUtils.RemoveAll(_playlists, x => list.All(y => y.Id != x.Id));
                    }
                }
                else
                {
                    // First load: the new collection is bound to ListPlaylists.
                    _playlists = new ObservableCollection<PlaylistDataClass>(list);
                    ListPlaylists.ItemsSource = _playlists;
                }

                if (ListPlaylists.Items.Count <= 0)
                {
                    PlaylistPanel.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                PlaylistPanel.Visibility = Visibility.Hidden;
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Runs on a pool thread. Dispatcher.Invoke blocks until the UI thread has applied the
        /// header values. Empty fields leave the XAML defaults in place.
        /// </summary>
        private void SetUp()
        {
            try
            {
                if (_userData != null)
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (!string.IsNullOrEmpty(_userData.Avatar))
                            AvatarImage.ImageSource = IMethods.GetImageFromCache("Users", _userData.Avatar);

                        if (!string.IsNullOrEmpty(_userData.Name))
                            UserFullName.Text = _userData.Name;

                        if (!string.IsNullOrEmpty(_userData.About))
                            UserDescription.Text = _userData.About;

                        // IsFollowing is a string, and either "1" or "true" counts as following;
                        // otherwise the button keeps the default content that BtnFollow_OnClick
                        // compares against.
                        if (_userData.IsFollowing == "1" || _userData.IsFollowing == "true")
                            btnFollow.Content = LocalResource.btn_Following;
                    });
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Finds the first album whose right edge lies past the list's right edge, then selects it
        /// and scrolls it into view. Example: a list at X=100 and 600 wide ends at 700, so an item
        /// at 650 and 100 wide (right edge 750) is chosen.
        /// </summary>
        private void Btn_ScrollRightAlbum_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewableArea = ListAlbums.TransformToAncestor(this).Transform(new Point(0, 0));
                for (int i = 0; i < ListAlbums.Items.Count; i++)
                {
                    // Containers that aren't generated, such as virtualized items, come back null
                    // and are skipped.
                    if (ListAlbums.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem item)
                    {
                        var itemLeft = item.TransformToAncestor(this).Transform(new Point(0, 0)).X;

                        //check to see if item-right is outside viewable area.
                        if (itemLeft + item.ActualWidth > viewableArea.X + ListAlbums.ActualWidth)
                        {
                            // Selecting the item is a side effect of scrolling, and ScrollIntoView
                            // takes the selected item.
                            ListAlbums.SelectedIndex = i;
                            ListAlbums.ScrollIntoView(ListAlbums.SelectedItem);
                            break; //element found and scrolled to
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Scans from the last album backwards, so the nearest item cut off at the left is chosen.
        /// With the list at X=100, items starting at 40 and -80 are both clipped, and the one at 40
        /// wins.
        /// </summary>
        private void Btn_ScrollLeftAlbum_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewableArea = ListAlbums.TransformToAncestor(this).Transform(new Point(0, 0));
                for (int i = ListAlbums.Items.Count - 1; i >= 0; i--)
                {
                    if (ListAlbums.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem item)
                    {
                        var itemLeft = item.TransformToAncestor(this).Transform(new Point(0, 0)).X;

                        //check to see if item-left is outside viewable area.
                        if (itemLeft < viewableArea.X)
                        {
                            ListAlbums.SelectedIndex = i;
                            ListAlbums.ScrollIntoView(ListAlbums.SelectedItem);
                            break; //element found and scrolled to
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// One handler serves play buttons in all three lists. The button's DataContext is looked
        /// up in each list, and ContainerFromItem returns a container only in the list that holds
        /// it.
        /// </summary>
        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only buttons tagged "Play/Stop" act; Tag is assumed non-null here.
                if (sender is Button button && button.Tag.Equals("Play/Stop"))
                {
                    var data = button.DataContext;

                    //playlist
                    if (ListPlaylists.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem Playlist)
                    {
                        // The row is always selected. The page opens or playback starts only when
                        // the button shows a PackIcon, and otherwise the handler returns at once,
                        // which also skips the later checks.
                        Playlist.IsSelected = true;

                        if (button.Content is not PackIcon) return;


                        var CurrentDataPlaylist = Playlist.DataContext as PlaylistDataClass;
                        if (CurrentDataPlaylist != null)
                        {
                            var json = JsonConvert.SerializeObject(CurrentDataPlaylist);

                            // The playlist page gets its data as JSON, the same way this control
                            // receives its user.
                            UC_Playlist ucPlaylist = new UC_Playlist(MainContext, json);
                            MainContext.UC_Append(ucPlaylist);
                        }
                    }

                    //Latest Music
                    if (ListLatestMusic.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem LatestMusicSongs)
                    {
                        LatestMusicSongs.IsSelected = true;

                        if (button.Content is not PackIcon) return;

                        if (LatestMusicSongs.DataContext is SongDataClass latestSong)
                        {
                            // DisplaySongOnUi runs on a pool thread, and the continuation starts
                            // only after it ends, so the song is shown before the queue is built.
                            // The queue is the whole latest-songs collection, keyed by the
                            // artist's id, starting at the clicked song's index.
                            Task.Run(() =>
                            {
                                MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(latestSong));
                            }).ContinueWith((i) =>
                            {
                                MainContext.AudioPlayer.InitializeTracks(_latestSongs, "_latestSongs?UserId=" + _userData.Id, _latestSongs.IndexOf(latestSong), true);
                            });
                        }
                    }
                    //Albums
                    else if (ListAlbums.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem albums)
                    {
                        albums.IsSelected = true;

                        if (button.Content is not PackIcon) return;

                        // Opens the album page with the album serialized to JSON and pushed onto
                        // the host.
                        if (albums.DataContext is AlbumDataClass Album)
                        {
                            var json = JsonConvert.SerializeObject(Album);

                            UC_Album album = new UC_Album(MainContext, json);
                            MainContext.UC_Append(album);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void Btn_Return_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks the host to remove this control, returning to the previous view.
                MainContext.UC_RemoveAppended(this);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// The label is flipped at once and the API call is started without awaiting it. Errors
        /// from that call don't reach this catch, and the label isn't restored if the call fails.
        /// </summary>
        private void BtnFollow_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var apiHelpers = new ApiHelper(MainContext, Dispatcher);
                if (_userData == null) return;
                // Any content other than the exact Follow text, including the initial Following
                // label set in SetUp, leads to an unfollow.
                if (btnFollow.Content.Equals(LocalResource.btn_Follow))
                {
                    btnFollow.Content = LocalResource.btn_Following;
                    apiHelpers.FollowUnfollowUser(_userData.Id.ToString(), true).ConfigureAwait(false);
                }
                else
                {
                    btnFollow.Content = LocalResource.btn_Follow;
                    apiHelpers.FollowUnfollowUser(_userData.Id.ToString(), false).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
    }
}
