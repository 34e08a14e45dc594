// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
//
// PROTOCOL (the server stand-in answers exactly this)
// - Every request is an HTTP POST to {InitializeDeepSound.WebsiteUrl}/api/v1/{endpoint}
//   (WebsiteUrl: env DEEPSOUND_SERVER_URL, default http://localhost:5080).
// - Body: application/x-www-form-urlencoded with the fields below plus access_token
//   (Current.AccessToken, "" when signed out). File uploads are multipart/form-data: the same
//   fields as text parts and the file in the part named "file".
// - Answer: JSON. On 2xx the body is the result class named below (Newtonsoft.Json, property names
//   from the classes' [JsonProperty] attributes) and the call returns (200, result). On any other
//   status the body is {"error": "..."} and the call returns (status, ErrorObject). If the server
//   cannot be reached the HttpRequestException reaches the caller, whose catch reports it (and
//   whose retry policy, where it has one, tries again); it is not taken for a refusal.
// - JSON must be written and read with Newtonsoft.Json and these classes: the names come from their
//   [JsonProperty] attributes, and the nullable wrapper structs (PlaylistDataObject.Publisher,
//   DiscoverObject.RecentlyPlayed/NewReleases) from their [JsonConverter]s, which System.Text.Json ignores.
//
// endpoint               fields                                                        result
// options                -                                                             OptionsObject
// auth/login             username, password                                            LoginObject
// auth/register          name, email, username, password, confirm_password             RegisterObject
// auth/logout            -                                                             MessageObject
// user/feed              limit, offset                                                 GetFeedObject
// user/artists           limit, offset                                                 GetUserObject
// user/genres            -                                                             GenresObject
// user/recently_played   user_id, limit, offset                                        GetSoundObject
// user/favorites         user_id, limit, offset                                        GetSoundObject
// user/profile           user_id, fetch ("all")                                        ProfileObject
// user/follow            user_id, follow ("1" follow, "0" unfollow)                    MessageObject
// tracks/by_genre        genre_id, limit                                               GetTracksByGenresObject
// tracks/upload_thumbnail file (image)                                                 UploadThumbnailObject
// tracks/upload_song     file (audio)                                                  UploadSongObject
// tracks/submit          title, description, lyrics, tags, thumbnail, song_location,
//                        category_id, privacy, age_restriction, allow_downloads,
//                        price, album_id                                               SubmitTrackObject
// tracks/convert         audio_id, song_location                                       MessageObject
// tracks/edit            audio_id, is_album ("0"/"1"), plus the caller's own keys:
//                        title, description, tags, category_id, privacy,
//                        age_restriction, song-price, lyrics, allow_downloads,
//                        song-thumbnail (only after a new cover upload)                EditTrackObject
// tracks/favorite        audio_id (toggles the caller's favourite)                     MessageObject
// playlist/public        limit, offset                                                 PlaylistObject
// playlist/user          user_id, limit, offset                                        PlaylistObject
// playlist/songs         playlist_id                                                   PlaylistSongsObject
// playlist/add_song      id (track Id), playlists (playlist Ids, comma-separated)      MessageObject
// common/trending        limit, offset, period (both may be "")                        GetTrendingObject
// common/discover        -                                                             DiscoverObject
// common/new_music       -                                                             GetNewMusicObjectList
// common/search          keyword, genres, price, songs_limit, songs_offset,
//                        albums_limit, albums_offset, artists_offset,
//                        playlists_offset, events_offset, fetch                        SearchObject
// common/import          url                                                           ImportTrackObject
// common/prices          -                                                             PricesObject
// albums/songs           album_id (the album's numeric Id)                             GetAlbumSongsObject
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Auth;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using Newtonsoft.Json;

