// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
// Playlists and the results of the playlist requests.
using DeepSoundClient.Classes.Global;
using Newtonsoft.Json;

namespace DeepSoundClient.Classes.Playlist
{
    /// <summary>A playlist. Publisher is its only non-primitive member: a nullable struct that is the user object in JSON.</summary>
    public class PlaylistDataObject
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("uid")] public string Uid { get; set; }
        [JsonProperty("user_id")] public int UserId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("privacy")] public int Privacy { get; set; }
        [JsonProperty("privacy_text")] public string PrivacyText { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
        [JsonProperty("thumbnail_ready")] public string ThumbnailReady { get; set; }
        [JsonProperty("time")] public long Time { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("songs")] public int Songs { get; set; }
        [JsonProperty("is_owner")] public bool? IsOwner { get; set; }
        [JsonProperty("publisher")] public PublisherUnion? Publisher { get; set; }

        [JsonConverter(typeof(PublisherConverter))]
        public struct PublisherUnion
        {
            public UserDataObject PublisherClass { get; set; }
        }

        public class PublisherConverter : WrapperJsonConverter<PublisherUnion, UserDataObject>
        {
            protected override PublisherUnion Wrap(UserDataObject inner) => new PublisherUnion { PublisherClass = inner };
            protected override UserDataObject Unwrap(PublisherUnion wrapper) => wrapper.PublisherClass;
        }
    }

    public class PlaylistObject
    {
        [JsonProperty("playlist")] public List<PlaylistDataObject> Playlist { get; set; }
    }

    public class PlaylistSongsObject
    {
        [JsonProperty("songs")] public List<SoundDataObject> Songs { get; set; }
    }
}
