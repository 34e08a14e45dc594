// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
// Albums and the result of the album request.
using DeepSoundClient.Classes.Global;
using Newtonsoft.Json;

namespace DeepSoundClient.Classes.Albums
{
    /// <summary>An album. Publisher, Songs and UserData are its only non-primitive members.</summary>
    public class DataAlbumsObject
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("album_id")] public string AlbumId { get; set; }
        [JsonProperty("user_id")] public int UserId { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("category_id")] public int CategoryId { get; set; }
        [JsonProperty("category_name")] public string CategoryName { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
        [JsonProperty("thumbnail_original")] public string ThumbnailOriginal { get; set; }
        [JsonProperty("time")] public long Time { get; set; }
        [JsonProperty("time_formatted")] public string TimeFormatted { get; set; }
        [JsonProperty("registered")] public string Registered { get; set; }
        [JsonProperty("price")] public double Price { get; set; }
        [JsonProperty("purchases")] public int Purchases { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("count_songs")] public string CountSongs { get; set; }
        [JsonProperty("is_purchased")] public bool? IsPurchased { get; set; }
        [JsonProperty("is_owner")] public bool? IsOwner { get; set; }
        [JsonProperty("is_top_album")] public int IsTopAlbum { get; set; }
        [JsonProperty("publisher")] public UserDataObject Publisher { get; set; }
        [JsonProperty("songs")] public List<SoundDataObject> Songs { get; set; }
        [JsonProperty("user_data")] public UserDataObject UserData { get; set; }
    }

    public class GetAlbumSongsObject
    {
        [JsonProperty("songs")] public List<SoundDataObject> Songs { get; set; }
    }
}
