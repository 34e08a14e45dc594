/*
 * Shows the signed-in user's favourite songs, first from the local SQLite cache and then from the
 * server when a connection is available. GetFavorites drives loading: GetFavourites_Async fills
 * the shared _favourites collection from the cache, then GetFavourites_API fetches the first page
 * and hands it to LoadFavouritesList. LoadFavouritesList merges or replaces the list, updates the
 * count label and writes the whole list back to the cache. The play button passes the chosen song,
 * along with the full list as the track queue, to the main window's player.
 */
using AutoMapper;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using static DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static DeepSoundDesktop.Functions.IMethods;
using static DeepSoundDesktop.Functions.PollyController;

namespace DeepSoundDesktop.Forms.UserControls;

/// <summary>
/// Interaction logic for UC_Favourites.xaml
/// </summary>
public partial class UC_Favourites : UserControl
{
    /// <summary>
    /// Main window that owns the audio player and the now-playing display; the play handler uses
    /// it.
    /// </summary>
    private readonly MainWindow MainContext;

    /// <summary>
    /// Shared list bound to ListFavorites. It is reassigned by the cache load and by the first
    /// server load, so each reassignment must be followed by setting ItemsSource again.
    /// </summary>
    public ObservableCollection<SongDataClass> _favourites = new ObservableCollection<SongDataClass>();

    public UC_Favourites(MainWindow main)
    {
        try
        {
            InitializeComponent();

            MainContext = main;

            ProgressBar.Visibility = Visibility.Visible;

            // GetFavorites is async void, so the constructor returns before loading finishes. The
            // catch here only covers the synchronous part; later failures are caught inside
            // GetFavorites.
            GetFavorites();
        }
        catch (Exception e)
        {
            DisplayReportResultTrack(e);
        }
    }

    #region Functions

    //Get Favorites
    private async void GetFavorites()
    {
        // The cache is read on a worker thread and awaited before the network call, so cached
        // songs appear first and the server merge has something to compare against.
        try
        {
            //Get SqLite DB>> Get Favorites
            await Task.Run(GetFavourites_Async);

            // When online, the method returns early and leaves the progress bar to
            // LoadFavouritesList. The API call throws on a non-200 status, so the failure reaches
            // the retry policy.
            if (CheckForInternetConnection())
            {
                //Run Retry Policy >> Get Favorites
                await RunRetryPolicyFunction(new List<Func<Task>> { () => GetFavourites_API(20, 0) });
                return;
            }

            // Offline with an empty cache: nothing can be shown, so the list switches to the
            // no-connection style.
            if (_favourites.Count <= 0)
            {
                ListFavorites.Style = (Style)FindResource("StyleNoConnection");
            }

            ProgressBar.Visibility = Visibility.Hidden;
        }
        catch (Exception e)
        {
            ProgressBar.Visibility = Visibility.Hidden;
            DisplayReportResultTrack(e);
        }
    }

    //Load Favorites
    private void LoadFavouritesList(GetSoundObject favorite)
    {
        try
        {
            // An empty server list changes only the style. Any cached songs stay in _favourites,
            // and nothing is written to the database.
            if (favorite.Data.SoundList.Count <= 0)
            {
                ListFavorites.Style = (Style)FindResource("StyleNoContent");
                ProgressBar.Visibility = Visibility.Hidden;
                return;
            }
             
            //add Favorite
            var songList = favorite.Data.SoundList.Select(t => new SongDataClass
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
                Description = HtmlDecodestring(t.Description),
                Duration = t.Duration,
                Size = t.Size,
                Shares = t.Shares,
                IsFavoriated = t.IsFavoriated,
                Spotlight = t.Spotlight,
                Registered = t.Registered,
                Tags = t.Tags,
                Title = HtmlDecodestring(t.Title),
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
                BitmapImageSong = GetImageFromCache("Songs", t.Thumbnail)
            }).ToList();

            // Every thumbnail URL, valid audio or not, is handed to SaveToLocal under the "Songs"
            // key so GetImageFromCache can find it later.
            List<string> urls = new List<string>();
            songList.ForEach(a => urls.Add(a.Thumbnail));
            SaveToLocal("Songs", urls); 
            
            // With cached items present, the server list is merged into the existing collection so
            // the bound list keeps its items. Items whose Id is missing from the server list are
            // then removed. That check uses the unfiltered songList, so a cached song whose server
            // copy has a malformed AudioLocation is kept.
            if (_favourites.Count > 0)
            {
                var insertAt = 0; // new items go to the front in the server's order
                // Songs whose AudioLocation is not a well-formed URI are skipped, so they are
                // neither added nor updated.
                foreach (var item in songList.Where(item => Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)))
                {
                    // Songs are matched by Id. Only thumbnail (with its image), title and category
                    // name are refreshed on a match; other fields keep their cached values.
                    var check = _favourites.FirstOrDefault(x => x.Id == item.Id);
                    if (check != null)
                    {
                        if (check.Thumbnail != item.Thumbnail)
                        {
                            check.Thumbnail = item.Thumbnail;
                            check.BitmapImageSong = GetImageFromCache("Songs", item.Thumbnail);
                        }

                        if (check.Title != item.Title)
                        {
                            check.Title = item.Title;
                        }

                        if (check.CategoryName != item.CategoryName)
                        {
                            check.CategoryName = item.CategoryName;
                        }
                    }
                    else
                    {
                        // Example: cached [A, B] and server [C, A, D] give C at 0, A updated, D at
                        // 1, so [C, D, A, B]. B is then removed as absent from the server, leaving
                        // [C, D, A].
                        _favourites.Insert(insertAt++, item);
                    }
                }

                //Remove songs that are no longer favourites
                _favourites.RemoveAll(x => songList.All(y => y.Id != x.Id));
            }
            else
            {
                //Clear All Bad Urls
                foreach (var item in songList.Where(item => !Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)).ToList())
                {
                    songList.Remove(item);
                }

