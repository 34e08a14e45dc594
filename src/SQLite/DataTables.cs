using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.User;
using Object = System.Object;

namespace DeepSoundDesktop.SQLite;

/// <summary>
///     AFTER CHANG ANY THING [ public class DataTables ] PLEASE CLEAR FOLDER PATH "..APP/SQLite" AND RUN APP 
/// </summary>
public class DataTables
{
    public DataTables()
    {
    }

    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("OptionsTb")]
    public class OptionsTb : OptionsObject.Data
    {
        [PrimaryKey]
        [AutoIncrement]
        public int AutoIdOptions { get; set; }
        public string BlogCategories { get; set; }
        public string ProductsCategories { get; set; }
    }
    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("SettingsAppTb")]
    public class SettingsAppTb
    {
        [PrimaryKey]
        [AutoIncrement]
        public int AutoIdSettingsApp { get; set; }
        public string LangResources { get; set; }
    }
    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("LoginDataTb")]
    public class LoginDataTb
    {
        [PrimaryKey]
        [AutoIncrement]
        public int AutoId { get; set; }
        public string UserId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
        public string Cookie { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }
        public string Lang { get; set; }
        public string UserData { get; set; }
    }

    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("PlaylistTb")]
    public class PlaylistTb : PlaylistDataObject
    {
        [PrimaryKey]
        [AutoIncrement]
        public int AutoIdPlaylists { get; set; }
        public string Publisher { get; set; }
    }

    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("WeeklyTopTb")]
    public class WeeklyTopTb : SoundDataObject
    {
        [PrimaryKey] [AutoIncrement] public int AutoIdWeeklyTop { get; set; }
        public string Publisher { get; set; }
        public string TagsArray { get; set; }
        public string TagsFiltered { get; set; }
        public string SongArray { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("TopSongsTb")]
    public class TopSongsTb : SoundDataObject
    {
        [PrimaryKey] [AutoIncrement] public int AutoIdTopSongs { get; set; }
        public string Publisher { get; set; }
        public string TagsArray { get; set; }
        public string TagsFiltered { get; set; }
        public string SongArray { get; set; }
        public string Comments { get; set; }
    }
    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("UsersDataTb")]
    public class UsersDataTb : UserDataObject
    {
        [PrimaryKey]
        [AutoIncrement]
        public int AutoIdUsersData { get; set; }
        public string Followers { get; set; }
        public string Following { get; set; }
        public string Albums { get; set; }
        public string Playlists { get; set; }
        public string Blocks { get; set; }
        public string Favourites { get; set; }
        public string RecentlyPlayed { get; set; }
        public string Liked { get; set; }
        public string Activities { get; set; }
        public string Latestsongs { get; set; }
        public string TopSongs { get; set; }
        public string Store { get; set; }
        public string Stations { get; set; }
        public string Events { get; set; }
    }
    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("AlbumDataTb")]
    public class AlbumDataTb : DataAlbumsObject
    {
        [PrimaryKey] [AutoIncrement] public int AutoIdAlbumData { get; set; }
        public string Publisher { get; set; }
        public string Songs { get; set; }
        public string UserData { get; set; }
    }

    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("GenresCategoriesTb")]
    public class GenresCategoriesTb : GenresObject.DataGenres
    {
        [PrimaryKey] [AutoIncrement] public int AutoIdGenresCategories { get; set; }
    }

    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("MyPlaylistTb")]
    public class MyPlaylistTb : PlaylistDataObject
    {
        [PrimaryKey] [AutoIncrement] public int AutoIdMyPlaylist { get; set; }
        public string Publisher { get; set; }
    }

    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("RecentlyPlayedTb")]
    public class RecentlyPlayedTb : SoundDataObject
    {
        [PrimaryKey] [AutoIncrement] public int AutoIdRecentlyPlayed { get; set; }
        public string Publisher { get; set; }
        public string TagsArray { get; set; }
        public string TagsFiltered { get; set; }
        public string SongArray { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>
    ///     This class used for static data
    /// </summary>
    [Table("FavoriteTb")]
    public class FavoriteTb : SoundDataObject
    {
        [PrimaryKey] [AutoIncrement] public int AutoIdFavorite { get; set; }
        public string Publisher { get; set; }
        public string TagsArray { get; set; }
        public string TagsFiltered { get; set; }
        public string SongArray { get; set; }
        public string Comments { get; set; }
    }
}
