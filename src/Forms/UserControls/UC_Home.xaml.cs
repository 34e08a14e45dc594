/*
 * Builds the home page's three lists: public playlists, the news feed and the weekly top songs.
 * Each list is bound to an ObservableCollection. Playlists and top songs are first filled from
 * SQLite on a background thread. They are then refreshed from the API through PollyController's
 * retry function, merged into what is already shown and written back to SQLite. The news feed is
 * only fetched from the API and replaces its list outright. The click handlers find the clicked
 * item by asking each list for the container of the control's data context, then open a page,
 * start playback or toggle a favorite.
 */
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using static DeepSoundDesktop.SQLite.DataTables;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PlaylistDataClass = DeepSoundDesktop.Helpers.Model.FodyClasses.PlaylistDataClass;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_Home.xaml
    /// </summary>
    public partial class UC_Home
    {
        /// <summary>
        /// Host window, used to push new pages with UC_Append and to reach its AudioPlayer and
        /// DisplaySongOnUi.
        /// </summary>
        private readonly MainWindow MainContext;

        /// <summary>
        /// Backing collections for the three lists. Several paths replace a collection with a new
        /// instance instead of editing it. Each such path must re-assign the list's ItemsSource,
        /// because the list keeps showing the instance it was given.
        /// </summary>
        private ObservableCollection<PlaylistDataClass> _playlists = new ObservableCollection<PlaylistDataClass>();
        private ObservableCollection<NewsFeed> _newsFeed = new ObservableCollection<NewsFeed>();
        private ObservableCollection<SongDataClass> _weeklyTop = new ObservableCollection<SongDataClass>();
        public UC_Home(MainWindow main)
        {
            try
            {
                MainContext = main;
                InitializeComponent();
                // The bar stays visible until GetNewsFeed_API hides it or the connectivity check
                // below fails.
                NewsProgressBar.Visibility = Visibility.Visible;
                // Binding the empty collections up front lets rows appear as soon as items are
                // added; later replacements rebind.
                ListPlaylists.ItemsSource = _playlists;
                ListNewsFeed.ItemsSource = _newsFeed;
                ListWeeklyTop.ItemsSource = _weeklyTop;

                //Get News Feed
                if (IMethods.CheckForInternetConnection())
                {
                    // The fetch is wrapped as a delegate list for PollyController and is not
                    // awaited, so the constructor returns while the request runs. GetNewsFeed_API
                    // throws on a non-200 status, which is the failure the retry function is
                    // handed.
                    List<Func<Task>> action = new List<Func<Task>>
                    {
                        () => GetNewsFeed_API("30","0")
                    };

                    PollyController.RunRetryPolicyFunction(action);
                }
                else
                {
                    // Offline, no fetch is attempted, so the bar is hidden here and the list
                    // switches to the no-connection style.
                    NewsProgressBar.Visibility = Visibility.Collapsed;
                    ListNewsFeed.Style = (Style)FindResource("StyleNoConnection");
                }

                // Starts the SQLite loads and the playlist and trending refreshes; being async
                // void, it returns to the constructor at its first await.
                CallHomeApi();
            }
            catch (Exception e)
            { 
                // Only failures raised before the first await of the started calls land here.
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Runs the SQLite loads first and only then the network refreshes. This order means
        /// GetPlaylists_API and GetTrending_API find the stored items already in their collections
        /// and merge into them instead of rebuilding the lists. Being async void, its exceptions
        /// are handled by the catch below instead of reaching the caller.
        /// </summary>
        private async void CallHomeApi()
        {
            try
            {
                await Task.Run(() =>
                {
                    // Both loaders read SQLite on this pool thread and apply their collection and
                    // control changes on the UI thread through Dispatcher.Invoke.
                    GetPlaylists_Async();

                    //get weekly top
                    GetWeeklyTop_Async();
                });

                // Connectivity is checked again before each refresh, since it can change while
                // SQLite loads.
                if (IMethods.CheckForInternetConnection())
                {
                    List<Func<Task>> action = new List<Func<Task>>
                    {
                        GetPlaylists_API
                    };

                    // Not awaited, so the playlist refresh overlaps the trending refresh below.
                    PollyController.RunRetryPolicyFunction(action);
                }

                if (IMethods.CheckForInternetConnection())
                {
                    List<Func<Task>> action = new List<Func<Task>>
                    {
                        GetTrending_API
                    };

                    // Awaited, so an exception carried by the returned task is handled by the
                    // catch below.
                    await PollyController.RunRetryPolicyFunction(action);
                }

            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Fetches up to 15 public playlists from offset 0, drops private ones, merges them into
        /// _playlists and stores them in SQLite. Any status other than 200 throws a bare exception
        /// so the retry wrapper sees a failure. A 200 with no playlists leaves both the list and
        /// the database untouched.
        /// </summary>
        private async Task GetPlaylists_API()
        {
            var (apiStatus, respond) = await RequestsAsync.Playlist.GetPublicPlaylistAsync("15", "0");
            if (apiStatus == 200)
            {
                var result = respond as PlaylistObject;
                if (result?.Playlist?.Count > 0)
                {
                    // Names are HTML-decoded here, and each row's BitmapImage is taken from the
                    // local image cache under the Playlists folder.
                    var list = result.Playlist.Select(playlist => new PlaylistDataClass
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
                        BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady)
                    }).ToList();

                    // Playlists whose Privacy equals 1 are removed before caching, display and
                    // storage, so none reach the UI or SQLite.
                    list.RemoveAll(x => x.Privacy.Equals(1));

                    var urls = new List<string>();
                    list.ForEach(a => urls.Add(a.ThumbnailReady));
                    // Thumbnail URLs are handed to the image cache under the same Playlists folder
                    // that GetImageFromCache reads.
                    IMethods.SaveToLocal("Playlists", urls);

                    // Merge path when rows are already shown, for example from the SQLite load.
                    // Otherwise the else branch swaps in a new collection. If every fetched
                    // playlist was private, list is empty and the else branch clears the display.
                    if (_playlists.Count != 0 && list.Count > 0)
                        foreach (var item in list)
                        {
                            // Playlists are matched by Id, and a match is updated in place so its
                            // bound row refreshes without being recreated.
                            var check = _playlists.FirstOrDefault(x => x.Id == item.Id);
                            if (check != null)
                            {
                                if (check.ThumbnailReady != item.ThumbnailReady)
                                {
                                    // photo changed
                                    check.ThumbnailReady = item.ThumbnailReady;
                                    // The image is reloaded from the cache using the new URL,
                                    // which SaveToLocal above has just been given.
                                    check.BitmapImage = IMethods.GetImageFromCache("Playlists", item.ThumbnailReady);
                                }

                                // item.Name was already decoded during mapping, so this compares
                                // the shown name with the decoded fetched name.
                                if (check.Name != item.Name)
                                {
                                    // name changed
                                    check.Name = IMethods.HtmlDecodestring(item.Name);
                                }
                            }
                            else
                            {
                                // Playlists not yet shown go to the front of the list.
                                _playlists.Insert(0, item);
                            }

                            // Drops shown playlists whose Id is not among the fetched ones. It
                            // sits inside the loop, so it runs once per fetched item, and passes
                            // after the first find nothing left to remove. With A,B shown and B,C
                            // fetched, the first pass updates B and removes A, then C is inserted,
                            // leaving C,B.
                            _playlists.RemoveAll(x => list.All(y => y.Id != x.Id));
                        }
                    else
                    {
                        // New instance, so ItemsSource is re-assigned.
                        _playlists = new ObservableCollection<PlaylistDataClass>(list);
                        ListPlaylists.ItemsSource = _playlists;
                    }
                     
                    // The SQLite write runs on a pool thread. Nothing follows the await, so
                    // ConfigureAwait(false) affects no later code.
                    await Task.Run(() =>
                    {
                        // An empty list, for example when every playlist is private, skips the
                        // write.
                        if (list.Count <= 0) return;
                        SqLiteDatabase database = new SqLiteDatabase();

                        // Each row is flattened into a PlaylistTb, with Publisher serialized to a
                        // JSON string.
                        var playlists = list.Select(pl => new PlaylistTb
                        {
                            Thumbnail = pl.Thumbnail,
                            Id = pl.Id,
                            ThumbnailReady = pl.ThumbnailReady,
                            Name = IMethods.HtmlDecodestring(pl.Name),
                            Songs = pl.Songs,
                            Time = pl.Time,
                            UserId = pl.UserId,
                            Publisher = JsonConvert.SerializeObject(pl.Publisher),
                            IsOwner = pl.IsOwner,
                            Privacy = pl.Privacy,
                            PrivacyText = pl.PrivacyText,
                            Uid = pl.Uid,
                            Url = pl.Url
                        }).ToList();
                        database.Insert_To_PlaylistsTable(new ObservableCollection<PlaylistTb>(playlists));

                    }).ConfigureAwait(false);
                }
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Fills _playlists from SQLite and, despite its name, runs synchronously on the caller's
        /// thread, which is a pool thread when called from CallHomeApi. All collection and control
        /// changes go through Dispatcher.Invoke. A null result keeps the current collection. An
        /// empty result is swapped in without rebinding, which leaves GetPlaylists_API on its
        /// replace path.
        /// </summary>
        private void GetPlaylists_Async()
        {
            try
            {
                SqLiteDatabase sqLiteDatabase = new SqLiteDatabase();
                var data = sqLiteDatabase.Get_From_PlaylistsTable();

                Dispatcher.Invoke(() =>
                {
                    if (data != null)
                    {
                        _playlists = data;
                    }

                    if (_playlists.Count > 0)
                    {
                        ListPlaylists.ItemsSource = _playlists;
                        foreach (var playlist in _playlists)
                        {
                            // This already runs on the dispatcher thread, so the nested Invoke
                            // runs the assignment in place. The bitmap is rebuilt from the cache
                            // because the rows written in GetPlaylists_API carry no image.
                            Dispatcher.Invoke(() =>
                            {
                                playlist.BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady);
                            });
                        }
                    }
                });
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Fetches the news feed page given by limit and offset, both passed as strings, and shows
        /// it. Unlike the other lists, the result replaces _newsFeed with no merge and is not
        /// written to SQLite. A non-200 status hides the bar and throws so the retry wrapper sees a
        /// failure. A response of another type only hides the bar.
        /// </summary>
        private async Task GetNewsFeed_API(string limit = "30", string offset = "0")
        {
            var (apiStatus, respond) = await RequestsAsync.User.GetNewsFeedAsync(limit, offset);
            if (apiStatus.Equals(200))
            {
                if (respond is DeepSoundClient.Classes.User.GetFeedObject result)
                {
                    // With zero items this block is skipped and _newsFeed keeps its previous
                    // contents. On first load that is the empty collection, which leads to the
                    // no-content style below.
                    if (result.Data.Count > 0)
                    {
                        // Each activity is copied into a NewsFeed with a full copy of its user
                        // data, HTML-decoding the activity text, song name and user name.
                        // VisibilityIsPro is Visible only when the user's IsPro equals 1, and
                        // isPlaying starts every row at the play icon.
                        var list = result.Data.Select(f => new NewsFeed
                        {
                            AId = f.AId,
                            ActivityText = IMethods.HtmlDecodestring(f.ActivityText),
                            ActivityTimeFormatted = f.ActivityTimeFormatted,
                            AlbumText = f.AlbumText,
                            SAudioId = f.SAudioId,
                            SCategory = f.SCategory,
                            SDuration = f.SDuration,
                            SId = f.SId,
                            SName = IMethods.HtmlDecodestring(f.SName),
                            SPrice = f.SPrice,
                            SThumbnail = f.SThumbnail,
                            STime = f.STime,
                            SUrl = f.SUrl,
                            Album = f.Album,
                            UserData = new UserDataClass
                            {
                                Id = f.UserData.Id,
                                Name = IMethods.HtmlDecodestring(f.UserData.Name),
                                Uploads = f.UserData.Uploads,
                                OrAvatar = f.UserData.OrAvatar,
                                CountryName = f.UserData.CountryName,
                                Username = f.UserData.Username,
                                About = f.UserData.About,
                                AboutDecoded = f.UserData.AboutDecoded,
                                Active = f.UserData.LastActive,
                                Admin = f.UserData.Admin,
                                Age = f.UserData.Age,
                                Artist = f.UserData.Artist,
                                Avatar = f.UserData.Avatar,
                                Balance = f.UserData.Balance,
                                CountryId = f.UserData.CountryId,
                                Cover = f.UserData.Cover,
                                Email = f.UserData.Email,
                                EmailCode = f.UserData.EmailCode,
                                Facebook = f.UserData.Facebook,
                                Gender = f.UserData.Gender,
                                GenderText = f.UserData.GenderText,
                                Google = f.UserData.Google,
                                Instagram = f.UserData.Instagram,
                                IpAddress = f.UserData.IpAddress,
                                IsPro = f.UserData.IsPro,
                                Language = f.UserData.Language,
                                LastActive = f.UserData.LastActive,
                                NameV = f.UserData.NameV,
                                OrCover = f.UserData.OrCover,
                                ProTime = f.UserData.ProTime,
                                Registered = f.UserData.Registered,
                                Src = f.UserData.Src,
                                Twitter = f.UserData.Twitter,
                                Url = f.UserData.Url,
                                Verified = f.UserData.Verified,
                                Wallet = f.UserData.Wallet,
                                Website = f.UserData.Website,
                                IsFollowing = f.UserData.IsFollowing
                            },
                            TrackData = f.TrackData,
                            VisibilityIsPro = f.UserData.IsPro.Equals(1) ? Visibility.Visible : Visibility.Collapsed,
                            BitmapImageSong = IMethods.GetImageFromCache("Songs", f.SThumbnail),
                            BitmapImageUser = IMethods.GetImageFromCache("Users", f.UserData.Avatar),
                            ActivityTime = f.ActivityTime,
                            IsSongOwner = f.IsSongOwner,
                            isPlaying = PackIconKind.Play

                        }).ToList();

                        // Replaced, not merged; the new instance is bound at the ItemsSource
                        // assignment below.
                        _newsFeed = new ObservableCollection<NewsFeed>(list);

                        ////Save images in cache
                        var urls = new List<string>();
                        list.ForEach(a => urls.Add(a.SThumbnail));
                        // Song thumbnails and user avatars go to separate cache folders, the same
                        // ones the mapping above reads from.
                        IMethods.SaveToLocal("Songs", urls);

                        var avatarUrls = new List<string>();
                        list.ForEach(a => avatarUrls.Add(a.UserData.Avatar));
                        IMethods.SaveToLocal("Users", avatarUrls);
                    }

                    // Reached on any 200 response of the expected type, so the bar is hidden even
                    // when the feed was empty.
                    NewsProgressBar.Visibility = Visibility.Collapsed;
                    ListNewsFeed.ItemsSource = _newsFeed;
                    try
                    {
                        // A positive count reveals the feed panel. The default case covers a count
                        // of zero and switches the list to its no-content style.
                        switch (_newsFeed.Count)
                        {
                            case > 0:
                                NewsFeed_Panel.Visibility = Visibility.Visible;
                                break;
                            default:
                            {
                                if (_newsFeed.Count == 0)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        ListNewsFeed.Style = (Style)FindResource("StyleNoContent");
                                    });
                                }

                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // FindResource throws when the style key is missing, so this handler hides
                        // the bar again and reports the error.
                        NewsProgressBar.Visibility = Visibility.Collapsed;
                        IMethods.DisplayReportResultTrack(e);
                    }
                }
                else
                {
                    NewsProgressBar.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                NewsProgressBar.Visibility = Visibility.Collapsed;
                throw new Exception();
            }
        }

        /// <summary>
        /// Fetches the top 12 trending songs, with the other two arguments left as empty strings.
        /// It keeps only songs with a well-formed AudioLocation, merges them into _weeklyTop and
        /// stores them in SQLite. A non-200 status throws a bare exception, and a 200 with no songs
        /// changes nothing.
        /// </summary>
        private async Task GetTrending_API()
        {
            var (apiStatus, respond) = await RequestsAsync.Common.GetTrendingAsync("12", "", "");
            if (apiStatus.Equals(200))
            {
                if (respond is DeepSoundClient.Classes.Common.GetTrendingObject result && result.TopSongs.Count > 0)
                {
                    // Url is taken from SecureUrl and Shares from CountShares. FavoritedColor is
                    // the #e32636 brush when IsFavoriated is true and gray in every other case.
                    var list = result.TopSongs.Select(t => new SongDataClass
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
                        BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                        FavoritedColor = t.IsFavoriated == true
                            ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                            : new SolidColorBrush(Colors.Gray)
                    }).ToList();

                    ////Save images in cache
                    var urls = new List<string>();
                    list.ForEach(a => urls.Add(a.Thumbnail));
                    // Every fetched thumbnail is cached, including those of songs dropped below
                    // for a bad AudioLocation.
                    IMethods.SaveToLocal("Songs", urls);

                    // Merge path when the SQLite load already filled the list; otherwise a new
                    // filtered collection is bound.
                    if (_weeklyTop.Count != 0 && list.Count > 0)
                    {
                        // Iterates a copy, so removing songs from list inside the loop does not
                        // break the enumeration.
                        foreach (var item in list.ToList())
                        {
                            // Uri.IsWellFormedUriString returns false for null, so a song with no
                            // audio location fails this check.
                            if (Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                            {
                                var check = _weeklyTop.FirstOrDefault(x => x.Id == item.Id);
                                if (check != null)
                                {
                                    // The favorite state and its brush are always refreshed;
                                    // thumbnail, title and category are refreshed only when they
                                    // differ.
                                    check.IsFavoriated = item.IsFavoriated;
                                    check.FavoritedColor = item.IsFavoriated == true
                                        ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                                        : new SolidColorBrush(Colors.Gray);

                                    if (check.Thumbnail != item.Thumbnail)
                                    {
                                        // photo changed
                                        check.Thumbnail = item.Thumbnail;
                                        check.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                                    }

                                    if (check.Title != item.Title)
                                    {
                                        // Title changed
                                        check.Title = IMethods.HtmlDecodestring(item.Title);
                                    }

                                    if (check.CategoryName != item.CategoryName)
                                    {
                                        // item.CategoryName changed
                                        check.CategoryName = item.CategoryName;
                                    }
                                }
                                else
                                {
                                    // Songs not yet shown go to the front of the list.
                                    _weeklyTop.Insert(0, item);
                                }
                            }
                            else
                            {
                                // Removing the song from list also lets the removal step below
                                // take it off the display if SQLite had shown it.
                                list.Remove(item);
                            }
                        }

                        // Runs once after the loop and compares against the filtered list. With
                        // songs 1,2 shown and 2,3 fetched, where 3 has a bad AudioLocation, 3 is
                        // dropped and 1 is removed, leaving only 2.
                        _weeklyTop.RemoveAll(x => list.All(y => y.Id != x.Id));
                    }
                    else
                    {
                        foreach (var item in list.ToList())
                        {
                            if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                            {
                                list.Remove(item)
                                    ; // make sure we not add song without audio location
                            }
                        }

                        // New instance, so ItemsSource is rebound through the dispatcher.
                        _weeklyTop = new ObservableCollection<SongDataClass>(list); 
                        Dispatcher.Invoke(() =>
                        {
                            ListWeeklyTop.ItemsSource = _weeklyTop;
                        });
                    }

                    // Stops before the SQLite write when no playable songs remain. Unlike the
                    // playlist refresh, the write below runs on the current thread, not inside
                    // Task.Run.
                    if (list.Count <= 0) return;
                    SqLiteDatabase database = new SqLiteDatabase();
                    // Nested objects and arrays are serialized to JSON strings for WeeklyTopTb.
                    // IsPlay is stored as false whatever the song's current state.
                    var weeklyTops = list.Select(t => new WeeklyTopTb
                    {
                        Id = t.Id,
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
                        
                    database.Insert_To_WeeklyTopTable(new ObservableCollection<WeeklyTopTb>(weeklyTops));
                }
            }
            else
            {
                throw new Exception();
            }
        }
         
        /// <summary>
        /// Fills _weeklyTop from SQLite on the caller's thread and applies changes through
        /// Dispatcher.Invoke. It follows the same rules as GetPlaylists_Async: a null result keeps
        /// the current collection, and an empty one is swapped in without rebinding.
        /// </summary>
        private void GetWeeklyTop_Async()
        {
            try
            {
                SqLiteDatabase sqLiteDatabase = new SqLiteDatabase();
                var data = sqLiteDatabase.Get_From_WeeklyTopTable();

                Dispatcher.Invoke(() =>
                {
                    if (data != null)
                    {
                        _weeklyTop = data;
                    }

                    if (_weeklyTop.Count > 0)
                    {
                        ListWeeklyTop.ItemsSource = _weeklyTop;
                        foreach (var song in _weeklyTop)
                        { 
                            // The bitmap and favorite brush are rebuilt from the stored thumbnail
                            // and IsFavoriated, because neither is among the columns
                            // GetTrending_API writes.
                            song.BitmapImageSong = IMethods.GetImageFromCache("Songs", song.Thumbnail);

                            song.FavoritedColor = song.IsFavoriated == true
                                ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                                : new SolidColorBrush(Colors.Gray);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #region Events

        /// <summary>
        /// Pages the playlist strip left. It walks items from last to first and selects the first
        /// one whose left edge lies left of the list's own left edge, which is the nearest item
        /// hidden on that side, then scrolls it into view. With the list at X=100 and items at
        /// X=-80 and 60, the item at 60 is chosen. Selection changes as a side effect. When no item
        /// lies to the left, nothing happens.
        /// </summary>
        private void Btn_ScrollLeft_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both the list and item positions are taken relative to this control so that they
                // can be compared.
                var absolutePoint = ListPlaylists.TransformToAncestor(this).Transform(new Point(0, 0));
                for (int i = ListPlaylists.Items.Count - 1; i >= 0; i--)
                {
                    var x = (ListPlaylists.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem)
                        .TransformToAncestor(this).Transform(new Point(0, 0)).X;
                    if (x < absolutePoint.X)
                    {
                        ListPlaylists.SelectedIndex = i;
                        ListPlaylists.ScrollIntoView(ListPlaylists.SelectedItem);
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Pages right by selecting the first item whose right edge passes the list's right edge
        /// and scrolling it into view. With the list at X=100 and width 600, its right edge is 700.
        /// An item at X=560 with width 180 ends at 740 and is chosen.
        /// </summary>
        private void Btn_ScrollRight_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var absolutePoint = ListPlaylists.TransformToAncestor(this).Transform(new Point(0, 0));
                for (var i = 0; i < ListPlaylists.Items.Count; i++)
                {
                    var listBoxItem = ListPlaylists.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem; 
                    var relativePoint = listBoxItem.TransformToAncestor(this).Transform(new Point(0, 0));

                    //abs point X + width xlist + 
                    if (relativePoint.X + listBoxItem.ActualWidth > absolutePoint.X + ListPlaylists.ActualWidth)
                    {
                        ListPlaylists.SelectedIndex = i;
                        ListPlaylists.ScrollIntoView(ListPlaylists.SelectedItem);
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Shared click handler for buttons inside all three lists, handling only buttons tagged
        /// Play/Stop. The owning list is found by asking playlists, then news feed, then weekly top
        /// for a container for the button's data context. The first list that returns one decides
        /// the branch.
        /// </summary>
        private void btn_ClickOnListBoxItem(object sender, RoutedEventArgs e)
        { 
            try
            {
                if (sender is not Button button || !button.Tag.Equals("Play/Stop")) return;
                var data = button.DataContext;
                if (ListPlaylists.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem itemPlaylist)
                {
                    itemPlaylist.IsSelected = true;
                    // Only a button whose content is a PackIcon opens the playlist page, which
                    // receives the playlist as JSON.
                    if (button.Content is not PackIcon) return;
                    var p = itemPlaylist.DataContext as PlaylistDataClass;
                    if (p == null) return;
                    var json = JsonConvert.SerializeObject(p);
                    var uc = new UC_Playlist(MainContext, json);
                    MainContext.UC_Append(uc);
                }
                else 
                    if (ListNewsFeed.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem itemNewsFeed)
                { 
                    itemNewsFeed.IsSelected = true;
                    if (button.Content is not PackIcon) return;
                    var n = itemNewsFeed.DataContext as NewsFeed;
                    if (n == null) return; 
                    // The news item's track is mapped into a one-song queue. It plays only when
                    // its AudioLocation is a well-formed absolute URI, under a queue name built
                    // from the activity id.
                    var list = new ObservableCollection<SongDataClass>
                    {
                       ClassMapper.Mapper?.Map<SongDataClass>(n.TrackData)
                    };
                    if (list.Count > 0 && Uri.IsWellFormedUriString(list[0].AudioLocation, UriKind.Absolute))
                    {
                        MainContext.AudioPlayer.InitializeTracks(list, "_newsFeed?id=" + n.AId, 0);
                    }
                }
                else 
                    if (ListWeeklyTop.ItemContainerGenerator.ContainerFromItem(data) is ListBoxItem itemTrending)
                {
                    itemTrending.IsSelected = true;
                    if (itemTrending.DataContext is SongDataClass song)
                    {
                        // Song details are shown from a pool thread, then the continuation queues
                        // the whole weekly top list starting at the clicked song's index.
                        // ContinueWith with no options runs the continuation whether or not the
                        // display step succeeded.
                        Task.Run(() => { MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<DeepSoundClient.Classes.Global.SoundDataObject>(song)); }).ContinueWith(_=>
                        { 
                            MainContext.AudioPlayer.InitializeTracks(_weeklyTop, "_weeklyTop",_weeklyTop.IndexOf(song));
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Toggles a weekly top song's favorite. The brush is flipped from the current IsFavoriated
        /// before the request is sent, so a favorited song turns gray at once. The request task is
        /// not awaited, so its failures do not reach the catch below.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            try
            { 
                if (sender is not Button button) return;
                var data = button.DataContext;
                // Buttons whose data context has no container in the weekly top list are ignored.
                if (ListWeeklyTop.ItemContainerGenerator.ContainerFromItem(data) is not ListBoxItem item) return;

                if (item.DataContext is not SongDataClass song) return;

                var request = new ApiHelper(MainContext, Dispatcher);
                Dispatcher.Invoke(() =>
                {
                    song.FavoritedColor = song.IsFavoriated == true
                        ? new SolidColorBrush(Colors.Gray)
                        : new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"));
                });
                 
                request.AddOrRemoveFavoriteTrack(song).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
          
        /// <summary>
        /// Clicking an image in a news feed row opens that row's user as a UC_Artist page, passing
        /// the user data as JSON. Images in the other lists fail the container lookup and are
        /// ignored.
        /// </summary>
        private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is not Image image) return;
                var data = image.DataContext;
                if (ListNewsFeed.ItemContainerGenerator.ContainerFromItem(data) is not ListBoxItem itemNews) return;

                if (itemNews.DataContext is not NewsFeed newsFeed) return;

                var json = JsonConvert.SerializeObject(newsFeed.UserData);
                var uc = new UC_Artist(MainContext, json);
                MainContext.UC_Append(uc);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }
        #endregion
    }
}
