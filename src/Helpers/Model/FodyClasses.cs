/*
 * The items the lists show: the client's classes plus what the screens bind (images, icons,
 * colours, counters). PropertyChanged.Fody weaves change notification into every property these
 * classes declare, so a changed icon or image shows at once. Images and brushes are left out of
 * JSON (items are passed between screens as JSON).
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.User;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;

// The PropertyChanged events are raised by the code Fody weaves in after compiling.
#pragma warning disable CS0067

namespace DeepSoundDesktop.Helpers.Model.FodyClasses
{
    public class SongDataClass : SoundDataObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore] public BitmapImage BitmapImageSong { get; set; }

        /// <summary>
        ///     The heart's colour: red when the song is a favourite, gray otherwise.
        /// </summary>
        [JsonIgnore] public Brush FavoritedColor { get; set; }

        public PackIconKind isPlaying { get; set; } = PackIconKind.Play;

        /// <summary>
        ///     Position in an album or playlist, from 1.
        /// </summary>
        public int SongCounter { get; set; }
    }

    public class AlbumDataClass : DataAlbumsObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore] public BitmapImage BitmapImageAlbum { get; set; }

        /// <summary>
        ///     "12 Songs".
        /// </summary>
        public string SongCounter { get; set; }
    }

    public class PlaylistDataClass : PlaylistDataObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore] public BitmapImage BitmapImage { get; set; }

        /// <summary>
        ///     "12 Songs".
        /// </summary>
        public string SongCounter { get; set; }

        private PackIconKind? privacyIcon;

        /// <summary>
        ///     The privacy icon; until a screen sets it, Lock for Privacy 1 (private) and LockOpen otherwise
        ///     (the rule the screens use).
        /// </summary>
        public PackIconKind PrivacyIcon
        {
            get => privacyIcon ?? (Privacy == 1 ? PackIconKind.Lock : PackIconKind.LockOpen);
            set => privacyIcon = value;
        }
    }

    public class UserDataClass : UserDataObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore] public BitmapImage BitmapImageAvatar { get; set; }
    }

    public class GenresDataClass : GenresObject.DataGenres, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore] public BitmapImage BitmapImageGenre { get; set; }

        /// <summary>
        ///     The genre's own colour (its Color text).
        /// </summary>
        [JsonIgnore] public Color ForegroundColor { get; set; }
    }

    /// <summary>
    ///     A news-feed item: the client's feed fields, with the user as a UserDataClass.
    /// </summary>
    public class NewsFeed : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int AId { get; set; }
        public string ActivityText { get; set; }
        public long ActivityTime { get; set; }
        public string ActivityTimeFormatted { get; set; }
        public string AlbumText { get; set; }
        public DataAlbumsObject Album { get; set; }
        public int SId { get; set; }
        public string SAudioId { get; set; }
        public string SName { get; set; }
        public string SCategory { get; set; }
        public string SDuration { get; set; }
        public double SPrice { get; set; }
        public string SThumbnail { get; set; }
        public long STime { get; set; }
        public string SUrl { get; set; }
        public bool IsSongOwner { get; set; }
        public UserDataClass UserData { get; set; }
        public SoundDataObject TrackData { get; set; }

        /// <summary>
        ///     The pro badge: Visible for a pro user.
        /// </summary>
        public Visibility VisibilityIsPro { get; set; } = Visibility.Collapsed;

        [JsonIgnore] public BitmapImage BitmapImageSong { get; set; }
        [JsonIgnore] public BitmapImage BitmapImageUser { get; set; }

        public PackIconKind isPlaying { get; set; } = PackIconKind.Play;
    }
}
