/*
 * Shows the signed-in user's playlists. It keeps them in one static observable collection that
 * every instance of the page shares and binds to. A static constructor first fills the collection
 * from the SQLite cache, then fetches from the server in the background and merges the result on
 * the UI thread. Each page instance loads the cache again and, when online, fetches through a
 * retry policy. LoadPlaylistsList merges the server list, updates the count label and writes the
 * list back to SQLite. Clicking a row's play button opens that playlist in a UC_Playlist page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.Language;
using DeepSoundDesktop.SQLite;
using static DeepSoundDesktop.SQLite.DataTables;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_MyPlaylists.xaml
    /// </summary>
    public partial class UC_MyPlaylists
    {
        #region Variables 

        /// <summary>
        /// Each instance constructor overwrites this static field, so the most recently created
        /// page's window wins. The static constructor's background merge falls back to searching
        /// the open windows while it is still null.
        /// </summary>
        private static MainWindow MainContext;
        /// <summary>
        /// Static and shared, so a list merged in by the static constructor is already present when
        /// a page binds to it. It may be replaced outright by GetPlaylists_Async or
        /// LoadPlaylistsList, and any page still bound to the old instance then stops seeing
        /// changes.
        /// </summary>
        public static ObservableCollection<PlaylistDataClass> _myPlaylists = new ObservableCollection<PlaylistDataClass>();

        #endregion

        #region General

        /// <summary>
        /// Stores the window before anything else, because GetPlaylists_API and btn_Play_OnClick
        /// read it. GetMyPlaylists is started without waiting, so the constructor returns before
        /// any data arrives.
        /// </summary>
        public UC_MyPlaylists(MainWindow main)
        {
            try
            {
                InitializeComponent();
                MainContext = main;

                // The progress bar stays visible until a load path hides it. The count label stays
                // hidden until GetPlaylists_Async or LoadPlaylistsList has a real number for it.
                ProgressBar.Visibility = Visibility.Visible;
                lbl_YouCurrentlyHave.Visibility = Visibility.Hidden;

                GetMyPlaylists();
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// The runtime runs this once, before the first instance constructor. It lets cached and
        /// server data start loading before any page exists.
        /// </summary>
        static UC_MyPlaylists()
        {
            try
            {
                var dbDatabase = new SqLiteDatabase();
                var dataSource = dbDatabase.Get_From_MyPlaylistsTable();
                // A null or empty cache leaves the initial empty collection in place, so bindings
                // made to it stay valid.
                if (dataSource != null && dataSource.Count > 0)
                {
                    _myPlaylists = dataSource;

                    foreach (var playlist in _myPlaylists)
                    {
                        // Display fields are not kept in the table and are rebuilt here. A Privacy
                        // of 1 gives the Lock icon and any other value gives LockOpen. Songs 5
                        // gives "5 " plus the localized songs label.
                        playlist.PrivacyIcon = playlist.Privacy.Equals(1) ? PackIconKind.Lock : PackIconKind.LockOpen;
                        playlist.SongCounter = playlist.Songs + " " + LocalResource.label_Songs;
                        playlist.BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady);
                    }
                }

                // Fire-and-forget: the returned task is discarded. The OnlyOnFaulted continuation
                // is the only place where an exception thrown inside it gets reported.
                _ = Task.Run(async () =>
                {
                    var (apiStatus, respond) = await RequestsAsync.Playlist.GetPlaylistAsync(UserDetails.UserID.ToString(), "15", "0");
                    // Only status 200 is handled here. Any other status leaves the cached list
                    // unchanged, without retrying or reporting.
                    switch (apiStatus)
                    {
                        case 200:
                            {
                                if (respond is PlaylistObject data)
                                {
                                    // Builds the same projection as LoadPlaylistsList, so items
                                    // from either path look the same. Names are HTML-decoded here,
                                    // and the image comes from the cached ThumbnailReady file.
                                    var list = data.Playlist.Select(playlist => new PlaylistDataClass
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
                                        SongCounter = playlist.Songs + " " + LocalResource.label_Songs,
                                        PrivacyIcon = playlist.Privacy.Equals(1) ? PackIconKind.Lock : PackIconKind.LockOpen,
                                        BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady)
                                    }).ToList();

                                    // ObservableCollection raises change events that bound
                                    // controls must receive on the UI thread, so the merge is
                                    // marshalled there.
                                    IMethods.RunOnUiThread(() =>
                                    {
                                        if (_myPlaylists.Count != 0)
                                        {
                                            // Example: cached [A,B] and server [C,A,D]. C is
                                            // inserted at 0 and D at 1, while A is updated in
                                            // place, giving [C,D,A,B]. The removal below then
                                            // drops B, leaving [C,D,A].
                                            var insertAt = 0; // new items go to the front in the server's order
                                            foreach (var item in list)
                                            {
                                                // Matches on Id only. Existing objects are mutated
                                                // rather than replaced, so their bound rows refresh
                                                // without being rebuilt.
                                                var updater = _myPlaylists.FirstOrDefault(x => x.Id == item.Id);
                                                if (updater != null)
                                                {
                                                    // check if Thumbnail file changed >> Update
                                                    if (updater.Thumbnail != item.Thumbnail)
                                                    {
                                                        updater.Thumbnail = item.Thumbnail;
                                                        // When the thumbnail changes, the image is loaded
                                                        // from the Thumbnail value, while new items take
                                                        // theirs from ThumbnailReady.
                                                        updater.BitmapImage = IMethods.GetImageFromCache("Playlists", item.Thumbnail);
                                                    }

                                                    if (updater.Name != item.Name) updater.Name = item.Name;
                                                    if (updater.PrivacyText != item.PrivacyText) updater.PrivacyText = item.PrivacyText;
                                                    if (updater.Privacy != item.Privacy) updater.Privacy = item.Privacy;
                                                    // Recomputed every time, even when Privacy is
                                                    // unchanged, so the icon always follows the current
                                                    // value.
                                                    updater.PrivacyIcon = updater.Privacy.Equals(1) ? PackIconKind.Lock : PackIconKind.LockOpen;
                                                }
                                                else
                                                {
                                                    _myPlaylists.Insert(insertAt++, item);
                                                }
                                            }

                                            // Removes cached playlists whose Id does not appear in
                                            // the server list, so the collection ends up holding
                                            // the server's set.
                                            _myPlaylists.RemoveAll(x => list.All(y => y.Id != x.Id));
                                        }
                                        else
                                        {
                                            // Filled in place: the page may already show this collection.
                                            list.ForEach(_myPlaylists.Add);
                                        }

                                        // The page, and so MainContext, may not exist yet.
                                        var main = MainContext ?? Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                                        // The add-to-playlist button is revealed only when at
                                        // least one playlist exists and a window is available.
                                        if (_myPlaylists.Count > 0 && main != null)
                                        {
                                            main.btnAddToPlaylist.Visibility = Visibility.Visible;
                                        }
                                    });
                                }

                                break;
                            }

                    }
                }).ContinueWith(t => IMethods.DisplayReportResultTrack(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// async void, so callers cannot await it. Every failure is caught here, which also hides
        /// the progress bar.
        /// </summary>
        private async void GetMyPlaylists()
        {
            try
            {
                // Reads SQLite on a pool thread. The await then resumes on the UI thread, which
                // the control accesses below rely on.
                await Task.Run(GetPlaylists_Async);

                if (IMethods.CheckForInternetConnection())
                {
                    //Get My Playlists  from API    
                    var taskCollection = new List<Func<Task>> { GetPlaylists_API };
                    // The API call runs through the retry helper. Its non-200 branch throws, which
                    // makes a failed status count as a failure of the task.
                    await PollyController.RunRetryPolicyFunction(taskCollection);
                }
                else
                {
                    // Offline with nothing cached, the list shows the no-connection style. Offline
                    // with a cache, the cached rows stay visible.
                    if (_myPlaylists.Count <= 0)
                    {
                        ListMyPlaylist.Style = (Style)FindResource("StyleNoConnection");
                    }
                    ProgressBar.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                ProgressBar.Visibility = Visibility.Hidden;
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Merges one server response into the shared collection, updates the UI and persists the
        /// list. It must run where it can touch the controls directly.
        /// </summary>
        private void LoadPlaylistsList(PlaylistObject playlists)
        {
            try
            {
                // An empty server response switches to the no-content style and returns early.
                // Cached rows are not removed and nothing is written to SQLite.
                if (playlists.Playlist.Count <= 0)
                {
                    ListMyPlaylist.Style = (Style)FindResource("StyleNoContent");
                    ProgressBar.Visibility = Visibility.Hidden;
                    return;
                }

                var list = playlists.Playlist.Select(playlist => new PlaylistDataClass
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
                    SongCounter = playlist.Songs + " " + LocalResource.label_Songs,
                    PrivacyIcon = playlist.Privacy.Equals(1) ? PackIconKind.Lock : PackIconKind.LockOpen,
                    BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady)
                }).ToList();

                // Collects every Thumbnail so SaveToLocal can store them under the same
                // "Playlists" key that GetImageFromCache reads.
                List<string> urls = new List<string>();
                list.ForEach(delegate (PlaylistDataClass a)
                {
                    urls.Add(a.Thumbnail);
                });

                IMethods.SaveToLocal("Playlists", urls);

                if (_myPlaylists.Count != 0)
                {
                    // Uses the same merge as the static constructor: new Ids go to the front in
                    // server order, known Ids are updated in place, and Ids missing from the
                    // server are removed.
                    var insertAt = 0; // new items go to the front in the server's order
                    foreach (var item in list)
                    {
                        var updater = _myPlaylists.FirstOrDefault(x => x.Id == item.Id);
                        if (updater != null)
                        {
                            // check if Thumbnail file changed >> Update
                            if (updater.Thumbnail != item.Thumbnail)
                            {
                                updater.Thumbnail = item.Thumbnail;
                                updater.BitmapImage = IMethods.GetImageFromCache("Playlists", item.Thumbnail);
                            }

                            if (updater.Name != item.Name) updater.Name = item.Name;
                            if (updater.PrivacyText != item.PrivacyText) updater.PrivacyText = item.PrivacyText;
                            if (updater.Privacy != item.Privacy) updater.Privacy = item.Privacy;
                            updater.PrivacyIcon = updater.Privacy.Equals(1) ? PackIconKind.Lock : PackIconKind.LockOpen;
                        }
                        else
                        {
                            _myPlaylists.Insert(insertAt++, item);
                        }
                    }

                    _myPlaylists.RemoveAll(x => list.All(y => y.Id != x.Id));
                }
                else
                {
                    // With nothing cached, a new collection is created, so ItemsSource must be
                    // reassigned for the list to show it.
                    _myPlaylists = new ObservableCollection<PlaylistDataClass>(list);
                    ListMyPlaylist.ItemsSource = _myPlaylists;
                }

                ListMyPlaylist.Items.Refresh();
                // Every whole digit run in the label becomes the current item count. For example,
                // a "3" becomes "5" when five items are listed. Running it again keeps the label
                // correct because the old count is also replaced.
                lbl_YouCurrentlyHave.Text = Regex.Replace(lbl_YouCurrentlyHave.Text, "\\b\\d+\\b", ListMyPlaylist.Items.Count.ToString());

                lbl_YouCurrentlyHave.Visibility = Visibility.Visible;
                ProgressBar.Visibility = Visibility.Hidden;

                // save data 
                _ = Task.Run(() =>
                {
                    // Writes the server list to SQLite off the UI thread, after the UI update.
                    // Publisher is stored as a JSON string, and the cache read turns it back into
                    // a PlaylistDataClass.
                    if (list.Count > 0)
                    {
                        var dbDatabase = new SqLiteDatabase();
                        var playlistSqlObject = list.Select(pl => new MyPlaylistTb
                        {
                            Thumbnail = pl.Thumbnail,
                            Id = pl.Id,
                            ThumbnailReady = pl.ThumbnailReady,
                            Name = pl.Name,
                            Songs = pl.Songs,
                            Time = pl.Time,
                            UserId = pl.UserId,
                            Publisher = JsonConvert.SerializeObject(pl.Publisher),
                            IsOwner = pl.IsOwner,
                            Privacy = pl.Privacy,
                            PrivacyText = pl.PrivacyText,
                            Uid = pl.Uid,
                            Url = pl.Url,
                        }).ToList();

                        dbDatabase.Insert_To_MyPlaylistsTable(new ObservableCollection<MyPlaylistTb>(playlistSqlObject));
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Hides the progress bar through the dispatcher, so this cleanup works even when
                // the failure happens off the UI thread.
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ProgressBar.Visibility = Visibility.Hidden;
                    }
                    catch (Exception exception)
                    {
                        IMethods.DisplayReportResultTrack(exception);
                    }
                });
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Requests the user's playlists with the arguments "15" and "0", the same ones the static
        /// constructor uses.
        /// </summary>
        private async Task GetPlaylists_API()
        {
            var (apiStatus, respond) = await RequestsAsync.Playlist.GetPlaylistAsync(UserDetails.UserID.ToString(), "15", "0");
            switch (apiStatus)
            {
                case 200:
                    {
                        if (respond is PlaylistObject data)
                        {
                            LoadPlaylistsList(data);
                            if (_myPlaylists.Count > 0)
                            {
                                // Reveals the window's add-to-playlist button once any playlist is
                                // listed, whether it came from the cache or the server.
                                MainContext.btnAddToPlaylist.Visibility = Visibility.Visible;
                            }
                        }

                        break;
                    }
                default:
                    // Any status other than 200 switches to the no-connection style and then
                    // throws a plain exception, so the task counts as failed.
                    ListMyPlaylist.Style = (Style)FindResource("StyleNoConnection");
                    throw new Exception();
            }
        }

        /// <summary>
        /// Runs on a pool thread when called from GetMyPlaylists. For that reason every control
        /// access is wrapped in Dispatcher.Invoke.
        /// </summary>
        private void GetPlaylists_Async() // Get My Playlists 
        {
            try
            {
                var dbDatabase = new SqLiteDatabase();
                var dataSource = dbDatabase.Get_From_MyPlaylistsTable();
                // A non-null result replaces the shared collection even when it is empty. A null
                // result keeps whatever the static constructor has built so far.
                if (dataSource != null)
                {
                    _myPlaylists = dataSource;
                }

                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Replaces only a standalone "0" in the label. A label that already shows
                        // another number is left as it is.
                        lbl_YouCurrentlyHave.Text = Regex.Replace(lbl_YouCurrentlyHave.Text, "\\b0\\b", _myPlaylists.Count.ToString());
                        lbl_YouCurrentlyHave.Visibility = Visibility.Visible;
                    }
                    catch (Exception e)
                    {
                        IMethods.DisplayReportResultTrack(e);
                    }

                    // Binds the list to the collection now held in the static field.
                    // LoadPlaylistsList binds again only if it has to create a new collection.
                    ListMyPlaylist.ItemsSource = _myPlaylists;

                    if (_myPlaylists.Count > 0)
                    {
                        // Rebuilds the display-only fields for the items read from the cache, with
                        // the same rules the static constructor applies.
                        foreach (var playlist in _myPlaylists)
                        {
                            playlist.PrivacyIcon = playlist.Privacy.Equals(1) ? PackIconKind.Lock : PackIconKind.LockOpen;
                            playlist.SongCounter = playlist.Songs + " " + LocalResource.label_Songs;
                            playlist.BitmapImage = IMethods.GetImageFromCache("Playlists", playlist.ThumbnailReady);
                        }
                    }
                });

            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        #endregion

        #region Events 

        private void btn_Play_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Relies on the row's DataContext, which comes from the item template, to find the
                // matching ListBoxItem.
                var button = sender as Button;
                if (button != null)
                {
                    var datacontext = button.DataContext;
                    if (ListMyPlaylist.ItemContainerGenerator.ContainerFromItem(datacontext) is ListBoxItem myListBoxItem)
                    {
                        // The row is selected even when the method returns below, so any click on
                        // one of these buttons selects its row.
                        myListBoxItem.IsSelected = true; // This statement will set the ListBoxItem as Selected

                        // Only a button whose content is a PackIcon goes on to open the playlist.
                        if (!(button.Content is PackIcon))
                            return;

                        if (myListBoxItem.DataContext is PlaylistDataClass item)
                        {
                            // The selected item is handed to UC_Playlist as JSON, so the new page
                            // gets a serialized snapshot of it.
                            var json = JsonConvert.SerializeObject(item);
                            UC_Playlist ucPlaylist = new UC_Playlist(MainContext, json);
                            // Hands the new page to the stored window to display. This uses
                            // MainContext, so it relies on that field having been set by a
                            // constructor.
                            MainContext.UC_Append(ucPlaylist);
                        }
                    }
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