                // First load with no cache: malformed-URL songs were dropped above, and the new
                // collection replaces the field, so the list must be rebound to it.
                _favourites = new ObservableCollection<SongDataClass>(songList);
                ListFavorites.ItemsSource = _favourites;
            }

            // Refresh is needed because in-place property changes on existing items may not
            // otherwise redraw.
            ListFavorites.Items.Refresh();

            // Any whole-word number in the label becomes the item count. For example, "You
            // currently have 5" with 3 items becomes "You currently have 3".
            lbl_YouCurrentlyHave.Text = Regex.Replace(lbl_YouCurrentlyHave.Text, @"\b\d+\b", ListFavorites.Items.Count.ToString());
            lbl_YouCurrentlyHave.Visibility = Visibility.Visible;

            ProgressBar.Visibility = Visibility.Hidden;

            //Save information to the database
            if (_favourites.Count > 0)
            {
                // The whole current list is written on each successful non-empty load, not just
                // the newly added songs.
                var dbDatabase = new SqLiteDatabase();

                // Nested objects (publisher, tags, song array, comments) are stored as JSON
                // strings, and IsPlay is always saved as false.
                var dbFavourites = _favourites.Select(t => new FavoriteTb()
                {
                    ItunesAffiliateUrl = t.ItunesAffiliateUrl,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    AudioLocationOriginal = t.AudioLocationOriginal,
                    OrgDescription = t.OrgDescription,
                    TimeFormatted = t.TimeFormatted,
                    TagsDefault = t.TagsDefault,
                    Url = t.Url,
                    CategoryName = t.CategoryName,
                    SecureUrl = t.SecureUrl,
                    ItunesToken = t.ItunesToken,
                    CountLikes = t.CountLikes,
                    CountViews = t.CountViews,
                    CountShares = t.CountShares,
                    CountComment = t.CountComment,
                    CountFavorite = t.CountFavorite,
                    IsDisLiked = t.IsDisLiked,
                    IsOwner = t.IsOwner,
                    IsLiked = t.IsLiked,
                    IsFavoriated = t.IsFavoriated,
                    CanListen = t.CanListen,
                    AlbumName = t.AlbumName,
                    ItunesTokenUrl = t.ItunesTokenUrl,
                    DeezerUrl = t.DeezerUrl,
                    CountDislikes = t.CountDislikes,
                    IsPurchased = t.IsPurchased,
                    Src = t.Src,
                    DisplayEmbed = t.DisplayEmbed,
                    Id = t.Id,
                    UserId = t.UserId,
                    AudioId = t.AudioId,
                    Title = t.Title,
                    Description = t.Description,
                    Tags = t.Tags,
                    Thumbnail = t.Thumbnail,
                    Availability = t.Availability,
                    AgeRestriction = t.AgeRestriction,
                    Time = t.Time,
                    Views = t.Views,
                    ArtistId = t.ArtistId,
                    AlbumId = t.AlbumId,
                    SortOrder = t.SortOrder,
                    Price = t.Price,
                    DemoDuration = t.DemoDuration,
                    AudioLocation = t.AudioLocation,
                    DemoTrack = t.DemoTrack,
                    CategoryId = t.CategoryId,
                    Registered = t.Registered,
                    Size = t.Size,
                    DarkWave = t.DarkWave,
                    LightWave = t.LightWave,
                    Shares = t.Shares,
                    Spotlight = t.Spotlight,
                    Ffmpeg = t.Ffmpeg,
                    Lyrics = t.Lyrics,
                    AllowDownloads = t.AllowDownloads,
                    Duration = t.Duration,
                    IsPlay = false,
                    IsReported = t.IsReported,
                    YoutubeUrl = t.YoutubeUrl,
                    Publisher = JsonConvert.SerializeObject(t.Publisher),
                    TagsFiltered = JsonConvert.SerializeObject(t.TagsFiltered),
                    SongArray = JsonConvert.SerializeObject(t.SongArray),
                    Comments = JsonConvert.SerializeObject(t.Comments),
                    TagsArray = JsonConvert.SerializeObject(t.TagsArray),
                }).ToList();

                dbDatabase.Insert_To_FavouritesTable(new ObservableCollection<FavoriteTb>(dbFavourites));
            }
        }
        catch (Exception e)
        {
            DisplayReportResultTrack(e);
        }
    }

    //Get Favourites System
    private async Task GetFavourites_API(int limit, int offset)
    {
        // Only the first page is requested: limit 20, offset 0.
        var (apiStatus, respond) = await RequestsAsync.User.GetFavoriteAsync(UserDetails.UserID.ToString(), limit.ToString(), offset.ToString());
        if (apiStatus.Equals(200))
        {
            if (respond is GetSoundObject result)
            {
                LoadFavouritesList(result);
            }
        }
        else
        {
            ListFavorites.Style = (Style)FindResource("StyleNoConnection");
            // Sets the no-connection style and then throws so the retry policy sees this attempt
            // as failed.
            throw new Exception();
        }
    }

    //Get Favourites Database 
    private void GetFavourites_Async()
    {
        try
        {
            //Get SqLite DB
            var sqlDatabase = new SqLiteDatabase();
            // A null result leaves the existing, initially empty, collection in place.
            var resultFavourites = sqlDatabase.Get_From_FavouritesTable();
            if (resultFavourites != null)
            {
                _favourites = resultFavourites;
            }

            // This runs on a thread-pool thread, so all control access goes through
            // Dispatcher.Invoke.
            Dispatcher.Invoke(() =>
            {
                ListFavorites.ItemsSource = _favourites;

                // Unlike the pattern in LoadFavouritesList, only a standalone "0" is replaced
                // here.
                lbl_YouCurrentlyHave.Text = Regex.Replace(lbl_YouCurrentlyHave.Text, @"\b0\b", _favourites.Count.ToString());
                lbl_YouCurrentlyHave.Visibility = Visibility.Visible;

                if (_favourites.Count <= 0)
                    return;

                foreach (var song in _favourites)
                {
                    // Images are resolved from the local cache because a song read from the
                    // database has no bitmap loaded.
                    song.BitmapImageSong = GetImageFromCache("Songs", song.Thumbnail);
                }
            });
        }
        catch (Exception e)
        {
            DisplayReportResultTrack(e);
        }
    }

    #endregion

    #region Events

    //Play songs
    private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Each row's button has its song as DataContext; the matching ListBoxItem is found
            // from it.
            if (sender is not Button item) return;
             
            // ContainerFromItem returns null when no container has been generated for the item, in
            // which case the click does nothing.
            var container = ListFavorites.ItemContainerGenerator.ContainerFromItem(item.DataContext) as ListBoxItem;
            if (container != null)
            {
                container.IsSelected = true;

                if (container.DataContext is SongDataClass favorite)
                {
                    // The song is mapped to SoundDataObject for display. With a null Mapper, the
                    // null-conditional passes null to DisplaySongOnUi.
                    Task.Run(() => MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(favorite))).ContinueWith(i =>
                    {
                        // ContinueWith runs whether DisplaySongOnUi completed or faulted, and
                        // queues the whole favourites list starting at the clicked song's index.
                        MainContext.AudioPlayer.InitializeTracks(_favourites, "_favourites", _favourites.IndexOf(favorite), true);
                    });
                }
            }
        }
        catch (Exception exception)
        {
            DisplayReportResultTrack(exception);
        }
    }

    #endregion
}
