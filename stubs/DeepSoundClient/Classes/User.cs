// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
// Results of the user requests: feed, artists, genres, track lists, profile.
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Global;
using Newtonsoft.Json;

namespace DeepSoundClient.Classes.User
{
    /// <summary>One feed activity: who did it, and the track (s_* fields and TrackData) it is about.</summary>
    public class FeedDataObject
    {
        [JsonProperty("a_id")] public int AId { get; set; }
        [JsonProperty("activity_text")] public string ActivityText { get; set; }
        [JsonProperty("activity_time")] public long ActivityTime { get; set; }
        [JsonProperty("activity_time_formatted")] public string ActivityTimeFormatted { get; set; }
        [JsonProperty("album_text")] public string AlbumText { get; set; }
        [JsonProperty("album")] public DataAlbumsObject Album { get; set; }
        [JsonProperty("s_id")] public int SId { get; set; }
        [JsonProperty("s_audio_id")] public string SAudioId { get; set; }
        [JsonProperty("s_name")] public string SName { get; set; }
        [JsonProperty("s_category")] public string SCategory { get; set; }
        [JsonProperty("s_duration")] public string SDuration { get; set; }
        [JsonProperty("s_price")] public double SPrice { get; set; }
        [JsonProperty("s_thumbnail")] public string SThumbnail { get; set; }
        [JsonProperty("s_time")] public long STime { get; set; }
        [JsonProperty("s_url")] public string SUrl { get; set; }
        [JsonProperty("is_song_owner")] public bool IsSongOwner { get; set; }
        [JsonProperty("user_data")] public UserDataObject UserData { get; set; }
        [JsonProperty("track_data")] public SoundDataObject TrackData { get; set; }
    }

    public class GetFeedObject
    {
        [JsonProperty("data")] public List<FeedDataObject> Data { get; set; }
    }

    public class GetUserObject
    {
        [JsonProperty("data")] public UserListData Data { get; set; }

        public class UserListData
        {
            [JsonProperty("user_list")] public List<UserDataObject> UserList { get; set; }
        }
    }

    public class GetSoundObject
    {
        [JsonProperty("data")] public SoundListData Data { get; set; }

        public class SoundListData
        {
            [JsonProperty("sound_list")] public List<SoundDataObject> SoundList { get; set; }
        }
    }

    public class GenresObject
    {
        [JsonProperty("data")] public List<DataGenres> Data { get; set; }

        public class DataGenres
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("cateogry_name")] public string CateogryName { get; set; }
            [JsonProperty("time")] public long Time { get; set; }
            [JsonProperty("color")] public string Color { get; set; }
            [JsonProperty("background_thumb")] public string BackgroundThumb { get; set; }
            [JsonProperty("tracks")] public int Tracks { get; set; }
        }
    }

    /// <summary>A user's profile: Data carries the list members asked for by "fetch".</summary>
    public class ProfileObject
    {
        [JsonProperty("data")] public UserDataObject Data { get; set; }
    }
}
