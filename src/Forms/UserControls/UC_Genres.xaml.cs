/*
 * Drives the genres view: genre categories are read first from the SQLite cache when
 * AppSettings.ImageOptimizerCachingSystem is on, then fetched from the server, and the tracks of
 * the chosen genre are fetched and shown below them. Both lists live in static collections and are
 * merged by Id, so existing items are updated in place, new ones are inserted at the front and
 * ones the server no longer returns are dropped. Selecting a genre stores its Id in
 * _selectedGenreId, which the play handler later uses to find the track list and index it hands to
 * the main window's player. Server requests start only when IMethods.CheckForInternetConnection
 * passes; otherwise the lists switch to the StyleNoConnection style.
 */
using AutoMapper;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using static DeepSoundDesktop.SQLite.DataTables;
using MaterialDesignThemes.Wpf;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DeepSoundDesktop.Forms.UserControls;

/// <summary>
///     Interaction logic for UC_Genres.xaml
/// </summary>
public partial class UC_Genres : UserControl
{
    /// <summary>
    /// Owning window, used to show the clicked song, to reach its AudioPlayer and to build the
    /// ApiHelper for favourites.
    /// </summary>
    private readonly MainWindow MainContext;
    /// <summary>
    /// Static, so every instance shares it and a new control starts bound to whatever an earlier
    /// one loaded. LoadGenresCategoriesList and GetGenresCategories_Async replace the reference,
    /// and after each replacement ListGenres.ItemsSource has to be set again.
    /// </summary>
    public static ObservableCollection<GenresDataClass> _genres = new();
    /// <summary>
    /// Track lists keyed by genre Id, also static; a genre fetched before is shown at once from
    /// here while fresh data loads.
    /// </summary>
    public static Dictionary<int, ObservableCollection<SongDataClass>> _genresMusicList = new();
    /// <summary>
    /// Id of the genre whose tracks are listed; BtnPlay_OnClick uses it as the key into
    /// _genresMusicList, so a track can only be played once that key exists there.
    /// </summary>
    public int _selectedGenreId;
    /// <summary>
    /// Maps a genre Id to the track last played in that genre; the last pair is read to reset the
    /// previous track's icon.
    /// </summary>
    internal static readonly Dictionary<int, SongDataClass> _previousPlayed = new();

    public UC_Genres(MainWindow main)
    {
        InitializeComponent();

        // The bar is collapsed once a track list has been loaded, or in the offline branches.
        ProgressBar.Visibility = Visibility.Visible;
        // Bound before loading starts so genres kept from an earlier instance appear immediately.
        ListGenres.ItemsSource = _genres;
        MainContext = main;
        // GetGenresAndGenresSongs is async void, so the constructor returns at once and its errors
        // are handled inside it.
        GetGenresAndGenresSongs();
    }

