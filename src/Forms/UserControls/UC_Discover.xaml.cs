/*
 * Fills a discover page with four horizontal lists: recommended songs, recently played songs, new
 * releases and artists. The constructor binds each ObservableCollection field to its ListBox. When
 * an internet check passes, it hands GetDiscover_API and GetArtists_API to
 * PollyController.RunRetryPolicyFunction. The discover response feeds the three song loaders and
 * the artists response feeds LoadArtistsList. Each loader maps API objects to view-model classes,
 * queues their images for local caching, then either merges into the bound collection or replaces
 * it and rebinds ItemsSource. Button handlers scroll a list chosen by Tag or start playback with
 * that list as the queue, and selecting an artist opens UC_Artist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.User;
using AutoMapper;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using Newtonsoft.Json;
using RecentlyPlayedClass = DeepSoundClient.Classes.Common.DiscoverObject.RecentlyPlayedClass;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_Discover.xaml
    /// </summary>
    public partial class UC_Discover : UserControl
    { 
        /// <summary>
        /// Host window passed to the constructor, used to show the chosen song, start AudioPlayer
        /// with a queue, and append the UC_Artist view.
        /// </summary>
        private readonly MainWindow MainContext;

        /// <summary>
        /// Bound to ListRecommended. The loader may replace this field with a new collection, and
        /// every replacement must be followed by setting ItemsSource again, or the ListBox keeps
        /// showing the old collection.
        /// </summary>
        private ObservableCollection<SongDataClass> _recommended = new ObservableCollection<SongDataClass>();
        private ObservableCollection <SongDataClass> _recentlyPlayed = new ObservableCollection<SongDataClass>();
        private ObservableCollection <SongDataClass> _newReleases = new ObservableCollection<SongDataClass>();
        private ObservableCollection<UserDataClass> _artists = new ObservableCollection<UserDataClass>();

        /// <summary>
        /// Binds the four lists first and then starts the two requests; data arrives later through
        /// the Load methods.
        /// </summary>
        public UC_Discover(MainWindow main)
        {
            try
            {
                MainContext = main;
                InitializeComponent();

                // Binding the empty collections here means later Insert and RemoveAll calls in the
                // merge branches show up in the lists without rebinding, as long as the field is
                // not replaced.
                ListRecentlyPlayed.ItemsSource = _recentlyPlayed;
                ListNewReleases.ItemsSource = _newReleases;
                ListArtists.ItemsSource = _artists;
                ListRecommended.ItemsSource = _recommended;

                // The connection is checked before each request separately. With no connection the
                // lists stay empty, and nothing in this control fetches them again.
                if (IMethods.CheckForInternetConnection())
                {
                    // Each API method goes in its own list, so the discover and artists requests
                    // are handed over independently of each other.
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        GetDiscover_API
                    });
                }

                if (IMethods.CheckForInternetConnection())
                {
                    PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        GetArtists_API
                    });
                }
            }
            catch (Exception e)
            {
                // Any exception during construction is reported here rather than rethrown, so the
                // control is still created even if setup failed part way.
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #region Load Data

        /// <summary>
        /// Maps discover.Randoms.Recommended into SongDataClass items and merges them into
        /// _recommended. An empty result returns early and leaves the current items untouched, so
        /// the list is never cleared this way. A null Randoms or Recommended throws, and the catch
        /// below reports it.
        /// </summary>
        private void LoadRecommendedList(DiscoverObject discover)
        {
            try
            {
                if (discover.Randoms.Recommended.Count <= 0)
                    return;

                // Url is filled from SecureUrl, Shares copies CountShares, and Title and
                // Description are HTML-decoded. BitmapImageSong is read from the "Songs" cache at
                // mapping time, so it can be empty if the thumbnail has not been saved yet.
                var list = discover.Randoms.Recommended.Select(t => new SongDataClass()
                {
                    Id = t.Id,
                    BitmapImageSong = IMethods.GetImageFromCache("Songs" , t.Thumbnail),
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
                    CanListen = t.CanListen
                }).ToList();

                // Every thumbnail is collected, including those of items later dropped for a bad
                // AudioLocation, and handed to SaveToLocal under the same "Songs" key that
                // GetImageFromCache reads.
                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));
                
                IMethods.SaveToLocal("Songs" , urls);

                // Merge only when the list already has items. The first load always goes to the
                // replace branch below.
                if (_recommended.Count != 0 && list.Count > 0)
                {
                    // Only items whose AudioLocation is a well-formed URI are merged. An existing
                    // row whose new copy fails this test is neither updated nor removed, because
                    // the removal step further down compares against the full list.
                    foreach (var item in list.Where(item => Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)))
                    {
                        // Items are matched by Id. A match is updated on the existing object, so
                        // its row and position stay the same, and only Thumbnail, BitmapImageSong,
                        // Title and CategoryName are refreshed.
                        var check = _recommended.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            // The image is reloaded only when the thumbnail URL changed, which
                            // avoids a cache lookup for every unchanged item.
                            if (check.Thumbnail != item.Thumbnail)
                            {
                                check.Thumbnail = item.Thumbnail;
                                check.BitmapImageSong = IMethods.GetImageFromCache("Songs" , item.Thumbnail);
                            }
                            if (check.Title != item.Title)
                                check.Title = IMethods.HtmlDecodestring(item.Title);
                            if (check.CategoryName != item.CategoryName)
                                check.CategoryName = item.CategoryName;
                        }
                        else
                        {
                            // Each new item goes to index 0 in response order, so new items end up
                            // reversed at the top. For example, new A then B with old X gives B,
                            // A, X.
                            _recommended.Insert(0, item);
                        }
                    }

                    // Drops rows whose Id is missing from the latest response, so after the merge
                    // the list holds only Ids the server still returns.
                    ListUtils.RemoveAll(_recommended, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // The ToList copy is needed because removing from list while enumerating a
                    // Where over that same list would throw InvalidOperationException.
                    foreach (var item in list.Where(item => !Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)).ToList())
                    {
                        list.Remove(item);
                    }
                    // A new collection replaces the field, so the ListBox has to be pointed at it
                    // on the next line.
                    _recommended = new ObservableCollection<SongDataClass>(list); 
                    ListRecommended.ItemsSource = _recommended;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Same mapping, caching, merge and replace steps as LoadRecommendedList, applied to the
        /// recently played data and _recentlyPlayed.
        /// </summary>
        private void LoadRecentlyPlayedList(DiscoverObject discover)
        {
            try
            {
                // RecentlyPlayed is checked for null before its Value is read. A missing section
                // returns without touching the list.
                if (discover.RecentlyPlayed == null) return;
                if (discover.RecentlyPlayed.Value.RecentlyPlayedClass.Data.Count <= 0)
                    return;

                var list = discover.RecentlyPlayed.Value.RecentlyPlayedClass.Data.Select(t => new SongDataClass()
                {
                    Id = t.Id,
                    BitmapImageSong = IMethods.GetImageFromCache("Songs" , t.Thumbnail),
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
                    CanListen = t.CanListen
                }).ToList();

                // Thumbnails go to the shared "Songs" store, the same one the other song lists
                // use.
                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));

                IMethods.SaveToLocal("Songs" , urls);

                // Merge against the existing rows by Id. New items go to the top, and Ids missing
                // from the response are removed at the end.
                if (_recentlyPlayed.Count != 0 && list.Count > 0)
                {
                    foreach (var item in list.Where(item => Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)))
                    {
                        var check = _recentlyPlayed.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            if (check.Thumbnail != item.Thumbnail)
                            {
                                check.Thumbnail = item.Thumbnail;
                                check.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                            }
                            if (check.Title != item.Title)
                                check.Title = IMethods.HtmlDecodestring(item.Title);
                            if (check.CategoryName != item.CategoryName)
                                check.CategoryName = item.CategoryName;
                        }
                        else
                        {
                            _recentlyPlayed.Insert(0, item);
                        }
                    }

                    ListUtils.RemoveAll(_recentlyPlayed, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // Items with a malformed AudioLocation are removed before the new collection
                    // is built, so the first load never shows them.
                    foreach (var item in list.Where(item => !Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)).ToList())
                    {
                        list.Remove(item);
                    }
                    // Rebinding is required because the field now holds a different collection
                    // from the one bound in the constructor.
                    _recentlyPlayed = new ObservableCollection<SongDataClass>(list);
                    ListRecentlyPlayed.ItemsSource = _recentlyPlayed;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Same steps as the other song loaders, but for the new releases array. Here the merge
        /// refreshes only Thumbnail, image and Title, not CategoryName.
        /// </summary>
        private void LoadNewReleasesList(DiscoverObject discover)
        {
            try
            {
                // The null-conditional chain turns a missing NewReleases or Data into a count of
                // 0, so both cases return early. NewReleasesClass itself is accessed without a
                // null check.
                if ((discover.NewReleases?.NewReleasesClass.Data?.AnythingArray.Count ?? 0) <= 0)
                    return;

                // The early return above guarantees a non-empty array here, so list is not null
                // below even though this expression uses null-conditional access.
                var list = discover.NewReleases?.NewReleasesClass.Data?.AnythingArray.Select(t =>
                    new SongDataClass()
                    {
                        Id = t.Id,
                        BitmapImageSong = IMethods.GetImageFromCache("Songs" , t.Thumbnail),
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
                        CanListen = t.CanListen
                    }).ToList();

                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Thumbnail));

                IMethods.SaveToLocal("Songs" , urls);

                // Merge branch, the same as in the other song loaders: update by Id, insert new
                // items at index 0, then drop Ids absent from the response.
                if (_newReleases.Count != 0 && list.Count > 0)
                {
                    foreach (var item in list.Where(item => Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)))
                    {
                        var check = _newReleases.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            if (check.Thumbnail != item.Thumbnail)
                            {
                                check.Thumbnail = item.Thumbnail;
                                check.BitmapImageSong = IMethods.GetImageFromCache("Songs" , item.Thumbnail);
                            }
                            if (check.Title != item.Title)
                                check.Title = IMethods.HtmlDecodestring(item.Title);
                        }
                        else
                        {
                            _newReleases.Insert(0, item);
                        }
                    }

                    ListUtils.RemoveAll(_newReleases, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // The ToList copy lets list.Remove run while iterating over the filtered
                    // items.
                    foreach (var item in list.Where(item => !Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)).ToList()) 
                        list.Remove(item);
                    
                    // Replacing the collection requires rebinding ListNewReleases, which follows.
                    _newReleases = new ObservableCollection<SongDataClass>(list);
                    ListNewReleases.ItemsSource = _newReleases;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Maps the artist users into UserDataClass and merges them into _artists. Unlike the song
        /// lists, no AudioLocation filter applies, so every returned user is kept.
        /// </summary>
        private void LoadArtistsList(GetUserObject artists)
        {
            try
            {
                if (artists.Data.UserList.Count <= 0)
                    return;

                // A Name that is exactly one space is replaced by the localized Lbl_User text
                // followed by the Id; for Id 42 that gives Lbl_User + "42". Any other name is
                // HTML-decoded.
                var list = artists.Data.UserList.Select(user => new UserDataClass()
                {
                    Name = user.Name == " " ? DeepSoundDesktop.Language.LocalResource.Lbl_User + user.Id : IMethods.HtmlDecodestring(user.Name),
                    Username = user.Username,
                    CountryName = user.CountryName,
                    Email = user.Email,
                    Google = user.Google,
                    Language = user.Language,
                    About = IMethods.HtmlDecodestring(user.About),
                    AboutDecoded = user.AboutDecoded,
                    Active = user.Active,
                    Admin = user.Admin,
                    Age = user.Age,
                    Artist = user.Artist,
                    Avatar = user.Avatar,
                    Cover = user.Cover,
                    Balance = user.Balance,
                    CountryId = user.CountryId,
                    EmailCode = user.EmailCode,
                    Facebook = user.Facebook,
                    Gender = user.Gender,
                    Website = user.Website,
                    Verified = user.Verified,
                    GenderText = user.GenderText,
                    Id = user.Id,
                    Instagram = user.Instagram,
                    IpAddress = user.IpAddress,
                    IsPro = user.IsPro,
                    LastActive = user.LastActive,
                    NameV = user.NameV,
                    OrAvatar = user.OrAvatar,
                    OrCover = user.OrCover,
                    ProTime = user.ProTime,
                    Registered = user.Registered,
                    Src = user.Src,
                    Twitter = user.Twitter,
                    Url = user.Url,
                    Wallet = user.Wallet,
                    Uploads = user.Uploads,
                    BitmapImageAvatar = IMethods.GetImageFromCache("Users" , user.Avatar),
                    IsBloked = user.IsBloked,
                    IsFollowing = user.IsFollowing,
                    LastFollowId = user.LastFollowId
                }).ToList();

                // Avatar URLs are saved under "Users", the same key GetImageFromCache reads for
                // BitmapImageAvatar.
                var urls = new List<string>();
                list.ForEach(a => urls.Add(a.Avatar));

                IMethods.SaveToLocal("Users" , urls);

                // Merge by Id when artists are already shown. Otherwise the collection is replaced
                // and rebound.
                if (_artists.Count != 0 && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        var check = _artists.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        { 
                            // On an avatar change only the cached image is reloaded onto the
                            // existing object.
                            if (check.Avatar != item.Avatar)
                                check.BitmapImageAvatar = IMethods.GetImageFromCache("Users" , item.Avatar);
                            if (check.Name != item.Name)
                                check.Name = item.Name == " " ? DeepSoundDesktop.Language.LocalResource.Lbl_User + item.Id : IMethods.HtmlDecodestring(item.Name);
                        }
                        else
                        {
                            // Unmatched artists are inserted at index 0, so new ones appear at the
                            // front in reverse response order.
                            _artists.Insert(0, item);
                        }
                    }
                     
                    // Removes artists whose Id no longer appears in the response.
                    ListUtils.RemoveAll(_artists, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // First load, or no prior items: a new collection replaces the field and is
                    // rebound to ListArtists.
                    _artists = new ObservableCollection<UserDataClass>(list);
                    ListArtists.ItemsSource = _artists;
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #endregion

        #region API

        /// <summary>
        /// Fetches the discover data and feeds the three song loaders. Each loader has its own
        /// try/catch, so one failing does not stop the later ones from running.
        /// </summary>
        private async Task GetDiscover_API()
        {
            var (apiStatus, respond) = await RequestsAsync.Common.GetDiscoverAsync();
            switch (apiStatus)
            {
                case 200:
                {
                    // A 200 status whose response is not a DiscoverObject is ignored without an
                    // error.
                    if (respond is DiscoverObject discover)
                    {
                        LoadRecommendedList(discover);

                        LoadRecentlyPlayedList(discover);

                        LoadNewReleasesList(discover);
                    }

                    break;
                }
                default:
                    // Any status other than 200 throws, so the failure reaches
                    // RunRetryPolicyFunction instead of being reported here.
                    throw new Exception();
            }
        }

        /// <summary>
        /// Fetches the artists and passes them to LoadArtistsList. The arguments are passed as
        /// strings.
        /// </summary>
        private async Task GetArtists_API()
        {
            var (apiStatus, respond) = await RequestsAsync.User.GetArtistsAsync("15", "0");
            switch (apiStatus)
            {
                case 200:
                {
                    // As with discover, a 200 status whose response is of another type is ignored
                    // silently.
                    if (respond is GetUserObject artists)
                    {
                        LoadArtistsList(artists);
                    }

                    break;
                }
                default:
                    // Non-200 statuses throw and propagate to the caller, PollyController.
                    throw new Exception();
            }
        }

        #endregion

        /// <summary>
        /// Scrolls one step right: it finds the first item, in index order, whose right edge lies
        /// past the ListBox's right edge and scrolls it into view.
        /// </summary>
        private void Btn_ScrollRight_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;
                ListBox listBox = null;
                // The button's Tag, set in XAML, must be one of these four strings. Any other
                // value leaves listBox null, and the click does nothing.
                switch ((button?.Tag as string))
                {
                    case "Recommended":
                        listBox = ListRecommended;
                        break;
                    case "RecentlyPlayed":
                        listBox = ListRecentlyPlayed;
                        break;
                    case "NewReleases":
                        listBox = ListNewReleases;
                        break;
                    case "Artists":
                        listBox = ListArtists;
                        break;
                }

                if (listBox != null)
                {
                    // Positions of the ListBox and its items are both converted into this
                    // control's coordinates, so their X values can be compared directly.
                    var listBoxLocationRelativeToParent = listBox.TransformToAncestor(this).Transform(new Point(0, 0));

                    for (var i = 0; i < listBox.Items.Count; i++)
                    {
                        var listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                        var itemLocationRelativeToParent = listBoxItem.TransformToAncestor(this).Transform(new Point(0, 0));
                        // Fully visible items are skipped. For example, with the list at X 100 and
                        // width 600 (right edge 700), an item at X 650 with width 120 reaches 770,
                        // so it is the one scrolled to.
                        if (itemLocationRelativeToParent.X + listBoxItem.ActualWidth <= listBoxLocationRelativeToParent.X + listBox.ActualWidth) continue;

                        // ScrollIntoView brings the partly hidden item into view, and the break
                        // stops after the first such item.
                        listBox.ScrollIntoView(listBox.Items[i]);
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
        /// Scrolls one step left: it walks from the last item back and finds the nearest item whose
        /// left edge lies before the ListBox's left edge.
        /// </summary>
        private void Btn_ScrollLeft_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;
                ListBox listBox = null;
                // Uses the same Tag-to-list mapping as the right scroll button.
                switch ((button?.Tag as string))
                {
                    case "Recommended":
                        listBox = ListRecommended;
                        break;
                    case "RecentlyPlayed":
                        listBox = ListRecentlyPlayed;
                        break;
                    case "NewReleases":
                        listBox = ListNewReleases;
                        break;
                    case "Artists":
                        listBox = ListArtists;
                        break;
                }

                if (listBox != null)
                {
                    var listBoxLocationRelativeToParent = listBox.TransformToAncestor(this).Transform(new Point(0, 0));

                    // Walking backwards finds the hidden item closest to the visible area, not the
                    // first item of the list.
                    for (var i = listBox.Items.Count - 1; i >= 0; i--)
                    {
                        var listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                        var itemLocationRelativeToParent = listBoxItem.TransformToAncestor(this).Transform(new Point(0, 0));
                        // Items starting at or right of the list's left edge are skipped. With the
                        // list at X 100, an item at X 40 is chosen.
                        if (itemLocationRelativeToParent.X >= listBoxLocationRelativeToParent.X) continue;

                        listBox.ScrollIntoView(listBox.Items[i]);
                        break;
                    }
                }

            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #region Event

        /// <summary>
        /// Starts playback of the clicked song. It finds the list holding the clicked item by
        /// asking each ListBox for a container. The lists are checked in the order recently played,
        /// new releases, then recommended.
        /// </summary>
        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Property pattern: only a Button whose Tag equals "Play/Stop" continues. Other
                // senders return at once.
                if (!(sender is Button {Tag: "Play/Stop"} button)) return;

                // The button's DataContext is the bound SongDataClass row, which is used to locate
                // its ListBoxItem.
                var dataContext = button.DataContext;

                // ContainerFromItem returns a ListBoxItem only for the list that actually contains
                // this data object, so the first match decides which list becomes the queue.
                if (ListRecentlyPlayed.ItemContainerGenerator.ContainerFromItem(dataContext) is ListBoxItem recentlyPlayedItem)
                {
                    recentlyPlayedItem.IsSelected = true;
                    if (recentlyPlayedItem.DataContext is SongDataClass recentlyPlayed)
                    {
                        // DisplaySongOnUi runs on a Task with the song mapped to SoundDataObject.
                        // If ClassMapper.Mapper is null, it receives null. ContinueWith without
                        // options runs whether that task succeeded or faulted, then starts the
                        // whole collection as the queue at the song's current index.
                        Task.Run(() => MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(recentlyPlayed))).ContinueWith(i => MainContext.AudioPlayer.InitializeTracks(_recentlyPlayed, "_discoverRecentlyPlayed", _recentlyPlayed.IndexOf(recentlyPlayed), true));
                    }
                }
                else if (ListNewReleases.ItemContainerGenerator.ContainerFromItem(dataContext) is ListBoxItem newReleasesItem)
                {
                    newReleasesItem.IsSelected = true;
                    if (newReleasesItem.DataContext is SongDataClass newReleases)
                    {
                        // Same sequence for new releases, with "_newReleases" as the queue name
                        // and the index taken from _newReleases.
                        Task.Run(() => MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(newReleases))).ContinueWith(i =>  MainContext.AudioPlayer.InitializeTracks(_newReleases, "_newReleases", _newReleases.IndexOf(newReleases), true));
                    }
                }
                else if (ListRecommended.ItemContainerGenerator.ContainerFromItem(dataContext) is ListBoxItem recommendedItem)
                {
                    recommendedItem.IsSelected = true;
                    if (recommendedItem.DataContext is SongDataClass recommended)
                    { 
                        // Same sequence for recommended songs, using _recommended and the
                        // "_recommended" queue name.
                        Task.Run(() => MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(recommended))).ContinueWith(i => { MainContext.AudioPlayer.InitializeTracks(_recommended, "_recommended", _recommended.IndexOf(recommended), true); });
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion

        #region CollectionAction SelectionChanged

        /// <summary>
        /// Opens the artist page for the selected artist. The user object is serialized to JSON,
        /// and that JSON string is what UC_Artist receives.
        /// </summary>
        private void ListArtists_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (ListArtists.SelectedItem is UserDataClass user)
                {
                    var json = JsonConvert.SerializeObject(user);

                    // Clearing the selection lets the same artist be picked again. It raises this
                    // handler once more, but SelectedItem is then null, so that call does nothing.
                    ListArtists.SelectedItem = null;

                    var artist = new UC_Artist(MainContext, json);
                    // The new UC_Artist view is handed to the host window through UC_Append.
                    MainContext.UC_Append(artist);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion

    }
}
