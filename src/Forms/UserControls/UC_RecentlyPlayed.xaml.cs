/*
 * Shows the signed-in user's recently played songs in a WPF list, filling it first from a local
 * SQLite table and then from the server. The constructor starts GetRecentlyPlayed, which reads the
 * stored rows on a worker thread and then, when online, asks the API for the newest 20 songs
 * through the retry controller. LoadRecentlyPlayedList converts the reply, merges it into the
 * shared static collection bound to the list, and writes the whole collection back to SQLite.
 * After a successful server load, or when a row's play button is clicked, the chosen song is shown
 * in the main window and the collection is handed to its audio player with a start index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AutoMapper;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using static DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    public partial class UC_RecentlyPlayed
    {
        /// <summary>
        /// Owning main window, used to hide its add-to-playlist button, show the current song and
        /// feed its audio player.
        /// </summary>
        private readonly MainWindow MainContext;
        /// <summary>
        /// Static, so it is shared by every instance. The SQLite load replaces it, and so does a
        /// server load into an empty list; otherwise it is edited in place so the bound ListBox
        /// follows each change. The audio player receives this same collection.
        /// </summary>
        public static ObservableCollection<SongDataClass> _recentlyPlayed = new ObservableCollection<SongDataClass>();

        public UC_RecentlyPlayed(MainWindow main)
        {
            try
            {
                InitializeComponent();

                // Stays visible until a load path hides it; on the online path that happens in
                // LoadRecentlyPlayedList or in the catch of GetRecentlyPlayed.
                ProgressBar.Visibility = Visibility.Visible;
                MainContext = main;

                // Started without awaiting, since a constructor can't await; errors after its
                // first await are handled inside GetRecentlyPlayed, not by this catch.
                GetRecentlyPlayed();
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private async void GetRecentlyPlayed()
        {
            try
            {
                // Stored rows are read on a worker thread first so cached songs appear before the
                // network call; the code after this await resumes on the UI thread that built the
                // control.
                await Task.Run(GetRecentlyPlayed_Async);

                if (IMethods.CheckForInternetConnection())
                {
                    // Offset 0 with limit 20 asks for the newest page only. A failing call throws
                    // from GetRecentlyPlayed_API; if it escapes the retry run, the catch below
                    // hides the progress bar and reports it.
                    await PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        () => GetRecentlyPlayed_API(20, 0) 
                    });
                    // Returning skips the two hide steps below; on a successful load
                    // LoadRecentlyPlayedList hides the progress bar itself.
                    return;
                }
                else
                {
                    // Offline with nothing cached, the list gets the no-connection style; cached
                    // rows stay on screen otherwise.
                    if (_recentlyPlayed.Count <= 0)
                        ListRecentlyPlayed.Style = (Style)FindResource("StyleNoConnection");
                }

                MainContext.btnAddToPlaylist.Visibility = Visibility.Hidden;
                ProgressBar.Visibility = Visibility.Hidden;

            }
            catch (Exception e)
            {
                ProgressBar.Visibility = Visibility.Hidden;
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void LoadRecentlyPlayedList(GetSoundObject recentlyPlayed)
        {
            try
            {
                // An empty reply leaves the collection and the stored table untouched and only
                // switches the list to its no-content style.
                if (recentlyPlayed.Data.SoundList.Count <= 0)
                {
                    ListRecentlyPlayed.Style = (Style)FindResource("StyleNoContent");
                    MainContext.btnAddToPlaylist.Visibility = Visibility.Hidden;
                    ProgressBar.Visibility = Visibility.Hidden;
                    return;
                }

                // Title and Description are HTML-decoded here, so the merge below compares decoded
                // text; each picture comes from the local image cache keyed by its thumbnail URL.
                var list = (recentlyPlayed.Data.SoundList.Select(t => new SongDataClass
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
                    BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail) 
                })).ToList();

                // save to local
                var urls = new List<string>();
                // Every thumbnail in the reply is passed on to be saved, including those of songs
                // later skipped for a bad audio location.
                list.ForEach(a => { urls.Add(a.Thumbnail); });
                IMethods.SaveToLocal("Songs", urls);

                // update recently Played
                if (_recentlyPlayed.Count > 0)
                {
                    var insertAt = 0; // the server's songs go to the front in its order (latest first)
                    // Existing objects, with their loaded pictures, are moved rather than
                    // replaced. Example: held [B, A, C], server [A, D, B]. A moves to 0, giving
                    // [A, B, C]; D is inserted at 1, giving [A, D, B, C]; B already sits at 2;
                    // then C is removed, leaving [A, D, B].
                    foreach (var item in list)
                    {
                        // A song whose audio location isn't a well-formed URI is skipped and
                        // doesn't take a slot.
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute)) continue;

                        var check = _recentlyPlayed.FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            // insertAt grows by one per placed song, so the front of the list is
                            // rebuilt in server order without resetting the bound list.
                            _recentlyPlayed.Move(_recentlyPlayed.IndexOf(check), insertAt++);

                            // Only fields that differ are written, and the picture is fetched
                            // again only when the thumbnail URL changed.
                            if (check.Thumbnail != item.Thumbnail)
                            {
                                check.Thumbnail = item.Thumbnail;
                                check.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                            }

                            // update for check title >> 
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
                            _recentlyPlayed.Insert(insertAt++, item);
                        }
                    }

                    // Drops held songs that are absent from the reply. The test runs against the
                    // full reply, so a held song whose server copy was skipped for a bad audio
                    // location stays, behind the placed songs.
                    ListUtils.RemoveAll(_recentlyPlayed, x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // Iterates over a copy because list itself is edited inside the loop.
                    foreach (var item in list.ToList())
                    {
                        if (!Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                        {
                            list.Remove(item);
                        }
                    }
                    // The static field now points at a new collection, so ItemsSource has to be
                    // bound to it again.
                    _recentlyPlayed = new ObservableCollection<SongDataClass>(list);
                    ListRecentlyPlayed.ItemsSource = _recentlyPlayed;
                }

                ProgressBar.Visibility = Visibility.Hidden;

                if (_recentlyPlayed.Count > 0)
                {
                    // The whole merged collection is written back, not just the reply, so the next
                    // start shows the same songs in the same order.
                    SqLiteDatabase sqlDatabase = new SqLiteDatabase();

                    // Every row is stored with IsPlay false, and nested objects such as Publisher
                    // and Comments are stored as JSON strings.
                    var recentlyPlayedList = _recentlyPlayed.Select(t => new RecentlyPlayedTb()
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
                    sqlDatabase.Insert_To_RecentlyPlayedTable(new ObservableCollection<RecentlyPlayedTb>(recentlyPlayedList));
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private async Task GetRecentlyPlayed_API(int limit, int offset)
        {
            // The user ID, limit and offset are all sent as strings.
            var (apiStatus, respond) = await RequestsAsync.User.GetRecentlyPlayedAsync(UserDetails.UserID.ToString(), limit.ToString(), offset.ToString());
            if (apiStatus.Equals(200))
            {
                // A 200 reply of any other type is ignored and leaves the list as it is.
                if (respond is GetSoundObject result)
                {
                    LoadRecentlyPlayedList(result); 

                    // Called after the merge so that index 0 is the newest song from the server.
                    SetRecentlyPlayedAtFirstStart();
                } 
            }
            else
            {
                ListRecentlyPlayed.Style = (Style) FindResource("StyleNoConnection");
                // Thrown after setting the no-connection style so the caller sees the failed
                // request.
                throw new Exception();
            } 
        }

        /// <summary>
        /// Runs on a worker thread from GetRecentlyPlayed, so each access to the ListBox goes
        /// through Dispatcher.Invoke onto the UI thread that owns it.
        /// </summary>
        private void GetRecentlyPlayed_Async()
        {
            try
            {
                var sqlDatabase = new SqLiteDatabase();
                var songList = sqlDatabase.Get_From_RecentlyPlayedTable();
                // A null result keeps the current collection; a returned collection replaces the
                // static field.
                if (songList != null)
                {
                    _recentlyPlayed = songList;
                }
                if (_recentlyPlayed.Count > 0)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ListRecentlyPlayed.ItemsSource = _recentlyPlayed;
                        // bitmap
                        foreach (var item in _recentlyPlayed)
                        {
                            // BitmapImageSong is not among the fields written to the table, so
                            // each picture is looked up again from the image cache by its
                            // thumbnail.
                            item.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void SetRecentlyPlayedAtFirstStart()
        {
            try
            {
                // With an empty collection there is no song to show or queue.
                if (_recentlyPlayed.Count <= 0) return;

                // The first song is displayed on a worker thread. The continuation then hands the
                // collection to the player at index 0, and it runs even if the display step
                // failed.
                Task.Run(() =>
                {
                    // If the mapper is null, null is passed to DisplaySongOnUi.
                    MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(_recentlyPlayed[0]));
                }).ContinueWith((i) =>
                {
                    MainContext.AudioPlayer.InitializeTracks(_recentlyPlayed, nameof(_recentlyPlayed), 0);
                });
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's DataContext is the song of its row, and that song's container is
                // looked up so the row can be selected.
                var button = sender as Button;
                var dataContext = button?.DataContext;
                if (ListRecentlyPlayed.ItemContainerGenerator.ContainerFromItem(dataContext) is ListBoxItem item)
                {
                    item.IsSelected = true;

                    var recentlyPlayed = item.DataContext as SongDataClass;
                    if (recentlyPlayed != null)
                    {
                        Task.Run(() =>
                        {
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(recentlyPlayed));
                        }).ContinueWith((i) =>
                        {
                            // The start index is read from the shared collection when the
                            // continuation runs, after the song has been displayed.
                            MainContext.AudioPlayer.InitializeTracks(_recentlyPlayed, nameof(_recentlyPlayed), _recentlyPlayed.IndexOf(recentlyPlayed), true);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                IMethods.DisplayReportResultTrack(ex);
            }
        } 

        private void ListRecentlyPlayed_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