    private async void GetGenresAndGenresSongs()
    {
        try
        {
            // The cache read runs on the thread pool and sends its own UI work through Dispatcher;
            // when it completes, _genres holds any cached genres.
            await Task.Run(GetGenresCategories_Async);

            // Example: if the cache returned genres with Ids 7 and 3 in that order, genre 7
            // becomes the title and its tracks are requested along with fresh categories; with an
            // empty cache only the categories are requested.
            var firstGenre = _genres.FirstOrDefault();
            if (firstGenre != null)
            {
                Dispatcher.Invoke(() => { ListGenreMusic_Title.Text = firstGenre.CateogryName; });

                // Both tasks are handed to PollyController in this list order.
                if (IMethods.CheckForInternetConnection())
                    await PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        GetGenresCategories_API,
                        () => GetGenresSongs_API(firstGenre.Id)
                    });
                else
                {
                    // Offline: nothing will load, so both lists get the no-connection style and
                    // the progress bar is hidden.
                    ListGenreSongs.Style = (Style)FindResource("StyleNoConnection");
                    ListGenres.Style = (Style)FindResource("StyleNoConnection");
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                //Get Data From Api
                if (IMethods.CheckForInternetConnection())
                    await PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        GetGenresCategories_API
                    });
                else
                {
                    ListGenreSongs.Style = (Style)FindResource("StyleNoConnection");
                    ListGenres.Style = (Style)FindResource("StyleNoConnection");
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    private void LoadGenresCategoriesList(GenresObject genres)
    {
        try
        {
            // An empty server result leaves the current list untouched and only switches
            // ListGenres to the no-content style.
            if (genres.Data.Count <= 0)
            {
                ListGenres.Style = (Style)FindResource("StyleNoContent");
                return;
            }

            //Check For Get Info Genres Categories
            var list = genres.Data.Select(genre => new GenresDataClass
            {
                Id = genre.Id,
                CateogryName = IMethods.HtmlDecodestring(genre.CateogryName),
                Time = genre.Time,
                Color = genre.Color,
                BackgroundThumb = genre.BackgroundThumb,
                Tracks = genre.Tracks,
                BitmapImageGenre = IMethods.GetImageFromCache("Genres", genre.BackgroundThumb)
            }).ToList();

            // Every thumbnail URL is passed to SaveToLocal under "Genres", the same key
            // GetImageFromCache is called with.
            var urls = new List<string>();
            list.ForEach(a => urls.Add(a.BackgroundThumb));

            //save all url ImageAvatar 
            IMethods.SaveToLocal("Genres", urls);

            // list cannot be empty here because of the earlier return, so this only chooses
            // between merging into a populated collection and replacing an empty one.
            if (_genres.Count != 0 && list.Count > 0)
            {
                // Example: _genres holds Ids 1, 2, 3 and the server returns 2, 3, 4; 2 and 3 are
                // updated, 4 is inserted at index 0 and 1 is removed below, giving 4, 2, 3.
                var insertAt = 0; // new items go to the front in the server's order
                foreach (var item in list)
                {
                    var check = _genres.FirstOrDefault(x => x.Id == item.Id);
                    if (check != null)
                    {
                        // The image is reloaded only when the thumbnail URL changed.
                        if (check.BackgroundThumb != item.BackgroundThumb)
                            check.BitmapImageGenre = IMethods.GetImageFromCache("Genres", item.BackgroundThumb);

                        if (check.CateogryName != item.CateogryName)
                            check.CateogryName = item.CateogryName;
                    }
                    else
                    {
                        _genres.Insert(insertAt++, item);
                    }
                }

                // Drops genres whose Id is absent from the server list.
                _genres.RemoveAll(x => list.All(y => y.Id != x.Id));
            }
            else
            {
                // A new collection is bound, so ItemsSource must be pointed at it.
                _genres = new ObservableCollection<GenresDataClass>(list);
                ListGenres.ItemsSource = _genres;
            }

            // The SQLite write runs on the thread pool so the UI thread does not wait for it; it
            // writes from list, not from _genres.
            Task.Run(() =>
            {
                if (list.Count > 0)
                {
                    var sqlEntity = new SqLiteDatabase();
                    //Insert Or Update All GenresCategories 
                    var listGenresTb = list.Select(genre => new GenresCategoriesTb
                    {
                        Id = genre.Id,
                        CateogryName = genre.CateogryName,
                        Time = genre.Time,
                        Color = genre.Color,
                        BackgroundThumb = genre.BackgroundThumb,
                        Tracks = genre.Tracks
                    }).ToList();

                    sqlEntity.Insert_ToGenresCategoriesTable(new ObservableCollection<GenresCategoriesTb>(listGenresTb));
                }
            });
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    private async Task GetGenresCategories_API()
    {
        // A non-200 status or a response of another type ends here and leaves the list as it is.
        var (apiStatus, respond) = await RequestsAsync.User.GenresAsync();
        if (apiStatus == 200)
        {
            if (!(respond is GenresObject respondList))
                return;

            LoadGenresCategoriesList(respondList);
        }
    }

    private void GetGenresCategories_Async()
    {
        try
        {
            // With the setting off, _genres keeps whatever it already held.
            if (AppSettings.ImageOptimizerCachingSystem)
            {
                var sqlEntity = new SqLiteDatabase();
                var local = sqlEntity.Get_From_GenresCategoriesTable();
                // A null result keeps the previous collection.
                if (local != null) _genres = local;

                if (_genres.Count > 0)
                    Dispatcher.Invoke(() =>
                    {
                        foreach (var genre in _genres)
                        {
                            genre.BitmapImageGenre = IMethods.GetImageFromCache("Genres", genre.BackgroundThumb);
                            // Color is a hex string; for example "#e32636" gives A 255, R 227, G
                            // 38, B 54, which ToMediaColor copies into a WPF Color.
                            genre.ForegroundColor = ToMediaColor(System.Drawing.ColorTranslator.FromHtml(genre.Color));
                        }

                        // Rebinding is needed because the reference may have been replaced above.
                        ListGenres.ItemsSource = _genres;
                    });
            }
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    private void Btn_ScrollLeft_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Left edge of the genre list in this control's coordinates.
            var positionTransform = ListGenres.TransformToAncestor(this).Transform(new Point(0, 0));
            // Walks from the last item back and scrolls to the first one whose left edge lies left
            // of the list's edge, the nearest item cut off on the left. Example: list at X=20 with
            // items at X=-115, 20, 155 picks index 0. Items without a generated container give
            // null and are skipped.
            for (var i = ListGenres.Items.Count - 1; i >= 0; i--)
                if (ListGenres.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem item &&
                    item.TransformToAncestor(this).Transform(new Point(0, 0)).X < positionTransform.X)
                {
                    ListGenres.ScrollIntoView(ListGenres.Items[i]);
                    break;
                }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }

    private void Btn_ScrollRight_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var positionTransform = ListGenres.TransformToAncestor(this).Transform(new Point(0, 0));
            // Walks forward to the first item whose right edge passes the list's right edge.
            // Example: list at X=0 with width 400 and an item at X=270 with width 135 ends at 405,
            // which exceeds 400, so that item is scrolled into view.
            for (var i = 0; i < ListGenres.Items.Count; i++)
                if (ListGenres.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem item)
                    if (item.TransformToAncestor(this).Transform(new Point(0, 0)).X + item.ActualWidth >
                        positionTransform.X + ListGenres.ActualWidth)
                    {
                        ListGenres.ScrollIntoView(ListGenres.Items[i]);
                        break;
                    }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }

    private void LoadGenreSongsList(GetTracksByGenresObject tracks, int id)
    {
        try
        {
            var listSourceCombiner = new List<SoundDataObject>();

            // AnythingArray is preferred; SoundList values are used only when the array is missing
            // or empty.
            if (tracks.Tracks.Data.AnythingArray?.Count > 0)
                listSourceCombiner = new List<SoundDataObject>(tracks.Tracks.Data.AnythingArray);
            else if (tracks.Tracks?.Data.SoundList?.Count > 0)
                listSourceCombiner = new List<SoundDataObject>(tracks.Tracks.Data.SoundList.Values);

            // An empty result sets the no-content style, collapses the progress bar and returns.
            if (listSourceCombiner.Count <= 0)
            {
                ListGenreSongs.Style = (Style)FindResource("StyleNoContent");
                ProgressBar.Visibility = Visibility.Collapsed;
                return;
            }

            //Optimize Http Url
            var list = listSourceCombiner.Select(t => new SongDataClass
            {
                ItunesAffiliateUrl = t.ItunesAffiliateUrl,
                ThumbnailOriginal = t.ThumbnailOriginal,
                AudioLocationOriginal = t.AudioLocationOriginal,
                Publisher = t.Publisher,
                OrgDescription = t.OrgDescription,
                TimeFormatted = t.TimeFormatted,
                TagsDefault = t.TagsDefault,
                TagsArray = t.TagsArray,
                TagsFiltered = t.TagsFiltered,
                Url = t.Url,
                CategoryName = t.CategoryName,
                SecureUrl = t.SecureUrl,
                SongArray = t.SongArray,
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
                Comments = t.Comments,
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
                FavoritedColor = t.IsFavoriated is true
                    ? new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"))
                    : new SolidColorBrush(Colors.Gray),
                isPlaying = PackIconKind.Play,
                BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail)
            }).ToList();


            // Each track above is copied into a SongDataClass with decoded Title and Description,
            // a Play icon and a red heart brush when IsFavoriated is true or gray otherwise; the
            // thumbnails are then passed to SaveToLocal under "Songs".
            var urls = new List<string>();
            list.ForEach(a => urls.Add(a.Thumbnail));

            //save all url ImageAvatar 
            IMethods.SaveToLocal("Songs", urls);

            // A known genre is merged in place: matching Ids are updated and new tracks go to the
            // front.
            if (_genresMusicList.ContainsKey(id))
            {
                // Tracks whose AudioLocation is not a well-formed URI are neither updated nor
                // inserted here, but the removal below compares against the whole list, so a
                // cached track with such an Id stays.
                var insertAt = 0; // new items go to the front in the server's order
                foreach (var item in list)
                    if (Uri.IsWellFormedUriString(item.AudioLocation, UriKind.RelativeOrAbsolute))
                    {
                        var check = _genresMusicList[id].FirstOrDefault(x => x.Id == item.Id);
                        if (check != null)
                        {
                            if (check.Thumbnail != item.Thumbnail)
                                check.BitmapImageSong = IMethods.GetImageFromCache("Songs", item.Thumbnail);

                            if (check.Title != item.Title)
                                check.Title = item.Title;

                            if (check.CategoryName != item.CategoryName)
                                check.CategoryName = item.CategoryName;
                        }
                        else
                        {
                            _genresMusicList[id].Insert(insertAt++, item);
                        }
                    }

                // Drops cached tracks whose Id the server no longer returns.
                _genresMusicList[id].RemoveAll(x => list.All(y => y.Id != x.Id));
            }
            else
            {
                // A first load keeps only tracks with a well-formed AudioLocation.
                list.RemoveAll(song => !Uri.IsWellFormedUriString(song.AudioLocation, UriKind.RelativeOrAbsolute));

                _genresMusicList.Add(id, new ObservableCollection<SongDataClass>(list));
                // ItemsSource is set here only for a genre seen for the first time; for a known
                // genre GetGenresSongs_API has already bound its list.
                ListGenreSongs.ItemsSource = _genresMusicList[id];

                _selectedGenreId = id;
            }

            ProgressBar.Visibility = Visibility.Collapsed;
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    private async Task GetGenresSongs_API(int id)
    {
        try
        {
            // A cached, non-empty list is shown at once and the bar hidden; otherwise the bar
            // shows while the request runs. Dispatcher.Invoke lets this run from a thread other
            // than the UI thread.
            if (_genresMusicList.ContainsKey(id))
            {
                if (_genresMusicList[id].Count > 0)
                    Dispatcher.Invoke(() =>
                    {
                        ListGenreSongs.ItemsSource = _genresMusicList[id];
                        _selectedGenreId = id;
                        ProgressBar.Visibility = Visibility.Collapsed;
                    });
                else
                    Dispatcher.Invoke(() => { ProgressBar.Visibility = Visibility.Visible; });
            }
            else
            {
                Dispatcher.Invoke(() => { ProgressBar.Visibility = Visibility.Visible; });
            }

            // On a 200 response the tracks are merged into _genresMusicList by LoadGenreSongsList.
            var (apiStatus, respond) =
                await RequestsAsync.Tracks.GetTracksByGenresAsync(id.ToString(), "15");
            if (apiStatus.Equals(200))
            {
                if (!(respond is GetTracksByGenresObject respondList))
                    return;

                LoadGenreSongsList(respondList, id);
            }
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    private async void ListGenres_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // A cleared selection yields null here and nothing happens.
            if (ListGenres.SelectedItem is GenresDataClass selectedItem)
            {
                Dispatcher.Invoke(() => { ListGenreMusic_Title.Text = selectedItem.CateogryName; });

                // Set before the request; the lambda below reads the field when it runs, so a
                // later selection changes the Id it fetches.
                _selectedGenreId = selectedItem.Id;

                //Get Data From Api
                if (IMethods.CheckForInternetConnection())
                    await PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                    {
                        GetGenresCategories_API,
                        () => GetGenresSongs_API(_selectedGenreId)
                    });
                else
                {
                    // Offline, only the genre list is restyled; the track list keeps what it was
                    // showing.
                    ListGenres.Style = (Style)FindResource("StyleNoConnection");
                    ProgressBar.Visibility = Visibility.Collapsed;
                }
            }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }

    private void BtnPlay_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            //start playing the selected file
            if (sender is Button button)
            {
                var dataContext = button.DataContext;
                // The clicked button's DataContext is the song; its container is looked up and
                // selected so the card shows as chosen.
                if (ListGenreSongs.ItemContainerGenerator.ContainerFromItem(dataContext) is ListBoxItem
                    container)
                {
                    //play clicked item
                    container.IsSelected = true;

                    if (container.DataContext is SongDataClass selectedTrack)
                    {
                        // Position of the track in the current genre's list; it becomes the start
                        // index for the player.
                        var index = _genresMusicList[_selectedGenreId].IndexOf(selectedTrack);

                        //switch previous icon to play
                        if (!_previousPlayed.Keys.LastOrDefault().Equals(0))
                        {
                            // The previously played track is kept itself, so a refreshed list
                            // cannot shift it; its icon is flipped.
                            var item = _previousPlayed.LastOrDefault().Value;
                            item.isPlaying = item.isPlaying.Equals(PackIconKind.Play)
                                ? PackIconKind.StopCircle
                                : PackIconKind.Play;
                        }

                        // Records this genre's played track for the next click.
                        if (_previousPlayed.ContainsKey(_selectedGenreId))
                            _previousPlayed[_selectedGenreId] = selectedTrack;
                        else
                            _previousPlayed.Add(_selectedGenreId, selectedTrack);


                        //switch the icon to pause/stop
                        selectedTrack.isPlaying = selectedTrack.isPlaying.Equals(PackIconKind.Play)
                            ? PackIconKind.StopCircle
                            : PackIconKind.Play;

                        // The song is shown on the main window from the thread pool; the
                        // continuation then starts the player with the whole genre list, a key
                        // built from the genre Id and the clicked index, and runs after the
                        // display call ends whether or not it threw.
                        Task.Run(() =>
                        {
                            MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<SoundDataObject>(selectedTrack));
                        }).ContinueWith((i) => MainContext.AudioPlayer.InitializeTracks(
                            _genresMusicList[_selectedGenreId],
                            "_genresMusicList?id" + _selectedGenreId, index));
                    }
                }
            }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Copies alpha, red, green and blue one to one from a System.Drawing color.
    /// </summary>
    private static Color ToMediaColor(global::System.Drawing.Color color)
    {
        return Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is Button button)
            {
                var dataContext = button.DataContext;
                if (ListGenreSongs.ItemContainerGenerator.ContainerFromItem(dataContext) is ListBoxItem
                    container)
                {
                    if (container.DataContext is SongDataClass genreSong)
                    {
                        var interactions = new ApiHelper(MainContext, Dispatcher);

                        Dispatcher.Invoke(() =>
                        {
                            // The heart colour flips from the current IsFavoriated before the
                            // server call: favourited turns gray, otherwise red; IsFavoriated
                            // itself is not changed here.
                            genreSong.FavoritedColor =
                                genreSong.IsFavoriated is true
                                    ? new SolidColorBrush(Colors.Gray)
                                    : new SolidColorBrush(IMethods.ConvertStringToColor("#e32636"));
                        });

                        // The task is not awaited, so the handler returns without waiting for the
                        // server and the catch below covers only the synchronous part.
                        interactions.AddOrRemoveFavoriteTrack(genreSong).ConfigureAwait(false);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }
}
