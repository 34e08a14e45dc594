/*
 * Runs a search and shows the results as three lists (songs, albums and artists), then opens pages
 * or starts playback from them. SearchAsync shows the main window's progress bar and calls the
 * search API. On status 200 it turns each kind of result into a display class, hands image URLs to
 * the local cache and swaps a new collection into each list box. BtnPlay_OnClick works out from
 * the clicked button's DataContext which list it came from: a song starts a play queue from that
 * song onward, and an album opens an album page. Picking an artist opens an artist page. The three
 * collection fields are the state shared between searching and clicking.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using DeepSoundClient;
using static DeepSoundClient.Requests.RequestsAsync;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Language;
using Newtonsoft.Json;

#endregion

namespace DeepSoundDesktop.Forms.UserControls;

public partial class UC_Search : UserControl
{
    /// <summary>
    /// The owning window supplies the progress bar, song display, audio player and UC_Append, which
    /// pushes the album and artist pages.
    /// </summary>
    private readonly MainWindow MainContext;

    /// <summary>
    /// Each search puts a new collection in these fields rather than clearing them, so the matching
    /// list box's ItemsSource has to be assigned again each time.
    /// </summary>
    private ObservableCollection<UserDataClass> _searchedArtists = new();
    private ObservableCollection<SongDataClass> _searchedSongs = new();

    private ObservableCollection<AlbumDataClass> _searchedAlbums = new();

    public UC_Search(MainWindow main)
    {
        InitializeComponent();
        MainContext = main;
        // Until the first search finishes, the lists are bound to these empty collections.
        ListSearchedSongs.ItemsSource = _searchedSongs;
        ListSearchedAlbums.ItemsSource = _searchedAlbums;
        ListSearchedArtists.ItemsSource = _searchedArtists;
    }

    /// <summary>
    /// Play buttons in both the song list and the album list use this handler; which list holds the
    /// button's DataContext decides the action.
    /// </summary>
    private void BtnPlay_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (sender is not Button button)
                return;

            var view = button.DataContext;

            // ContainerFromItem gives null when the item is not in this list, so a button from the
            // album list skips the song branch and the reverse.
            var listBoxItem = ListSearchedSongs.ItemContainerGenerator.ContainerFromItem(view) as ListBoxItem;
            if (listBoxItem != null)
            {
                listBoxItem.IsSelected = true;

                if (listBoxItem.DataContext is SongDataClass item)
                {
                    // If the user clicks the third of five songs, index is 2. The queue is then
                    // GetRange(2, 3), which holds songs three to five, and start position 0 in it
                    // is the clicked song.
                    var index = _searchedSongs.IndexOf(item);
                    var songs = _searchedSongs; // a new search may replace the field before the continuation runs
                    // The display call runs on a worker thread. The queue is built only in the
                    // continuation, after that call returns. The song is mapped back to
                    // SoundDataObject through ClassMapper; if Mapper is null, null is passed.
                    Task.Run(() =>
                    {
                        MainContext.DisplaySongOnUi(ClassMapper.Mapper?.Map<DeepSoundClient.Classes.Global.SoundDataObject>(item));
                    }).ContinueWith(i =>
                    {
                        // The queue is a copy from the stored index to the end. nameof passes the
                        // literal text "_searchedSongs" as the queue's source name.
                        MainContext.AudioPlayer.InitializeTracks(new ObservableCollection<SongDataClass>( songs.ToList().GetRange(index,songs.Count - index)), nameof(_searchedSongs), 0);
                    });
                }
            }

            var albumListBoxItem = ListSearchedAlbums.ItemContainerGenerator.ContainerFromItem(view) as ListBoxItem;
            if (albumListBoxItem != null)
            {
                albumListBoxItem.IsSelected = true;

                // Only a button whose content is a PackIcon opens the album; any other button only
                // selects the row.
                if (button.Content is not MaterialDesignThemes.Wpf.PackIcon)
                    return;

                if (albumListBoxItem.DataContext is AlbumDataClass item)
                {
                    // The album reaches UC_Album as a JSON string, not as the object.
                    var json = JsonConvert.SerializeObject(item);
                    var ucAlbum = new UC_Album(MainContext, json);
                    MainContext.UC_Append(ucAlbum);

                }
            }
        }
        catch (Exception exception)
        {
            // Errors from either branch are reported here and do not leave the event handler.
            exception.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Dispatcher.Invoke runs the change on the control's UI thread, so the bar can be shown from
    /// whatever thread calls this.
    /// </summary>
    public async Task SearchAsync(string key)
    {
        Dispatcher.Invoke(() =>
        {
            MainContext.SearchProgressBar.Visibility = System.Windows.Visibility.Visible;
        });

        // Apart from the key, the arguments are fixed strings passed as they stand. The last one
        // names the kinds of result requested, but only songs, albums and artist are read below.
        var (apiStatus, result) = await DeepSoundClient.Requests.RequestsAsync.Common.SearchAsync(key, "1,2,3,4,5",
            "1,2,3,4,5,6", "50", "0", "50", "0", "0", "0",
            "0", "songs,albums,artist,playlist,events,products");
        switch (apiStatus)
        {
            case 200:
            {
                // If the result is not a SearchObject, none of the lists change.
                if (result is DeepSoundClient.Classes.Common.SearchObject data)
                {
                    //Songs

                    var list = new List<DeepSoundClient.Classes.Global.SoundDataObject>();

                    // Songs come either as the AnythingArray list or as the NewReleasesDataList
                    // dictionary, of which only the Values are used. The list form wins when it is
                    // non-empty. If neither form has entries, the list stays empty and the else
                    // branch below clears the songs.
                    if (data.Data?.Songs != null && data.Data?.Songs?.AnythingArray?.Count > 0)
                    {
                        list = new List<DeepSoundClient.Classes.Global.SoundDataObject>(data.Data?.Songs?.AnythingArray);
                    }
                    else if(data.Data?.Songs != null && data.Data?.Songs?.NewReleasesDataList?.Count > 0)
                    {
                        list = new List<DeepSoundClient.Classes.Global.SoundDataObject>(data.Data?.Songs?.NewReleasesDataList?.Values);

                    }

                    if (list.Count > 0)
                    {
                        // Each field is copied into the bindable SongDataClass. Title and
                        // Description are HTML-decoded, and the picture is read from the local
                        // "Songs" image cache.
                        var sortedList = list.Select(t => new SongDataClass()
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
                            Description = t.Description.HtmlDecodestring(),
                            Duration = t.Duration,
                            Size = t.Size,
                            Shares = t.Shares,
                            IsFavoriated = t.IsFavoriated,
                            Spotlight = t.Spotlight,
                            Registered = t.Registered,
                            Tags = t.Tags,
                            Title = t.Title.HtmlDecodestring(),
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
                            BitmapImageSong = IMethods.GetImageFromCache("Songs", t.Thumbnail)
                        }).ToList();
                        // The thumbnail URLs come from every mapped song, including the ones the
                        // filter below drops, and are saved under "Songs".
                        var urls = new List<string>();
                        sortedList.ForEach(a => urls.Add(a.Thumbnail));

                        IMethods.SaveToLocal("Songs", urls);

                        // A song stays only if AudioLocation is a well-formed relative or absolute
                        // URI string, so the list and any play queue built from it hold just those
                        // songs.
                        sortedList.RemoveAll(song => !Uri.IsWellFormedUriString(song.AudioLocation, UriKind.RelativeOrAbsolute));

                        // A new instance here does not disturb a play continuation that still
                        // holds the previous collection.
                        _searchedSongs = new ObservableCollection<SongDataClass>(sortedList);
                        ListSearchedSongs.ItemsSource = _searchedSongs;
                    }
                    else
                    {
                        // No songs for this key: the last search's must not stay shown.
                        _searchedSongs = new ObservableCollection<SongDataClass>();
                        ListSearchedSongs.ItemsSource = _searchedSongs;
                    }

                    //Albums
                    if (data.Data.Albums.Count > 0)
                    {
                        // Albums are mapped the same way. SongCounter joins the count with the
                        // localized label, so a CountSongs of 12 becomes "12 " followed by the
                        // label text.
                        var sortedList = data.Data.Albums?.Select(t => new AlbumDataClass()
                        {
                            Id = t.Id,
                            Thumbnail = t.Thumbnail,
                            Url = t.Url,
                            Time = t.Time,
                            CategoryName = t.CategoryName,
                            Price = t.Price,
                            AlbumId = t.AlbumId,
                            CategoryId = t.CategoryId,
                            Description = t.Description.HtmlDecodestring(),
                            Registered = t.Registered,
                            Title = t.Title.HtmlDecodestring(),
                            UserId = t.UserId,
                            ThumbnailOriginal = t.ThumbnailOriginal,
                            TimeFormatted = t.TimeFormatted,
                            Publisher = t.Publisher,
                            CountSongs = t.CountSongs,
                            SongCounter = t.CountSongs + " " + LocalResource.label_Songs,
                            BitmapImageAlbum = IMethods.GetImageFromCache("Songs", t.Thumbnail)
                        }).ToList();
                        var urls = new List<string>();
                        sortedList.ForEach(a => urls.Add(a.Thumbnail));

                        // The album thumbnail URLs are saved under the "Albums" key.
                        IMethods.SaveToLocal("Albums", urls);

                        _searchedAlbums = new ObservableCollection<AlbumDataClass>(sortedList);
                        ListSearchedAlbums.ItemsSource = _searchedAlbums;
                    }
                    else
                    {
                        // With no albums, an empty collection replaces the ones shown for the
                        // previous key.
                        _searchedAlbums = new ObservableCollection<AlbumDataClass>();
                        ListSearchedAlbums.ItemsSource = _searchedAlbums;
                    }

                    //Artist
                    if (data.Data.Artist.Count > 0)
                    {
                        // In each artist, only Name is HTML-decoded; the avatar image is read from
                        // the "Users" cache.
                        var sortedList = data.Data.Artist?.Select(user => new UserDataClass()
                        {
                            Name = user.Name.HtmlDecodestring(),
                            Username = user.Username,
                            CountryName = user.CountryName,
                            Email = user.Email,
                            Google = user.Google,
                            Language = user.Language,
                            About = user.About,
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
                            IsFollowing = user.IsFollowing,
                            BitmapImageAvatar = IMethods.GetImageFromCache("Users", user.Avatar)
                        }).ToList();

                        var urls = new List<string>();
                        sortedList.ForEach(a => urls.Add(a.Avatar));

                        // The avatar URLs of all mapped artists are saved under "Users".
                        IMethods.SaveToLocal("Users", urls);

                        _searchedArtists = new ObservableCollection<UserDataClass>(sortedList);
                        ListSearchedArtists.ItemsSource = _searchedArtists;
                    }
                    else
                    {
                        // With no artists, an empty list replaces the last search's artists.
                        _searchedArtists = new ObservableCollection<UserDataClass>();
                        ListSearchedArtists.ItemsSource = _searchedArtists;
                    }
                }
                // The bar is hidden after all three lists are rebound; this also happens when the
                // result was not a SearchObject.
                MainContext.SearchProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
                break;
            default:
                // Any status other than 200 throws an exception with no message, so the caller of
                // SearchAsync has to handle it.
                throw new Exception();
        }
    }

    private void ListSearchedArtists_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            if (ListSearchedArtists.SelectedItem is UserDataClass item)
            {
                var json = JsonConvert.SerializeObject(item);

                // Clearing the selection lets the same artist be opened again. It raises this
                // event a second time, but then SelectedItem is null, fails the type test and
                // nothing happens.
                ListSearchedArtists.SelectedItem = null;

                // The artist reaches UC_Artist as JSON, in the same way albums reach UC_Album.
                var ucArtist = new UC_Artist(MainContext, json);
                MainContext.UC_Append(ucArtist);

            }
        }
        catch (Exception exception)
        {
            // Failures while serializing or building the page are reported instead of escaping the
            // selection event.
            exception.DisplayReportResultTrack();
        }
    }
}
