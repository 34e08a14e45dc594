/*
 * Drives a music home page with four horizontal lists (top albums, top songs, best new releases,
 * latest music), all backed by static ObservableCollection fields that outlive any single page
 * instance. On construction the lists are bound and a load sequence starts: when the caching
 * option is on, cached top albums and songs are read from SQLite on a background thread, and then,
 * if a connection is available, the new-music and trending endpoints are called through
 * PollyController. Each loader maps the response into display objects and either merges it into
 * the existing collection by Id or replaces the collection and rebinds the ListBox. Top albums and
 * top songs are also written back to SQLite for the next start. Button handlers scroll the album
 * lists, start playback of a chosen song, open an album page, and toggle a song's favorite state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.Language;
using DeepSoundDesktop.SQLite;
using static DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    ///     Logique d'interaction pour UC_Music.xaml
    /// </summary>
    public partial class UC_Music
    {
        /// <summary>
        /// Host window used for navigation (UC_Append), playback (AudioPlayer, DisplaySongOnUi) and
        /// building ApiHelper instances; set once in the constructor.
        /// </summary>
        private readonly MainWindow MainContext;
        /// <summary>
        /// Static, so a new UC_Music binds to whatever the previous instance loaded, and the cache
        /// and API loaders merge into it instead of starting from empty.
        /// </summary>
        private static ObservableCollection<AlbumDataClass> _topAlbums = new();
        /// <summary>
        /// Shared with the audio player by reference: BtnPlay_OnClick passes this collection
        /// together with the "_topSongs" key and the clicked song's index.
        /// </summary>
        internal static ObservableCollection<SongDataClass> _topSongs = new();
        /// <summary>
        /// Static backing list for the best new releases ListBox; filled only from the new-music
        /// endpoint and never persisted to SQLite here.
        /// </summary>
        internal static ObservableCollection<SongDataClass> _bestNewReleases = new();
        /// <summary>
        /// Static backing list for the latest music ListBox; filled only from the new-music
        /// endpoint and never persisted to SQLite here.
        /// </summary>
        internal static ObservableCollection<SongDataClass> _latestSongs = new();
        public UC_Music(MainWindow main)
        {
            // Any failure while building the control is reported through DisplayReportResultTrack
            // instead of being thrown to the caller that creates the page.
            try
            {
                InitializeComponent();
                MainContext = main;

                // All four spinners start visible; each one is hidden later by its API loader or
                // by the offline branch of CallTopAndNewApi.
                ProgressBarBestNewReleases.Visibility = Visibility.Visible;
                ProgressBarLatestMusic.Visibility = Visibility.Visible;
                ProgressBarTopAlbums.Visibility = Visibility.Visible;
                ProgressBarTopSongs.Visibility = Visibility.Visible;

                // Binding to the static collections first means data from an earlier visit shows
                // at once; loaders that replace a collection must reassign ItemsSource themselves.
                ListTopAlbums.ItemsSource = _topAlbums;
                ListTopSongs.ItemsSource = _topSongs;
                ListBestNewReleases.ItemsSource = _bestNewReleases;
                ListLatestMusic.ItemsSource = _latestSongs;
                // Started without awaiting (async void), so the constructor returns at once while
                // loading runs; errors are caught inside CallTopAndNewApi.
                CallTopAndNewApi();
            }
            catch (System.Exception exception)
            {
                // Reports the exception instead of rethrowing, so a page that fails to initialize
                // is still returned, possibly only partly set up.
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Runs the load sequence in a fixed order: cache first, then network, so the API loaders
        /// see a non-empty collection and merge into it instead of replacing it.
        /// </summary>
        private async void CallTopAndNewApi()
        {
            try
            {
                // The cache read runs on a thread-pool thread; GetTop_Async therefore goes through
                // Dispatcher.Invoke for every UI change.
                await Task.Run(GetTop_Async);

                // Both API loaders throw a plain Exception on any status other than 200, which is
                // how PollyController receives a failure from them.
                if (IMethods.CheckForInternetConnection())
                    await PollyController.RunRetryPolicyFunction(new List<Func<Task>>()
                    {
                        GetNewMusicList_API,
                        GetTrending_API
                    });
                else
                {
                    // With no connection nothing else will hide the spinners, so they are
                    // collapsed here and only cached data remains on screen.
                    ProgressBarBestNewReleases.Visibility = Visibility.Collapsed;
                    ProgressBarLatestMusic.Visibility = Visibility.Collapsed;
                    ProgressBarTopAlbums.Visibility = Visibility.Collapsed;
                    ProgressBarTopSongs.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                // Catches failures from the cache read and from PollyController after its run, so
                // the async void method never throws into the dispatcher.
                IMethods.DisplayReportResultTrack(e);
            }
        }

        //Get Data >> Albums & Songs 
        private void GetTop_Async()
        {
            // Fills _topAlbums and _topSongs from the SQLite cache and does nothing when
            // AppSettings.ImageOptimizerCachingSystem is off.
            try
            {
                // With caching disabled neither collection is touched here, so the API loaders
                // later see whatever the static fields already held.
                if (AppSettings.ImageOptimizerCachingSystem)
                {
                    // Check If Has Any Album In cache >>> Get All Topes Albums 
                    var dbContext = new SqLiteDatabase();
                    // The whole collection object is swapped for the database result; a null
                    // result keeps the current collection unchanged.
                    var local = dbContext.Get_From_AlbumsDataTable();
                    if (local != null) _topAlbums = local;
                    // The rebind happens only when the cache produced items; an empty result
                    // leaves the ListBox on its old binding.
                    if (_topAlbums.Count > 0)
                        Dispatcher.Invoke(() =>
                        {
                            // Rebinding is required because _topAlbums may now be a different
                            // instance from the one bound in the constructor.
                            ListTopAlbums.ItemsSource = _topAlbums;
                            foreach (var albumDataClass in _topAlbums)
                            {
                                // Cached rows carry only the thumbnail URL, so the image is
                                // resolved from the "Albums" image cache, the same first argument
                                // LoadTopAlbumsList uses.
                                albumDataClass.BitmapImageAlbum =
                                    IMethods.GetImageFromCache("Albums", albumDataClass.Thumbnail);
                                // The display label is rebuilt as the count plus the localized
                                // word, e.g. CountSongs 7 gives "7 " followed by label_Songs.
                                albumDataClass.SongCounter = albumDataClass.CountSongs + " " +
                                                             LocalResource.label_Songs;
                            }
                        });

                    // Check If Has Any Song In cache >>> Get All Topes Songs 
                    var localSongs = dbContext.Get_From_TopSongsTable();
                    // Null and empty results are both ignored, so a missing table never clears
                    // songs already in memory.
                    if (localSongs != null && localSongs.Count > 0)
                    {
                        // A fresh collection is built from the cached rows, which again forces the
                        // ItemsSource reassignment below.
                        _topSongs = new ObservableCollection<SongDataClass>(localSongs);
                        Dispatcher.Invoke(() =>
                        {
                            ListTopSongs.ItemsSource = _topSongs;

                            foreach (var soundDataClass in _topSongs)
                            {
                                soundDataClass.BitmapImageSong =
                                    IMethods.GetImageFromCache("Songs", soundDataClass.Thumbnail);
                                // Favorite state is not stored as a brush, so it is recomputed:
                                // any value other than true gives gray, true gives the #e32636
                                // color.
                                soundDataClass.FavoritedColor = new System.Windows.Media.SolidColorBrush(
                                    soundDataClass.IsFavoriated != true
                                        ? System.Windows.Media.Colors.Gray
                                        : IMethods.ConvertStringToColor("#e32636"));
                            }
                        });
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Errors from the database or the dispatcher are reported and swallowed, so
                // CallTopAndNewApi still goes on to the network step.
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        //Load List Albums
        private void LoadTopAlbumsList(GetTrendingObject trending)
        {
            // Merges the trending albums into _topAlbums, refreshes the display fields of known
            // albums, and saves the fresh list to SQLite on a background task.
            try
            {
                // An empty trending album list returns early, so cached albums stay on screen
                // instead of being cleared.
                if (trending.TopAlbums.Count <= 0) return;

                // Titles and descriptions are HTML-decoded once here, so later comparisons against
                // stored items use decoded text.
                var list = trending.TopAlbums.Select(t => new AlbumDataClass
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
                }).ToList();

                var urls = new List<string>();
                list.ForEach(a => { urls.Add(a.Thumbnail); });
                // Every thumbnail URL of this response is handed to SaveToLocal under "Albums",
                // the same first argument GetImageFromCache reads with.
                IMethods.SaveToLocal("Albums", urls);

                // A non-empty collection is updated in place so the existing binding and item
                // objects survive; an empty one is replaced as a whole.
                if (_topAlbums.Count > 0)
                {
                    foreach (var item in list)
                    {
                        // Albums are matched by Id only; every other field of a matched item is
                        // compared one by one below.
                        var check = _topAlbums.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            // The bitmap is reloaded only when the thumbnail URL changed, which
                            // avoids redundant cache lookups for unchanged albums.
                            if (check.Thumbnail != item.Thumbnail)
                            {
                                check.Thumbnail = item.Thumbnail;
                                check.BitmapImageAlbum = IMethods.GetImageFromCache("Albums", item.Thumbnail);
                            }
                            if (check.Title != item.Title)
                                check.Title = IMethods.HtmlDecodestring(item.Title);
                            // Only the display label is rewritten from the new count; the label
                            // uses the same "count + label_Songs" format as the mapping above.
                            if (check.CountSongs != item.CountSongs)
                                check.SongCounter = item.CountSongs + " " + LocalResource.label_Songs;
                        }
                        else
                        {
                            // New albums go to the front, so several new albums end up in reverse
                            // of their response order.
                            _topAlbums.Insert(0, item);
                        }
                    }

                    // Drops every album missing from the response. Example: stored Ids [1,2,3],
                    // response [2,4]: 2 is updated, 4 inserted at index 0 giving [4,1,2,3], then 1
                    // and 3 are removed, leaving [4,2].
                    _topAlbums.RemoveAll(x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // The new collection instance must be rebound, otherwise the ListBox keeps
                    // showing the old empty collection.
                    _topAlbums = new ObservableCollection<AlbumDataClass>(list);
                    ListTopAlbums.ItemsSource = _topAlbums;
                }

                // Persistence runs on a thread-pool task that nobody waits for, so the UI update
                // does not wait for SQLite.
                Task.Run(() =>
                {
                    if (list.Count > 0)
                    {
                        var sqlEntity = new SqLiteDatabase();
                        // Nested objects (Publisher, Songs) are stored as JSON text and CountSongs
                        // as a string, matching the AlbumDataTb column types used here.
                        var dbAlbums = list.Select(t => new AlbumDataTb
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
                            Publisher = JsonConvert.SerializeObject(t.Publisher),
                            CountSongs = t.CountSongs.ToString(),
                            IsPurchased = t.IsPurchased,
                            IsOwner = t.IsOwner,
                            Purchases = t.Purchases,
                            Songs = JsonConvert.SerializeObject(t.Songs),
                            IsTopAlbum = 1,
                        }).ToList();

                        // Each row is marked with IsTopAlbum = 1; the whole current response is
                        // handed over in one insert call.
                        sqlEntity.Insert_To_AlbumsDataTable(new ObservableCollection<AlbumDataTb>(dbAlbums));
                    }
                }).ConfigureAwait(false);
            }
            catch (System.Exception exception)
            {
                // Mapping, merge and the SaveToLocal call are covered here; exceptions inside the
                // background save task are not caught by this block.
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        //Load List Songs
        private void LoadTopSongsList(GetTrendingObject trending)
        {
            // Merges trending songs into _topSongs, keeping only songs whose AudioLocation is a
            // well-formed URI, then saves the kept songs to SQLite.
            try
            {
                // An empty response keeps the current top songs unchanged instead of clearing
                // them.
                if (trending.TopSongs.Count <= 0) return;

                // The favorite brush is computed from the response, so a song shows its
                // server-side favorite state as soon as it is added.
                var list = trending.TopSongs.Select(t => new SongDataClass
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
                    FavoritedColor = new System.Windows.Media.SolidColorBrush(
                        t.IsFavoriated == true
                            ? IMethods.ConvertStringToColor("#e32636")
                            : System.Windows.Media.Colors.Gray),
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
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail)
                }).ToList();

                var urls = new List<string>();
                list.ForEach(a => { urls.Add(a.Thumbnail); });
                // Thumbnails of all mapped songs, including those dropped later for a bad
                // AudioLocation, are passed to SaveToLocal under "Songs".
                IMethods.SaveToLocal("Songs", urls);

                // Same in-place merge versus replace rule as the albums list, decided by whether
                // the collection already has items.
                if (_topSongs.Count > 0)
                {
                    // The loop walks a copy (list.ToList()) because items with a malformed
                    // AudioLocation are removed from list inside it.
                    foreach (var item in list.ToList())
                        if (Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                        {
                            // Matching is by Id; only thumbnail, title, category and favorite
                            // state of an existing song are refreshed.
                            var check = _topSongs.FirstOrDefault(x => x.Id == item.Id);
                            if (check != null)
                            {
                                if (check.Thumbnail != item.Thumbnail)
                                {
                                    check.Thumbnail = item.Thumbnail;
                                    check.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                                }
                                if (check.Title != item.Title) check.Title = IMethods.HtmlDecodestring(item.Title);
                                if (check.CategoryName != item.CategoryName) check.CategoryName = item.CategoryName;
                                // When the favorite flag changed on the server, both the flag and
                                // its brush are updated so the heart button stays consistent.
                                if (check.IsFavoriated != item.IsFavoriated)
                                {
                                    check.IsFavoriated = item.IsFavoriated;
                                    check.FavoritedColor = new System.Windows.Media.SolidColorBrush(
                                        item.IsFavoriated == true
                                            ? IMethods.ConvertStringToColor("#e32636")
                                            : System.Windows.Media.Colors.Gray);
                                }
                            }
                            else
                            {
                                // New songs are inserted at index 0, so new arrivals show first
                                // and in reverse response order.
                                _topSongs.Insert(0, item);
                            }
                        }
                        else
                            list.Remove(item);

                    // Because songs with a bad AudioLocation were removed from list above, a
                    // stored song whose fresh copy has a bad URI is dropped here too.
                    _topSongs.RemoveAll(x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // On first load the invalid songs are filtered out before the collection is
                    // built; the Where result is copied with ToList so list can be modified.
                    foreach (var item in list.Where(item =>
                                 Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute).Equals
                                     (false)).ToList())
                        list.Remove(item);

                    // A fresh collection replaces the static field and is rebound to the ListBox.
                    _topSongs = new ObservableCollection<SongDataClass>(list);
                    ListTopSongs.ItemsSource = _topSongs;
                }

                // Only the filtered songs reach the database, so a cached top song always had a
                // well-formed AudioLocation when it was saved.
                Task.Run(() =>
                {
                    if (list.Count > 0)
                    {
                        var sqlEntity = new SqLiteDatabase();
                        // Collections and nested objects (Publisher, TagsFiltered, SongArray,
                        // Comments, TagsArray) are flattened to JSON strings, and IsPlay is always
                        // saved as false.
                        var dbTopSongs = list.Select(t => new TopSongsTb()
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
                            Title = IMethods.HtmlDecodestring(t.Title),
                            Description = IMethods.HtmlDecodestring(t.Description),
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
                            TagsArray = JsonConvert.SerializeObject(t.TagsArray)
                        }).ToList();

                        // One bulk insert per response; it runs on the background task and is not
                        // awaited.
                        sqlEntity.Insert_ToTopSongsTable(new ObservableCollection<TopSongsTb>(dbTopSongs));
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Reports mapping or merge failures so GetTrending_API still hides its spinners
                // and returns normally.
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        //Get All Top From Api
        private async Task GetTrending_API()
        {
            // Spinners are shown again because PollyController may call this method more than
            // once.
            ProgressBarTopAlbums.Visibility = Visibility.Visible;
            ProgressBarTopSongs.Visibility = Visibility.Visible;

            //Sent Request To API
            var (respondCode, respond) = await RequestsAsync.Common.GetTrendingAsync("12");
            // The tuple's second value is checked by type, so a 200 whose body is not a
            // GetTrendingObject only hides the spinners.
            switch (respondCode)
            {
                // Status 200 loads albums before songs; each loader catches its own errors, so a
                // failure in one does not stop the other.
                case 200:
                {
                    if (respond is GetTrendingObject result)
                    {
                        LoadTopAlbumsList(result);
                        LoadTopSongsList(result);
                    }

                    ProgressBarTopAlbums.Visibility = Visibility.Collapsed;
                    ProgressBarTopSongs.Visibility = Visibility.Collapsed;
                    break;
                }
                // Every non-200 code collapses the spinners and then throws, so a failure is
                // reported to PollyController and on to CallTopAndNewApi.
                default:
                    ProgressBarTopAlbums.Visibility = Visibility.Collapsed;
                    ProgressBarTopSongs.Visibility = Visibility.Collapsed;
                    // The thrown exception carries no message; its only role is to mark the call
                    // as failed.
                    throw new Exception();
            }
        }

        //Get New Music List
        private async Task GetNewMusicList_API()
        {
            // Mirrors GetTrending_API for the new-music endpoint, with the best-new-releases and
            // latest-music spinners.
            ProgressBarBestNewReleases.Visibility = Visibility.Visible;
            ProgressBarLatestMusic.Visibility = Visibility.Visible;

            //Sent Request To API
            var (respondCode, respond) = await RequestsAsync.Common.GetNewMusicListAsync();
            // Same status handling as GetTrending_API: 200 loads both lists, anything else hides
            // the spinners and throws.
            switch (respondCode)
            {
                case 200:
                {
                    // The response type is checked before use; a different type at 200 leaves both
                    // lists as they were.
                    if (respond is GetNewMusicObjectList result)
                    {
                        LoadNewReleasesList(result);
                        LoadLatestMusicList(result);
                    }

                    ProgressBarBestNewReleases.Visibility = Visibility.Collapsed;
                    ProgressBarLatestMusic.Visibility = Visibility.Collapsed;
                    break;
                }
                default:
                    ProgressBarBestNewReleases.Visibility = Visibility.Collapsed;
                    ProgressBarLatestMusic.Visibility = Visibility.Collapsed;
                    // Signals failure to the caller in the same way as the trending request.
                    throw new Exception();
            }
        }

        //Load List New Releases
        private void LoadNewReleasesList(GetNewMusicObjectList newMusic)
        {
            // Merges the new-releases part of the new-music response into _bestNewReleases; these
            // songs are not persisted to SQLite.
            try
            {
                // An empty NewReleases list returns at once and keeps the current items.
                if (newMusic.DataNewMusic.NewReleases.Count <= 0) return;

                // Url is taken from SecureUrl and Shares from CountShares in this mapping, unlike
                // the trending song mapping.
                var list = newMusic.DataNewMusic.NewReleases.Select(t => new SongDataClass
                {
                    Id = t.Id,
                    Thumbnail = t.Thumbnail,
                    Url = t.SecureUrl,
                    Registered = t.Registered,
                    Time = t.Time,
                    Size = t.Size,
                    UserId = t.UserId,
                    Title = IMethods.HtmlDecodestring(t.Title),
                    SecureUrl = t.SecureUrl,
                    Description = IMethods.HtmlDecodestring(t.Description),
                    AgeRestriction = t.AgeRestriction,
                    AlbumId = t.AlbumId,
                    ArtistId = t.ArtistId,
                    Views = t.Views,
                    AudioId = t.AudioId,
                    AudioLocation = t.AudioLocation,
                    Publisher = t.Publisher,
                    AudioLocationOriginal = t.AudioLocationOriginal,
                    Availability = t.Availability,
                    CategoryId = t.CategoryId,
                    CategoryName = t.CategoryName,
                    Comments = t.Comments,
                    CountComment = t.CountComment,
                    CountFavorite = t.CountFavorite,
                    CountLikes = t.CountLikes,
                    CountShares = t.CountShares,
                    CountViews = t.CountViews,
                    DarkWave = t.DarkWave,
                    Duration = t.Duration,
                    IsFavoriated = t.IsFavoriated,

                    FavoritedColor = new System.Windows.Media.SolidColorBrush(
                        t.IsFavoriated == true
                            ? IMethods.ConvertStringToColor("#e32636")
                            : System.Windows.Media.Colors.Gray),

                    IsPlay = t.IsPlay,
                    LightWave = t.LightWave,
                    Price = t.Price,
                    IsOwner = t.IsOwner,
                    IsPurchased = t.IsPurchased,
                    Shares = t.CountShares,
                    SongArray = t.SongArray,
                    Spotlight = t.Spotlight,
                    Tags = t.Tags,
                    TagsArray = t.TagsArray,
                    TagsDefault = t.TagsDefault,
                    TagsFiltered = t.TagsFiltered,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    TimeFormatted = t.TimeFormatted,
                    CanListen = t.CanListen,
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail)
                }).ToList();

                var urls = new List<string>();
                list.ForEach(a => { urls.Add(a.Thumbnail); });
                // Thumbnails share the "Songs" image cache with the other song lists.
                IMethods.SaveToLocal("Songs", urls);

                // Merge when items exist, otherwise replace and rebind, the same rule as the top
                // lists.
                if (_bestNewReleases.Count > 0)
                {
                    // Entries with a malformed AudioLocation are skipped but stay in list, so a
                    // stored entry with the same Id survives the RemoveAll below.
                    foreach (var item in list)
                        if (Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                        {
                            // Only thumbnail, title and category of an existing entry are
                            // refreshed; favorite state is left as it is.
                            var check = _bestNewReleases.FirstOrDefault(x => x.Id == item.Id);
                            if (check != null)
                            {
                                if (check.Thumbnail != item.Thumbnail)
                                {
                                    check.Thumbnail = item.Thumbnail;
                                    check.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                                }
                                if (check.Title != item.Title) check.Title = IMethods.HtmlDecodestring(item.Title);
                                if (check.CategoryName != item.CategoryName) check.CategoryName = item.CategoryName;
                            }
                            else
                            {
                                // New releases are inserted at the front, in reverse order of the
                                // response.
                                _bestNewReleases.Insert(0, item);
                            }
                        }

                    // Stored entries whose Id no longer appears in the response are removed.
                    _bestNewReleases.RemoveAll(x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // On first load, entries with a malformed AudioLocation are filtered out
                    // before the collection is built.
                    foreach (var item in list.Where(item =>
                                 Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute).Equals
                                     (false)).ToList())
                        list.Remove(item);
                    // The new instance must be rebound to the ListBox to become visible.
                    _bestNewReleases = new ObservableCollection<SongDataClass>(list);
                    ListBestNewReleases.ItemsSource = _bestNewReleases;
                }
            }
            catch (System.Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        //Load List Latest Music
        private void LoadLatestMusicList(GetNewMusicObjectList newMusic)
        {
            // Same merge logic as LoadNewReleasesList, applied to the LatestMusic part of the
            // response and to _latestSongs.
            try
            {
                // An empty LatestMusic list leaves the current items in place.
                if (newMusic.DataNewMusic.LatestMusic.Count <= 0) return;

                // Mapped the same way as the new releases, including SecureUrl as Url and
                // CountShares as Shares.
                var list = newMusic.DataNewMusic.LatestMusic.Select(t => new SongDataClass
                {
                    Id = t.Id,
                    Thumbnail = t.Thumbnail,
                    Url = t.SecureUrl,
                    Registered = t.Registered,
                    Time = t.Time,
                    Size = t.Size,
                    UserId = t.UserId,
                    Title = IMethods.HtmlDecodestring(t.Title),
                    SecureUrl = t.SecureUrl,
                    Description = IMethods.HtmlDecodestring(t.Description),
                    AgeRestriction = t.AgeRestriction,
                    AlbumId = t.AlbumId,
                    ArtistId = t.ArtistId,
                    Views = t.Views,
                    AudioId = t.AudioId,
                    AudioLocation = t.AudioLocation,

                    Publisher = t.Publisher,
                    AudioLocationOriginal = t.AudioLocationOriginal,
                    Availability = t.Availability,
                    CategoryId = t.CategoryId,
                    CategoryName = t.CategoryName,
                    Comments = t.Comments,
                    CountComment = t.CountComment,
                    CountFavorite = t.CountFavorite,
                    CountLikes = t.CountLikes,
                    CountShares = t.CountShares,
                    CountViews = t.CountViews,
                    DarkWave = t.DarkWave,
                    Duration = t.Duration,
                    IsFavoriated = t.IsFavoriated,

                    FavoritedColor = new System.Windows.Media.SolidColorBrush(
                        t.IsFavoriated == true
                            ? IMethods.ConvertStringToColor("#e32636")
                            : System.Windows.Media.Colors.Gray),

                    IsPlay = t.IsPlay,
                    LightWave = t.LightWave,
                    Price = t.Price,
                    IsOwner = t.IsOwner,
                    IsPurchased = t.IsPurchased,
                    Shares = t.CountShares,
                    SongArray = t.SongArray,
                    Spotlight = t.Spotlight,
                    Tags = t.Tags,
                    TagsArray = t.TagsArray,
                    TagsDefault = t.TagsDefault,
                    TagsFiltered = t.TagsFiltered,
                    ThumbnailOriginal = t.ThumbnailOriginal,
                    TimeFormatted = t.TimeFormatted,
                    CanListen = t.CanListen,
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail)
                }).ToList();

                var urls = new List<string>();
                list.ForEach(a => { urls.Add(a.Thumbnail); });
                IMethods.SaveToLocal("Songs", urls);

                // A non-empty collection is updated in place; otherwise it is rebuilt from the
                // filtered list.
                if (_latestSongs.Count > 0)
                {
                    // Malformed AudioLocation entries are skipped for insertion and updates but
                    // still count as present for the RemoveAll below.
                    foreach (var item in list)
                        if (Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                        {
                            var check = _latestSongs.FirstOrDefault(x => x.Id == item.Id);
                            if (check != null)
                            {
                                if (check.Thumbnail != item.Thumbnail)
                                {
                                    check.Thumbnail = item.Thumbnail;
                                    check.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                                }
                                if (check.Title != item.Title) check.Title = IMethods.HtmlDecodestring(item.Title);
                                if (check.CategoryName != item.CategoryName) check.CategoryName = item.CategoryName;
                            }
                            else
                            {
                                // New latest songs go to index 0.
                                _latestSongs.Insert(0, item);
                            }
                        }

                    // Removes stored songs that the latest response no longer contains.
                    _latestSongs.RemoveAll(x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // First-load filter: songs whose AudioLocation is not a well-formed URI are
                    // removed before binding.
                    foreach (var item in list.Where(item =>
                                 Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute).Equals
                                     (false)).ToList())
                        list.Remove(item);

                    // Replacing the static field requires the rebind on the next line.
                    _latestSongs = new ObservableCollection<SongDataClass>(list);
                    ListLatestMusic.ItemsSource = _latestSongs;
                }
            }
            catch (System.Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Scrolls the album list named by the button's Tag to the first item whose right edge
        /// passes the list's visible right edge.
        /// </summary>
        private void Btn_ScrollRight_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag "TopAlbums" picks ListTopAlbums and "BestNewReleases" picks
                // ListBestNewReleases; these two values are the only ones handled.
                var send = sender as Button;
                ListBox lv = null;
                if (send?.Tag as string == "TopAlbums") lv = ListTopAlbums;
                if (send?.Tag as string == "BestNewReleases") lv = ListBestNewReleases;
                // The list's left edge in this control's coordinates; adding the list's
                // ActualWidth gives the visible right edge.
                var mostLeftItemLocation = lv.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
                // Items are checked from first to last, so the first item that sticks out on the
                // right is chosen.
                for (var i = 0; i < lv.Items.Count; i++)
                {
                    var itemContainer = lv.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    var checkLocation = itemContainer.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
                    // Example: list at X 100 and width 600 gives edge 700; an item at X 650 and
                    // width 100 ends at 750, which is past 700, so it is selected.
                    if (checkLocation.X + itemContainer.ActualWidth <= mostLeftItemLocation.X + lv.ActualWidth) continue;
                    lv.SelectedIndex = i;
                    lv.ScrollIntoView(lv.SelectedItem);
                    break;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Scrolls the chosen list back to the last item whose left edge lies left of the list's
        /// left edge.
        /// </summary>
        private void Btn_ScrollLeft_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var send = sender as Button;
                ListBox lv = null;
                if (send?.Tag as string == "TopAlbums") lv = ListTopAlbums;
                if (send?.Tag as string == "BestNewReleases") lv = ListBestNewReleases;
                // Only the list's left edge is needed here, since the test uses each item's left X
                // alone.
                var mostLeftItemLocation = lv.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));

                // Walking from last to first means the chosen item is the nearest one that is
                // hidden or cut off on the left.
                for (var i = lv.Items.Count - 1; i >= 0; i--)
                {
                    var itemContainer = lv.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    var checkLocation = itemContainer.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
                    // Example: list left edge at 100; items at 40 and 130 are checked from the
                    // end, 130 is skipped and 40 is selected and scrolled into view.
                    if (checkLocation.X >= mostLeftItemLocation.X) continue;
                    lv.SelectedIndex = i;
                    lv.ScrollIntoView(lv.SelectedItem);
                    return;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        //////////////////////////////////////// List Song
        #region AudioPlayer

        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            // Finds which list holds the clicked button's item: songs start playback with their
            // own collection, albums open an album page.
            try
            {
                var send = sender as Button;
                if (send != null)
                {
                    // The button's DataContext is the bound item; ContainerFromItem on each
                    // ListBox tells which list it belongs to.
                    var item = send.DataContext;

                    // A top-songs hit is handled first; the lookup in the latest list below then
                    // still runs for the same item.
                    var itemTopSongs =
                        ListTopSongs.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (itemTopSongs != null)
                    {
                        itemTopSongs.IsSelected = true;

                        // The song is shown on the main window on a background task, and the
                        // continuation then hands _topSongs and the song's index to the player.
                        if (itemTopSongs.DataContext is SongDataClass topSong)
                        {
                            // ContinueWith runs the player setup after the display task ends,
                            // whether it finished or faulted, and IndexOf is evaluated at that
                            // point.
                            Task.Run(() =>
                            {
                                MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(topSong));
                            }).ContinueWith(task =>
                                MainContext.AudioPlayer.InitializeTracks(_topSongs, "_topSongs",
                                    _topSongs.IndexOf(topSong), true)
                            );
                        }
                    }

                    // Only when the item is not in the latest list does the check go on to best
                    // new releases and then top albums.
                    var itemLatest =
                        ListLatestMusic.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (itemLatest != null)
                    {
                        itemLatest.IsSelected = true;

                        if (itemLatest.DataContext is SongDataClass latestSong)
                        {
                            Task.Run(() =>
                            {
                                MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(latestSong));
                            }).ContinueWith(task =>
                                MainContext.AudioPlayer.InitializeTracks(_latestSongs, "_latestSongs",
                                    _latestSongs.IndexOf(latestSong), true));
                        }
                    }
                    else
                    {
                        // Best new releases start the player with the "_bestNewReleases" key and
                        // that collection.
                        var itemBestNewRe =
                            ListBestNewReleases.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                        if (itemBestNewRe != null)
                        {
                            itemBestNewRe.IsSelected = true;

                            if (itemBestNewRe.DataContext is SongDataClass bestNewRelease)
                            {
                                Task.Run(() =>
                                {
                                    MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(bestNewRelease));
                                }).ContinueWith(task =>
                                    MainContext.AudioPlayer.InitializeTracks(_bestNewReleases,
                                        "_bestNewReleases", _bestNewReleases.IndexOf(bestNewRelease), true)
                                );
                            }
                        }
                        else
                        {
                            // Albums are not played here; a hit opens the album page instead.
                            var itemTopAlbums =
                                ListTopAlbums.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                            if (itemTopAlbums != null)
                            {
                                itemTopAlbums.IsSelected = true;

                                // The page opens only when the clicked button's content is a
                                // PackIcon; other buttons on an album item only select it.
                                if (send.Content is not MaterialDesignThemes.Wpf.PackIcon) return;

                                if (itemTopAlbums.DataContext is AlbumDataClass dataContext)
                                {
                                    // The album is handed to UC_Album as a JSON string, and
                                    // UC_Append places the new page in the main window.
                                    var json = JsonConvert.SerializeObject(dataContext);
                                    var page = new UC_Album(MainContext, json);
                                    MainContext.UC_Append(page);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion

        //////////////////////////////////////// Event >> Add Or Remove Favorite Track

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggles the favorite state of a song from the top songs or latest music list; other
            // lists are not handled.
            try
            {
                var send = sender as Button;
                if (send != null)
                {
                    // The clicked item is matched against the top songs list first and then
                    // against latest music.
                    var item = send.DataContext;

                    // Only top songs and latest music items are handled; a click on any other item
                    // does nothing.
                    var itemTopSongs =
                        ListTopSongs.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (itemTopSongs != null)
                    {
                        if (itemTopSongs.DataContext is SongDataClass topSong)
                        {
                            // A new ApiHelper is created per click with the host window and this
                            // control's dispatcher.
                            var apiHelper = new ApiHelper(MainContext, Dispatcher);

                            // The brush is set to the opposite of the current IsFavoriated value
                            // (true gives gray, anything else gives #e32636) before the request is
                            // sent.
                            Dispatcher.Invoke(() =>
                            {
                                topSong.FavoritedColor = new System.Windows.Media.SolidColorBrush(
                                    topSong.IsFavoriated == true
                                        ? System.Windows.Media.Colors.Gray
                                        : IMethods.ConvertStringToColor("#e32636"));
                            });

                            // The request is started without awaiting, so the handler returns at
                            // once and its result is not handled here.
                            apiHelper.AddOrRemoveFavoriteTrack(topSong).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // Reached only when the item is not in the top songs list.
                        var itemLatest =
                            ListLatestMusic.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                        if (itemLatest != null)
                        {
                            if (itemLatest.DataContext is SongDataClass latest)
                            {
                                var apiHelper = new ApiHelper(MainContext, Dispatcher);

                                Dispatcher.Invoke(() =>
                                {
                                    latest.FavoritedColor = new System.Windows.Media.SolidColorBrush(
                                        latest.IsFavoriated == true
                                            ? System.Windows.Media.Colors.Gray
                                            : IMethods.ConvertStringToColor("#e32636"));
                                });

                                // Same toggle and request as for top songs, applied to the latest
                                // music item.
                                apiHelper.AddOrRemoveFavoriteTrack(latest).ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
    }
}