namespace DeepSoundClient.Requests
{
    public class RequestsAsync
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>The one place that talks to the server (see PROTOCOL above); filePath null means no upload.</summary>
        internal static async Task<(int, object)> SendAsync<T>(string endpoint, string filePath, params (string Name, string Value)[] fields) where T : class
        {
            var all = fields.Append((Name: "access_token", Value: Current.AccessToken)).ToList();
            HttpContent content;
            if (filePath == null)
            {
                content = new FormUrlEncodedContent(all.Select(f => new KeyValuePair<string, string>(f.Name, f.Value ?? "")));
            }
            else
            {
                var multipart = new MultipartFormDataContent();
                foreach (var (name, value) in all)
                    multipart.Add(new StringContent(value ?? ""), name);
                multipart.Add(new StreamContent(File.OpenRead(filePath)), "file", Path.GetFileName(filePath));
                content = multipart;
            }

            using (content)
            using (var response = await Http.PostAsync(InitializeDeepSound.WebsiteUrl + "/api/v1/" + endpoint, content).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<T>(body);
                    return result != null ? (200, result) : (500, new ErrorObject { Error = "Empty answer from " + endpoint });
                }

                ErrorObject error = null;
                try
                {
                    error = JsonConvert.DeserializeObject<ErrorObject>(body);
                }
                catch (JsonException)
                {
                    // not JSON: the body or the reason phrase becomes the message
                }

                if (string.IsNullOrEmpty(error?.Error))
                    error = new ErrorObject { Error = string.IsNullOrWhiteSpace(body) ? response.ReasonPhrase : body };
                return ((int)response.StatusCode, error);
            }
        }

        public static class Auth
        {
            public static Task<(int, object)> LoginAsync(string username, string password) =>
                SendAsync<LoginObject>("auth/login", null, ("username", username), ("password", password));

            public static Task<(int, object)> RegisterAsync(string name, string email, string username, string password, string confirmPassword) =>
                SendAsync<RegisterObject>("auth/register", null, ("name", name), ("email", email), ("username", username),
                    ("password", password), ("confirm_password", confirmPassword));

            public static Task<(int, object)> LogoutAsync() =>
                SendAsync<MessageObject>("auth/logout", null);
        }

        public static class User
        {
            public static Task<(int, object)> GetNewsFeedAsync(string limit, string offset) =>
                SendAsync<GetFeedObject>("user/feed", null, ("limit", limit), ("offset", offset));

            public static Task<(int, object)> GetArtistsAsync(string limit, string offset) =>
                SendAsync<GetUserObject>("user/artists", null, ("limit", limit), ("offset", offset));

            public static Task<(int, object)> GenresAsync() =>
                SendAsync<GenresObject>("user/genres", null);

            public static Task<(int, object)> GetRecentlyPlayedAsync(string userId, string limit, string offset) =>
                SendAsync<GetSoundObject>("user/recently_played", null, ("user_id", userId), ("limit", limit), ("offset", offset));

            public static Task<(int, object)> GetFavoriteAsync(string userId, string limit, string offset) =>
                SendAsync<GetSoundObject>("user/favorites", null, ("user_id", userId), ("limit", limit), ("offset", offset));

            public static Task<(int, object)> ProfileAsync(string userId, string fetch) =>
                SendAsync<ProfileObject>("user/profile", null, ("user_id", userId), ("fetch", fetch));

            public static Task<(int, object)> FollowUnFollowUserAsync(string userId, bool follow) =>
                SendAsync<MessageObject>("user/follow", null, ("user_id", userId), ("follow", follow ? "1" : "0"));
        }

        public static class Tracks
        {
            public static Task<(int, object)> GetTracksByGenresAsync(string genreId, string limit) =>
                SendAsync<GetTracksByGenresObject>("tracks/by_genre", null, ("genre_id", genreId), ("limit", limit));

            public static Task<(int, object)> UploadThumbnailAsync(string path) =>
                SendAsync<UploadThumbnailObject>("tracks/upload_thumbnail", path);

            public static Task<(int, object)> UploadSongAsync(string filePath) =>
                SendAsync<UploadSongObject>("tracks/upload_song", filePath);

            public static Task<(int, object)> SubmitTrackAsync(string title, string description, string lyrics, string tags, string thumbnail,
                string songLocation, string categoryId, string privacy, string ageRestriction, string allowDownloads, string price, string albumId) =>
                SendAsync<SubmitTrackObject>("tracks/submit", null, ("title", title), ("description", description), ("lyrics", lyrics),
                    ("tags", tags), ("thumbnail", thumbnail), ("song_location", songLocation), ("category_id", categoryId),
                    ("privacy", privacy), ("age_restriction", ageRestriction), ("allow_downloads", allowDownloads), ("price", price),
                    ("album_id", albumId));

            public static Task<(int, object)> ConvertTrackAsync(string audioId, string songLocation) =>
                SendAsync<MessageObject>("tracks/convert", null, ("audio_id", audioId), ("song_location", songLocation));

            /// <summary>The keys of data are sent as they are, beside audio_id and is_album.</summary>
            public static Task<(int, object)> EditTrackAsync(string audioId, bool isAlbum, Dictionary<string, string> data) =>
                SendAsync<EditTrackObject>("tracks/edit", null, new[] { ("audio_id", audioId), ("is_album", isAlbum ? "1" : "0") }
                    .Concat((data ?? new Dictionary<string, string>()).Select(p => (p.Key, p.Value))).ToArray());

            public static Task<(int, object)> AddOrRemoveFavoriteTrackAsync(string audioId) =>
                SendAsync<MessageObject>("tracks/favorite", null, ("audio_id", audioId));
        }

        public static class Playlist
        {
            public static Task<(int, object)> GetPublicPlaylistAsync(string limit, string offset) =>
                SendAsync<PlaylistObject>("playlist/public", null, ("limit", limit), ("offset", offset));

            public static Task<(int, object)> GetPlaylistAsync(string userId, string limit, string offset) =>
                SendAsync<PlaylistObject>("playlist/user", null, ("user_id", userId), ("limit", limit), ("offset", offset));

            public static Task<(int, object)> GetPlaylistSongsAsync(string playlistId) =>
                SendAsync<PlaylistSongsObject>("playlist/songs", null, ("playlist_id", playlistId));

            public static Task<(int, object)> AddToPlaylistAsync(string id, string playlists) =>
                SendAsync<MessageObject>("playlist/add_song", null, ("id", id), ("playlists", playlists));
        }

        public static class Common
        {
            public static Task<(int, object)> GetTrendingAsync(string limit, string offset = "", string period = "") =>
                SendAsync<GetTrendingObject>("common/trending", null, ("limit", limit), ("offset", offset), ("period", period));

            public static Task<(int, object)> GetDiscoverAsync() =>
                SendAsync<DiscoverObject>("common/discover", null);

            public static Task<(int, object)> GetNewMusicListAsync() =>
                SendAsync<GetNewMusicObjectList>("common/new_music", null);

            public static Task<(int, object)> SearchAsync(string keyword, string genres, string price, string songsLimit, string songsOffset,
                string albumsLimit, string albumsOffset, string artistsOffset, string playlistsOffset, string eventsOffset, string fetch) =>
                SendAsync<SearchObject>("common/search", null, ("keyword", keyword), ("genres", genres), ("price", price),
                    ("songs_limit", songsLimit), ("songs_offset", songsOffset), ("albums_limit", albumsLimit), ("albums_offset", albumsOffset),
                    ("artists_offset", artistsOffset), ("playlists_offset", playlistsOffset), ("events_offset", eventsOffset), ("fetch", fetch));

            public static Task<(int, object)> ImportAsync(string url) =>
                SendAsync<ImportTrackObject>("common/import", null, ("url", url));

            public static Task<(int, object)> GetPricesAsync() =>
                SendAsync<PricesObject>("common/prices", null);
        }

        public static class Albums
        {
            public static Task<(int, object)> GetAlbumSongsAsync(string albumId) =>
                SendAsync<GetAlbumSongsObject>("albums/songs", null, ("album_id", albumId));
        }
    }
}
