/*
 * Wraps the server calls for favorites, playlists, follows, logout and site options, and keeps the
 * local SQLite tables and the on-screen collections in step with them. A MainWindow and its
 * Dispatcher are handed in at construction. The favorite toggle and the recently-played update
 * reach UI-bound collections through Dispatcher.Invoke, and the favorite toggle writes to the
 * database from a pool thread. Each method catches exceptions raised in its body and hands them to
 * IMethods.DisplayReportResultTrack, so a failed request or write is reported instead of thrown to
 * the caller. An error reply to the options request triggers LogoutUserAsync, which wipes the
 * local tables before logging out on the server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DeepSoundClient;
using DeepSoundDesktop.Forms;
using DeepSoundDesktop.Forms.UserControls;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using static DeepSoundDesktop.SQLite.DataTables;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Functions
{
    /// <summary>
    /// Holds no state of its own beyond the window and dispatcher. Every method builds a fresh
    /// SqLiteDatabase, so no connection object is shared between calls.
    /// </summary>
    public class ApiHelper
    {
        /// <summary>
        /// Source of UcFavouritesList, whose first entry, when present, is treated as the
        /// favourites view whose list is edited in place.
        /// </summary>
        private readonly MainWindow MainContext;
        /// <summary>
        /// Used to run UI-collection changes on the thread that owns them. Work started from
        /// Task.Run or after ConfigureAwait(false) must go through it before touching those
        /// collections.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher Dispatcher;

        /// <summary>
        /// Stores both references without checking them. Later calls dereference them, so the
        /// caller must pass a live window and its dispatcher.
        /// </summary>
        public ApiHelper(MainWindow main, System.Windows.Threading.Dispatcher dispatcher)
        {
            try
            {
                MainContext = main;
                Dispatcher = dispatcher;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #region Functions ApiRequest
         
        /// <summary>
        /// Reads t.IsFavoriated as the state before the click, updates the favourites view and the
        /// FavoriteTb table to match, and only then flips the flag and tells the server. Example:
        /// with IsFavoriated false, the song is added to the view and inserted into the table, the
        /// flag becomes true, and AddOrRemoveFavoriteTrackAsync is sent with t.AudioId.
        /// </summary>
        public async Task AddOrRemoveFavoriteTrack(SongDataClass t)
        {
            try
            {
                var sql = new SqLiteDatabase();
                // Flat copy of t for the favourites table. Title and Description are HTML-decoded.
                // The nested objects (Publisher, TagsFiltered, SongArray, Comments, TagsArray) are
                // serialized to JSON strings so they fit text columns. IsPlay is forced to false
                // so a stored row never comes back marked as playing.
                var favorite = new FavoriteTb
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
                };

                // A null flag skips all local changes. The toggle further down leaves it null,
                // because negating a null bool? yields null, but the server request is still sent.
                if (t.IsFavoriated != null)
                {
                    if (t.IsFavoriated == false)
                    {
                        // Task.Run keeps the database insert off the caller's thread.
                        // Dispatcher.Invoke blocks that worker until the UI change is done, so the
                        // song appears in the view before its row is written.
                        await Task.Run((() =>
                        {
                            Dispatcher.Invoke((() =>
                            {
                                // UcFavouritesList may be empty, for example when the favourites
                                // view has not been built yet. In that case only the table
                                // changes, and the view will not show the song until it reloads.
                                var data = MainContext.UcFavouritesList.FirstOrDefault() as UC_Favourites;
                                if (data != null)
                                {
                                    // Matching on Id keeps the view from holding the same song
                                    // twice when the toggle runs again before a refresh. The
                                    // thumbnail is loaded from the "Songs" image cache only for a
                                    // song that is actually added.
                                    if (data._favourites.FirstOrDefault(sqlSong => sqlSong.Id == t.Id) == null)
                                    {
                                        t.BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail);
                                        data._favourites.Add(t);
                                    }
                                }
                            }));

                            // Runs on the pool thread after the Invoke above returns, so the view
                            // edit always happens first.
                            sql.Insert_To_FavouritesTable(favorite);
                        })).ConfigureAwait(false);
                    }
                    else
                    {
                        // Mirror of the add branch for a song that was already a favorite. The UI
                        // removal runs through the dispatcher, then the row is deleted on the pool
                        // thread.
                        await Task.Run((() =>
                        {
                            Dispatcher.Invoke((() =>
                            {
                                // Checks that a view exists before calling First, which would
                                // throw on an empty list.
                                if (MainContext.UcFavouritesList.FirstOrDefault() != null)
                                {
                                    var data = MainContext.UcFavouritesList.First() as UC_Favourites;
                                    if (data != null)
                                    {
                                        if (data._favourites.FirstOrDefault(sqlSong => sqlSong.Id == t.Id) !=
                                            null)
                                        {
                                            // Removes only the first entry with a matching Id. The
                                            // add branch's duplicate check is what keeps that
                                            // entry unique.
                                            data._favourites.Remove(data._favourites.First(sqlSong => sqlSong.Id == t.Id));
                                        }
                                    }
                                }
                            }));

                            // Passes the same snapshot built at the top, so the delete sees the
                            // values t had before the toggle.
                            sql.Delete_From_FavouritesTable(favorite);
                        })).ConfigureAwait(false);
                    }
                }

                //Run Api new
                t.IsFavoriated = !t.IsFavoriated;
                // The flag was flipped just above, after the local branches, so those branches saw
                // the old state. The request's result is not inspected, so the server and local
                // state can disagree if it fails. Because of the earlier ConfigureAwait(false),
                // this line may run on a pool thread.
                await RequestsAsync.Tracks.AddOrRemoveFavoriteTrackAsync(t.AudioId);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Drops every local table first, then logs out on the server. The local data is therefore
        /// gone even if the server call throws. In that case the exception is only reported.
        /// </summary>
        public async Task LogoutUserAsync()
        {
            try
            {
                var sqlClass = new SqLiteDatabase();
                // Runs synchronously on the caller's thread before the first await.
                sqlClass.DropAll();

                await RequestsAsync.Auth.LogoutAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Fetches site settings and, on success, caches them in ListUtils.SettingsSiteList and in
        /// the options table. Any other outcome leaves the old settings in place. An ErrorObject
        /// reply additionally logs the user out.
        /// </summary>
        public async Task GetOptions_Async()
        {
            try
            {
                // Returns a status code and a response object whose runtime type tells a settings
                // payload from an error payload.
                var (apiStatus, respond) = await DeepSoundClient.Current.GetOptionsAsync();
                switch (apiStatus)
                {
                    // A 200 whose body is not an OptionsObject falls through silently, and nothing
                    // is cached.
                    case 200:
                    {
                        // If DataOptions is null, the member reads below throw. The outer catch
                        // then reports the exception, and neither cache is updated.
                        if (respond is OptionsObject result)
                        {
                            // One-to-one copy of every DataOptions field into the table row. A
                            // field added to the server model is not cached unless a line is added
                            // here.
                            var dataOptions = new OptionsTb()
                            {
                                Name = result.DataOptions.Name,
                                AjaxUrl = result.DataOptions.AjaxUrl,
                                AmazoneS3Key = result.DataOptions.AmazoneS3Key,
                                AmazoneS3SKey = result.DataOptions.AmazoneS3SKey,
                                AppsApiKey = result.DataOptions.AppsApiKey,
                                CensoredWords = result.DataOptions.CensoredWords,
                                Commission = result.DataOptions.Commission,
                                ConvertSpeed = result.DataOptions.ConvertSpeed,
                                Currency = result.DataOptions.Currency,
                                DeleteAccount = result.DataOptions.DeleteAccount,
                                Description = result.DataOptions.Description,
                                Email = result.DataOptions.Email,
                                FacebookAppKey = result.DataOptions.FacebookAppKey,
                                FbLogin = result.DataOptions.FbLogin,
                                FfmpegBinaryFile = result.DataOptions.FfmpegBinaryFile,
                                FfmpegSystem = result.DataOptions.FfmpegSystem,
                                FtpEndpoint = result.DataOptions.FtpEndpoint,
                                FtpHost = result.DataOptions.FtpHost,
                                FtpPassword = result.DataOptions.FtpPassword,
                                FtpPath = result.DataOptions.FtpPath,
                                FtpPort = result.DataOptions.FtpPort,
                                FtpUpload = result.DataOptions.FtpUpload,
                                FtpUsername = result.DataOptions.FtpUsername,
                                GoPro = result.DataOptions.GoPro,
                                Google = result.DataOptions.Google,
                                GoogleAppKey = result.DataOptions.GoogleAppKey,
                                IsOk = result.DataOptions.IsOk,
                                Keyword = result.DataOptions.Keyword,
                                Language = result.DataOptions.Language,
                                LastAdminCollection = result.DataOptions.LastAdminCollection,
                                LastBackup = result.DataOptions.LastBackup,
                                LastCreatedSitemap = result.DataOptions.LastCreatedSitemap,
                                MaxUpload = result.DataOptions.MaxUpload,
                                NightMode = result.DataOptions.NightMode,
                                PaypalId = result.DataOptions.PaypalId,
                                PaypalMode = result.DataOptions.PaypalMode,
                                PaypalSecret = result.DataOptions.PaypalSecret,
                                PlusLogin = result.DataOptions.PlusLogin,
                                ProPrice = result.DataOptions.ProPrice,
                                ProUploadLimit = result.DataOptions.ProUploadLimit,
                                Recaptcha = result.DataOptions.Recaptcha,
                                RecaptchaKey = result.DataOptions.RecaptchaKey,
                                Region = result.DataOptions.Region,
                                S3BucketName = result.DataOptions.S3BucketName,
                                S3Upload = result.DataOptions.S3Upload,
                                ScriptVersion = result.DataOptions.ScriptVersion,
                                SiteUrl = result.DataOptions.SiteUrl,
                                SmtpEncryption = result.DataOptions.SmtpEncryption,
                                SmtpHost = result.DataOptions.SmtpHost,
                                SmtpOrMail = result.DataOptions.SmtpOrMail,
                                SmtpPassword = result.DataOptions.SmtpPassword,
                                SmtpPort = result.DataOptions.SmtpPort,
                                SmtpUsername = result.DataOptions.SmtpUsername,
                                Theme = result.DataOptions.Theme,
                                ThemeUrl = result.DataOptions.ThemeUrl,
                                Title = result.DataOptions.Title,
                                TwLogin = result.DataOptions.TwLogin,
                                TwitterAppId = result.DataOptions.TwitterAppId,
                                TwitterAppKey = result.DataOptions.TwitterAppKey,
                                UserAds = result.DataOptions.UserAds,
                                UserMaxUpload = result.DataOptions.UserMaxUpload,
                                UserRegistration = result.DataOptions.UserRegistration,
                                UserStatics = result.DataOptions.UserStatics,
                                Validation = result.DataOptions.Validation,
                                VerificationBadge = result.DataOptions.VerificationBadge,
                                WowonderAppId = result.DataOptions.WowonderAppId,
                                WowonderAppKey = result.DataOptions.WowonderAppKey,
                                WowonderDomainUri = result.DataOptions.WowonderDomainUri,
                                WowonderImg = result.DataOptions.WowonderImg,
                                WowonderLogin = result.DataOptions.WowonderLogin,
                                ServerKey = result.DataOptions.ServerKey,
                                AudioStatics = result.DataOptions.AudioStatics,
                                AutoFriendUsers = result.DataOptions.AutoFriendUsers,
                                FacebookUrl = result.DataOptions.FacebookUrl,
                                GoogleUrl = result.DataOptions.GoogleUrl,
                                CurrencySymbol = result.DataOptions.CurrencySymbol,
                                MaintenanceMode = result.DataOptions.MaintenanceMode,
                                TwitterUrl = result.DataOptions.TwitterUrl,
                                WavesColor = result.DataOptions.WavesColor
                            };
                            // The in-memory copy is set before the database write, so code reading
                            // SettingsSiteList sees the new values even if the insert fails.
                            ListUtils.SettingsSiteList = dataOptions;

                            var sqlClass = new SqLiteDatabase();
                            sqlClass.Insert_To_OptionsTable(dataOptions);
                        }

                        break;
                    }
                    // Any non-200 status lands here. Example: a 401 carrying an ErrorObject calls
                    // LogoutUserAsync and clears the local tables. A non-200 with any other body
                    // type changes nothing.
                    default:
                    {
                        if (respond is ErrorObject)
                        {
                            await LogoutUserAsync();
                        }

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
        /// Forwards the track id and the playlists string unchanged. The request's result is
        /// discarded, so the caller cannot tell success from failure except through the reported
        /// exception.
        /// </summary>
        public async Task AddToPlaylist(string id, string playlists)
        {
            try
            {
                await RequestsAsync.Playlist.AddToPlaylistAsync(id, playlists).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Passes action straight to FollowUnFollowUserAsync, which decides follow or unfollow from
        /// it. The result is discarded here as well.
        /// </summary>
        public async Task FollowUnfollowUser(string userId, bool action)
        {
            try
            {
                await RequestsAsync.User.FollowUnFollowUserAsync(userId, action).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion

        #region TabControl
         
        /// <summary>
        /// Runs entirely on the UI thread through Dispatcher.Invoke, including the database insert.
        /// The caller is blocked until the list and the table are both updated. The list is static
        /// on UC_RecentlyPlayed, so it exists whether or not that view is shown.
        /// </summary>
        public void AddToRecentlyPlayed(SoundDataObject t)
        {
            Dispatcher.Invoke((() =>
            {
                try
                {
                    // A song already in the list is moved to the front instead of being added
                    // again. Example: the list [A, B, C] with C played gives index 2, and Move(2,
                    // 0) yields [C, A, B].
                    var check =
                        UC_RecentlyPlayed._recentlyPlayed.FirstOrDefault(a => a.Id == t.Id);
                    if (check != null)
                    {
                        var index = UC_RecentlyPlayed._recentlyPlayed.IndexOf(check);
                        UC_RecentlyPlayed._recentlyPlayed.Move(index, 0);
                        // Returning here skips the database insert, so a replay reorders only the
                        // on-screen list, not the stored rows.
                        return;
                    };

                    // New songs go to index 0 so the most recent is first. Unlike the table rows,
                    // the nested objects are assigned as objects rather than serialized, because
                    // SongDataClass holds them typed. The thumbnail image is pulled from the
                    // "Songs" cache.
                    UC_RecentlyPlayed._recentlyPlayed.Insert(0, new SongDataClass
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
                        Publisher = t.Publisher,
                        TagsFiltered = t.TagsFiltered,
                        SongArray = t.SongArray,
                        Comments = t.Comments,
                        TagsArray = t.TagsArray,
                        BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail),
                    });

                    // Same flat, JSON-serialized row layout as FavoriteTb, with IsPlay forced to
                    // false.
                    var sql = new SqLiteDatabase();
                    var recentlyPlayed = new RecentlyPlayedTb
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
                        TagsArray = JsonConvert.SerializeObject(t.TagsArray),
                    };
                    // Reached only for songs that were not already in the list.
                    sql.Insert_To_RecentlyPlayedTable(recentlyPlayed);
                }
                catch (Exception exception)
                {
                    // The catch sits inside the dispatched lambda, so a failure in the list update
                    // or the insert is reported on the UI thread instead of surfacing from
                    // Dispatcher.Invoke to the caller.
                    IMethods.DisplayReportResultTrack(exception);
                }
            }));
        }
        #endregion

    }
}
