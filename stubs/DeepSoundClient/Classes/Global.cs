// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
// Shared result classes: a track, a user, an error, a plain message, and the JSON converter base
// for the single-member structs some results use.
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Playlist;
using Newtonsoft.Json;

namespace DeepSoundClient.Classes.Global
{
    /// <summary>A track. Publisher, TagsArray, TagsFiltered, SongArray and Comments are the only non-primitive members.</summary>
    public class SoundDataObject
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("audio_id")] public string AudioId { get; set; }
        [JsonProperty("user_id")] public int UserId { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("org_description")] public string OrgDescription { get; set; }
        [JsonProperty("lyrics")] public string Lyrics { get; set; }
        [JsonProperty("tags")] public string Tags { get; set; }
        [JsonProperty("tags_default")] public string TagsDefault { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
        [JsonProperty("thumbnail_original")] public string ThumbnailOriginal { get; set; }
        [JsonProperty("audio_location")] public string AudioLocation { get; set; }
        [JsonProperty("audio_location_original")] public string AudioLocationOriginal { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("secure_url")] public string SecureUrl { get; set; }
        [JsonProperty("src")] public string Src { get; set; }
        [JsonProperty("category_id")] public int CategoryId { get; set; }
        [JsonProperty("category_name")] public string CategoryName { get; set; }
        [JsonProperty("album_id")] public int AlbumId { get; set; }
        [JsonProperty("album_name")] public string AlbumName { get; set; }
        [JsonProperty("artist_id")] public int ArtistId { get; set; }
        [JsonProperty("availability")] public int Availability { get; set; }
        [JsonProperty("age_restriction")] public int AgeRestriction { get; set; }
        [JsonProperty("allow_downloads")] public int AllowDownloads { get; set; }
        [JsonProperty("display_embed")] public int DisplayEmbed { get; set; }
        [JsonProperty("price")] public double Price { get; set; }
        [JsonProperty("time")] public long Time { get; set; }
        [JsonProperty("time_formatted")] public string TimeFormatted { get; set; }
        [JsonProperty("registered")] public string Registered { get; set; }
        [JsonProperty("duration")] public string Duration { get; set; }
        [JsonProperty("demo_duration")] public string DemoDuration { get; set; }
        [JsonProperty("demo_track")] public string DemoTrack { get; set; }
        [JsonProperty("size")] public long Size { get; set; }
        [JsonProperty("dark_wave")] public string DarkWave { get; set; }
        [JsonProperty("light_wave")] public string LightWave { get; set; }
        [JsonProperty("views")] public int Views { get; set; }
        [JsonProperty("shares")] public int Shares { get; set; }
        [JsonProperty("spotlight")] public int Spotlight { get; set; }
        [JsonProperty("ffmpeg")] public int Ffmpeg { get; set; }
        [JsonProperty("sort_order")] public int SortOrder { get; set; }
        [JsonProperty("count_likes")] public int CountLikes { get; set; }
        [JsonProperty("count_dislikes")] public int CountDislikes { get; set; }
        [JsonProperty("count_views")] public int CountViews { get; set; }
        [JsonProperty("count_shares")] public int CountShares { get; set; }
        [JsonProperty("count_comment")] public int CountComment { get; set; }
        [JsonProperty("count_favorite")] public int CountFavorite { get; set; }
        [JsonProperty("is_owner")] public bool? IsOwner { get; set; }
        [JsonProperty("is_liked")] public bool? IsLiked { get; set; }
        [JsonProperty("is_disliked")] public bool? IsDisLiked { get; set; }
        [JsonProperty("is_favoriated")] public bool? IsFavoriated { get; set; }
        [JsonProperty("is_purchased")] public bool? IsPurchased { get; set; }
        [JsonProperty("can_listen")] public bool? CanListen { get; set; }
        [JsonProperty("is_play")] public bool IsPlay { get; set; }
        [JsonProperty("is_reported")] public bool IsReported { get; set; }
        [JsonProperty("itunes_token")] public string ItunesToken { get; set; }
        [JsonProperty("itunes_token_url")] public string ItunesTokenUrl { get; set; }
        [JsonProperty("itunes_affiliate_url")] public string ItunesAffiliateUrl { get; set; }
        [JsonProperty("deezer_url")] public string DeezerUrl { get; set; }
        [JsonProperty("youtube_url")] public string YoutubeUrl { get; set; }
        [JsonProperty("publisher")] public UserDataObject Publisher { get; set; }
        [JsonProperty("tags_array")] public List<string> TagsArray { get; set; }
        [JsonProperty("tags_filtered")] public List<string> TagsFiltered { get; set; }
        [JsonProperty("song_array")] public Dictionary<string, string> SongArray { get; set; }
        [JsonProperty("comments")] public List<Dictionary<string, string>> Comments { get; set; }
    }

    /// <summary>
    /// A user. The list members (Albums, Playlists, Latestsongs) are the only non-primitive members; each
    /// holds its items in its first element ([[item, item, …]]), as the profile screen reads them.
    /// </summary>
    public class UserDataObject
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("email_code")] public string EmailCode { get; set; }
        [JsonProperty("ip_address")] public string IpAddress { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("name_v")] public string NameV { get; set; }
        [JsonProperty("gender")] public string Gender { get; set; }
        [JsonProperty("gender_text")] public string GenderText { get; set; }
        [JsonProperty("age")] public int Age { get; set; }
        [JsonProperty("country_id")] public int CountryId { get; set; }
        [JsonProperty("country_name")] public string CountryName { get; set; }
        [JsonProperty("language")] public string Language { get; set; }
        [JsonProperty("avatar")] public string Avatar { get; set; }
        [JsonProperty("or_avatar")] public string OrAvatar { get; set; }
        [JsonProperty("cover")] public string Cover { get; set; }
        [JsonProperty("or_cover")] public string OrCover { get; set; }
        [JsonProperty("about")] public string About { get; set; }
        [JsonProperty("about_decoded")] public string AboutDecoded { get; set; }
        [JsonProperty("facebook")] public string Facebook { get; set; }
        [JsonProperty("google")] public string Google { get; set; }
        [JsonProperty("twitter")] public string Twitter { get; set; }
        [JsonProperty("instagram")] public string Instagram { get; set; }
        [JsonProperty("website")] public string Website { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("src")] public string Src { get; set; }
        [JsonProperty("registered")] public string Registered { get; set; }
        [JsonProperty("active")] public long Active { get; set; }
        [JsonProperty("last_active")] public long LastActive { get; set; }
        [JsonProperty("admin")] public int Admin { get; set; }
        [JsonProperty("artist")] public int Artist { get; set; }
        [JsonProperty("verified")] public int Verified { get; set; }
        [JsonProperty("is_pro")] public int IsPro { get; set; }
        [JsonProperty("pro_time")] public long ProTime { get; set; }
        [JsonProperty("balance")] public double Balance { get; set; }
        [JsonProperty("wallet")] public double Wallet { get; set; }
        [JsonProperty("uploads")] public int Uploads { get; set; }
        [JsonProperty("is_following")] public string IsFollowing { get; set; }
        [JsonProperty("is_bloked")] public bool IsBloked { get; set; }
        [JsonProperty("last_follow_id")] public int LastFollowId { get; set; }
        [JsonProperty("albums")] public List<List<DataAlbumsObject>> Albums { get; set; }
        [JsonProperty("playlists")] public List<List<PlaylistDataObject>> Playlists { get; set; }
        [JsonProperty("latestsongs")] public List<List<SoundDataObject>> Latestsongs { get; set; }
    }

    /// <summary>Result of every failed request (any non-2xx status; an unreachable server throws instead).</summary>
    public class ErrorObject
    {
        [JsonProperty("error")] public string Error { get; set; }
    }

    /// <summary>Result of the requests whose answer the program does not read (logout, follow, favourite, …).</summary>
    public class MessageObject
    {
        [JsonProperty("message")] public string Message { get; set; }
    }

    /// <summary>
    /// JSON for a struct that only wraps one object: the struct is written as that object and read
    /// back from it; null stays null for a nullable struct.
    /// </summary>
    public abstract class WrapperJsonConverter<TWrapper, TInner> : JsonConverter where TWrapper : struct where TInner : class
    {
        protected abstract TWrapper Wrap(TInner inner);
        protected abstract TInner Unwrap(TWrapper wrapper);

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TWrapper) || objectType == typeof(TWrapper?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return objectType == typeof(TWrapper) ? default(TWrapper) : null;
            return Wrap(serializer.Deserialize<TInner>(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value is TWrapper wrapper ? Unwrap(wrapper) : null);
        }
    }
}
