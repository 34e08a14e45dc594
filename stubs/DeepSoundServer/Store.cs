// Stands in for the music site's API server: its data (an in-memory store loaded from seed.json)
// and its rules. Each public method answers one endpoint with a class of the client library.
using System.Security.Cryptography;
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Auth;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Classes.Playlist;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeepSoundServer
{
    /// <summary>Anything with a time; the seed gives it as days before the server's start.</summary>
    public class Dated
    {
        public double DaysAgo { get; set; }
        public long Time { get; set; }
    }

    public class UserRec : Dated
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string About { get; set; }
        public string Gender { get; set; }
        public string CountryName { get; set; }
        public int Artist { get; set; }
        public int Verified { get; set; }
        public string Avatar { get; set; }
        public string Cover { get; set; }
        public string Password { get; set; }
    }

    public class GenreRec : Dated
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string Thumbnail { get; set; }
    }

    public class TrackRec : Dated
    {
        public int Id { get; set; }
        public string AudioId { get; set; }
        public int UserId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Lyrics { get; set; }
        public string Tags { get; set; }
        public int CategoryId { get; set; }
        public int AlbumId { get; set; }
        public double Price { get; set; }
        /// <summary>0 public, 1 private (seen by its owner only).</summary>
        public int Availability { get; set; }
        public int AgeRestriction { get; set; }
        public int AllowDownloads { get; set; }
        public int Views { get; set; }
        public string Duration { get; set; }
        public long Size { get; set; }
        public string Thumbnail { get; set; }
        /// <summary>A stored path (media/…, uploads/…) or the absolute URL of an imported track.</summary>
        public string Audio { get; set; }
        public bool Converted { get; set; } = true;
    }

    public class AlbumRec : Dated
    {
        public int Id { get; set; }
        public string AlbumId { get; set; }
        public int UserId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int CategoryId { get; set; }
        public string Thumbnail { get; set; }
        public double Price { get; set; }
    }

    public class PlaylistRec : Dated
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        /// <summary>0 public, 1 private.</summary>
        public int Privacy { get; set; }
        public List<int> Tracks { get; set; } = new();
    }

    public class FollowRec : Dated
    {
        public int FollowerId { get; set; }
        public int FollowingId { get; set; }
    }

    /// <summary>A favourite or a play of a track by a user.</summary>
    public class LinkRec : Dated
    {
        public int UserId { get; set; }
        public int TrackId { get; set; }
    }

    /// <summary>A feed activity: "upload" or "favourite" of a track.</summary>
    public class ActivityRec : Dated
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int TrackId { get; set; }
        public string Type { get; set; }
    }

    public class Store
    {
        public const long MaxUpload = 100L * 1024 * 1024;
        private const string DefaultCover = "media/cover.png", DefaultAvatar = "media/avatar.png";
        private static readonly string[] AudioExtensions = { ".mp3", ".wav", ".ogg", ".m4a", ".flac", ".aac", ".wma" };
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" };
        private const string IdChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        // Filled from seed.json.
        public JObject Options { get; set; }
        public List<UserRec> Users { get; set; } = new();
        public List<GenreRec> Genres { get; set; } = new();
        public List<string> Prices { get; set; } = new();
        public List<AlbumRec> Albums { get; set; } = new();
        public List<TrackRec> Tracks { get; set; } = new();
        public List<PlaylistRec> Playlists { get; set; } = new();
        public List<FollowRec> Follows { get; set; } = new();
        public List<LinkRec> Favourites { get; set; } = new();
        public List<LinkRec> Plays { get; set; } = new();
        public List<ActivityRec> Activities { get; set; } = new();

        private readonly Dictionary<string, int> _tokens = new();
        /// <summary>File name under uploads/ → id of the user who sent it.</summary>
        private readonly Dictionary<string, int> _uploads = new();
        private string _uploadsDir;

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public static Store Load(string seedFile, string uploadsDir)
        {
            var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(seedFile));
            store._uploadsDir = uploadsDir;
            var start = Now;
            foreach (var item in store.Users.Cast<Dated>().Concat(store.Genres).Concat(store.Albums).Concat(store.Tracks)
                         .Concat(store.Playlists).Concat(store.Follows).Concat(store.Favourites).Concat(store.Plays).Concat(store.Activities))
                item.Time = start - (long)(item.DaysAgo * 86400);
            return store;
        }

        // ------------------------------------------------------------------ accounts

        /// <summary>The user the token names; null for no token unless required; 401 for a wrong one.</summary>
        public UserRec Authenticate(string token, bool required)
        {
            if (string.IsNullOrEmpty(token))
                return required ? throw new ApiException(401, "Please log in first.") : null;
            return _tokens.TryGetValue(token, out var id) ? Users.First(u => u.Id == id)
                : throw new ApiException(401, "Invalid or expired access token; please log in again.");
        }

        private string IssueToken(Call c, UserRec user)
        {
            var token = RandomNumberGenerator.GetHexString(40, lowercase: true);
            _tokens[token] = user.Id;
            c.Caller = user;
            return token;
        }

        public LoginObject Login(Call c)
        {
            var name = c.Str("username");
            var password = c.Str("password");
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
                throw new ApiException(400, "Please enter your username and password.");
            var user = Users.FirstOrDefault(u => Same(u.Username, name) || Same(u.Email, name));
            if (user == null || user.Password != password)
                throw new ApiException(401, "Invalid username or password.");
            return new LoginObject { AccessToken = IssueToken(c, user), Data = ToUser(user, c) };
        }

        public RegisterObject Register(Call c)
        {
            string name = c.Str("name"), email = c.Str("email"), username = c.Str("username");
            string password = c.Str("password"), confirm = c.Str("confirm_password");
            if (new[] { name, email, username, password, confirm }.Any(string.IsNullOrEmpty))
                throw new ApiException(400, "Please fill in all the fields.");
            if (password != confirm)
                throw new ApiException(400, "The passwords do not match.");
            if (Users.Any(u => Same(u.Username, username)))
                throw new ApiException(409, "This username is already taken.");
            if (Users.Any(u => Same(u.Email, email)))
                throw new ApiException(409, "This e-mail address is already registered.");

            var user = new UserRec
            {
                Id = Users.Max(u => u.Id) + 1, Username = username, Email = email, Name = name, About = "", Gender = "",
                CountryName = "", Avatar = DefaultAvatar, Cover = DefaultCover, Password = password, Time = Now
            };
            Users.Add(user);
            return new RegisterObject { AccessToken = IssueToken(c, user), Data = ToUser(user, c) };
        }

        public MessageObject Logout(Call c)
        {
            _tokens.Remove(c.Str("access_token"));
            return new MessageObject { Message = "Logged out." };
        }

        // ------------------------------------------------------------------ site data

        public OptionsObject SiteOptions(Call c)
        {
            var data = Options.ToObject<OptionsObject.Data>();
            data.SiteUrl = data.ThemeUrl = c.BaseUrl;
            data.AjaxUrl = c.BaseUrl + "/api/v1";
            return new OptionsObject { DataOptions = data };
        }

        public GenresObject GenreList(Call c) => new()
        {
            Data = Genres.Select(g => new GenresObject.DataGenres
            {
                Id = g.Id, CateogryName = g.Name, Time = g.Time, Color = g.Color, BackgroundThumb = c.Url(g.Thumbnail),
                Tracks = Visible(c).Count(t => t.CategoryId == g.Id)
            }).ToList()
        };

        public PricesObject PriceList() => new() { Data = Prices.Select(p => new DataPrice { Price = p }).ToList() };

        // ------------------------------------------------------------------ users

        public GetFeedObject Feed(Call c)
        {
            var me = c.Me;
            var followed = Follows.Where(f => f.FollowerId == me.Id).Select(f => f.FollowingId).Append(me.Id).ToHashSet();
            var items = Activities.Where(a => followed.Contains(a.UserId))
                .Select(a => (a, t: Track(a.TrackId))).Where(x => x.t != null && CanSee(x.t, me))
                .OrderByDescending(x => x.a.Time).Skip(c.Offset()).Take(c.Limit());
            return new GetFeedObject { Data = items.Select(x => ToFeed(x.a, x.t, c)).ToList() };
        }

        public GetUserObject Artists(Call c) => new()
        {
            Data = new GetUserObject.UserListData
            {
                UserList = Users.Where(u => u.Artist == 1 && u.Id != c.Caller?.Id)
                    .OrderByDescending(u => Follows.Count(f => f.FollowingId == u.Id)).ThenBy(u => u.Id)
                    .Skip(c.Offset()).Take(c.Limit()).Select(u => ToUser(u, c)).ToList()
            }
        };

        public GetSoundObject RecentlyPlayed(Call c) => SoundList(RecentlyPlayedOf(TargetUser(c), c).Skip(c.Offset()).Take(c.Limit()), c);

        public GetSoundObject Favorites(Call c) => SoundList(FavouritesOf(TargetUser(c), c).Skip(c.Offset()).Take(c.Limit()), c);

        public ProfileObject Profile(Call c)
        {
            var user = TargetUser(c);
            var data = ToUser(user, c);
            data.Albums = new() { Albums.Where(a => a.UserId == user.Id).OrderByDescending(a => a.Time).Select(a => ToAlbum(a, c)).ToList() };
            data.Playlists = new() { PlaylistsOf(user, c).Select(p => ToPlaylist(p, c)).ToList() };
            data.Latestsongs = new() { Visible(c).Where(t => t.UserId == user.Id).OrderByDescending(t => t.Time).Take(20).Select(t => ToSound(t, c)).ToList() };
            return new ProfileObject { Data = data };
        }

        public MessageObject Follow(Call c)
        {
            var me = c.Me;
            var user = User(c.Int("user_id")) ?? throw new ApiException(404, "This user does not exist.");
            var existing = Follows.FirstOrDefault(f => f.FollowerId == me.Id && f.FollowingId == user.Id);
            switch (c.Str("follow"))
            {
                case "1":
                    if (existing == null) Follows.Add(new FollowRec { FollowerId = me.Id, FollowingId = user.Id, Time = Now });
                    return new MessageObject { Message = "You now follow " + user.Name + "." };
                case "0":
                    Follows.Remove(existing);
                    return new MessageObject { Message = "You no longer follow " + user.Name + "." };
                default:
                    throw new ApiException(400, "follow must be 1 (follow) or 0 (unfollow).");
            }
        }

        // ------------------------------------------------------------------ tracks

        public GetTracksByGenresObject TracksByGenre(Call c)
        {
            var genre = Genre(c.Int("genre_id")) ?? throw new ApiException(404, "This genre does not exist.");
            var list = Visible(c).Where(t => t.CategoryId == genre.Id).OrderByDescending(t => t.Time).Take(c.Limit()).Select(t => ToSound(t, c)).ToList();
            return new GetTracksByGenresObject
            {
                Tracks = new GetTracksByGenresObject.TracksClass { Data = new GetTracksByGenresObject.TracksData { AnythingArray = list } }
            };
        }

        public UploadSongObject UploadSong(Call c) => new()
        {
            FileName = Path.GetFileName(c.File?.FileName ?? ""), FilePath = c.Url(SaveUpload(c, AudioExtensions))
        };

        public UploadThumbnailObject UploadThumbnail(Call c) => new() { Thumbnail = c.Url(SaveUpload(c, ImageExtensions)) };

        public SubmitTrackObject Submit(Call c)
        {
            var me = c.Me;
            var title = c.Str("title");
            if (string.IsNullOrEmpty(title)) throw new ApiException(400, "Please enter a title.");
            var audio = OwnUpload(c, c.Str("song_location"), AudioExtensions)
                        ?? throw new ApiException(400, "song_location must be a file sent with tracks/upload_song.");
            var albumId = c.Int("album_id");
            if (albumId != 0 && !Albums.Any(a => a.Id == albumId && a.UserId == me.Id))
                throw new ApiException(400, "This album is not yours.");

            var track = new TrackRec
            {
                Id = Tracks.Max(t => t.Id) + 1, AudioId = NewId(), UserId = me.Id, Title = title,
                Description = c.Str("description") ?? "", Lyrics = c.Str("lyrics") ?? "", Tags = c.Str("tags") ?? "",
                Thumbnail = OwnUpload(c, c.Str("thumbnail"), ImageExtensions) ?? DefaultCover, Audio = audio,
                CategoryId = GenreId(c.Str("category_id")), Price = PriceValue(c.Str("price")),
                Availability = c.Str("privacy") == "1" ? 0 : 1, AgeRestriction = Flag(c.Str("age_restriction")),
                AllowDownloads = Flag(c.Str("allow_downloads")), AlbumId = albumId, Duration = "00:00",
                Size = new FileInfo(Path.Combine(_uploadsDir, Path.GetFileName(audio))).Length, Converted = false, Time = Now
            };
            Tracks.Add(track);
            AddActivity(me, track, "upload");
            return new SubmitTrackObject { AudioId = track.AudioId, SongLocation = c.Url(track.Audio), TrackData = ToSound(track, c) };
        }

        public MessageObject ConvertTrack(Call c)
        {
            OwnTrack(c).Converted = true;
            return new MessageObject { Message = "The track was converted." };
        }

        public EditTrackObject Edit(Call c)
        {
            if (c.Str("is_album") == "1") throw new ApiException(400, "Only tracks can be edited here.");
            var track = OwnTrack(c);
            // Check every sent field before changing anything.
            var title = c.Str("title");
            if (title == "") throw new ApiException(400, "Please enter a title.");
            var thumbnail = c.Str("song-thumbnail") is { Length: > 0 } thumb
                ? OwnUpload(c, thumb, ImageExtensions) ?? throw new ApiException(400, "song-thumbnail must be an image sent with tracks/upload_thumbnail.")
                : track.Thumbnail;
            var category = c.Str("category_id") != null ? GenreId(c.Str("category_id")) : track.CategoryId;
            var price = c.Str("song-price") != null ? PriceValue(c.Str("song-price")) : track.Price;

            track.Title = title ?? track.Title;
            track.Description = c.Str("description") ?? track.Description;
            track.Lyrics = c.Str("lyrics") ?? track.Lyrics;
            track.Tags = c.Str("tags") ?? track.Tags;
            track.Thumbnail = thumbnail;
            track.CategoryId = category;
            track.Price = price;
            if (c.Str("privacy") != null) track.Availability = c.Str("privacy") == "1" ? 0 : 1;
            if (c.Str("age_restriction") != null) track.AgeRestriction = Flag(c.Str("age_restriction"));
            if (c.Str("allow_downloads") != null) track.AllowDownloads = Flag(c.Str("allow_downloads"));
            return new EditTrackObject { Data = ToSound(track, c) };
        }

        public MessageObject ToggleFavourite(Call c)
        {
            var me = c.Me;
            var track = VisibleTrack(c, c.Str("audio_id"));
            var existing = Favourites.FirstOrDefault(f => f.UserId == me.Id && f.TrackId == track.Id);
            if (existing != null)
            {
                Favourites.Remove(existing);
                Activities.RemoveAll(a => a.UserId == me.Id && a.TrackId == track.Id && a.Type == "favourite");
                return new MessageObject { Message = "Removed from your favourites." };
            }
            Favourites.Add(new LinkRec { UserId = me.Id, TrackId = track.Id, Time = Now });
            AddActivity(me, track, "favourite");
            return new MessageObject { Message = "Added to your favourites." };
        }

        /// <summary>
        /// A signed-in user's stream of a track (GET /listen/{userId}/{trackId}/{file}, the audio_location of
        /// that user's answers): records the play, which the recently played lists and the views come from,
        /// and returns the stored path (null for no such track or file). Only a request from the start of
        /// the file counts, and the user's latest play of the same track within a minute (the player
        /// opens the file twice: to play and to cache it) is only moved to now, with no new view.
        /// </summary>
        public string Listen(int userId, int trackId, bool fromStart)
        {
            var user = User(userId);
            var track = Track(trackId);
            if (user == null || track == null || !CanSee(track, user) || Uri.IsWellFormedUriString(track.Audio, UriKind.Absolute)) return null;
            if (fromStart)
            {
                var last = PlaysOf(user).FirstOrDefault();
                if (last != null && last.TrackId == track.Id && Now - last.Time < 60)
                    Plays.Remove(last);
                else
                    track.Views++;
                Plays.Add(new LinkRec { UserId = user.Id, TrackId = track.Id, Time = Now });
            }
            return track.Audio;
        }

        // ------------------------------------------------------------------ playlists and albums

        public PlaylistObject PublicPlaylists(Call c) => new()
        {
            Playlist = Playlists.Where(p => p.Privacy == 0).OrderByDescending(p => p.Time).Skip(c.Offset()).Take(c.Limit())
                .Select(p => ToPlaylist(p, c)).ToList()
        };

        public PlaylistObject UserPlaylists(Call c)
        {
            var user = TargetUser(c);
            return new PlaylistObject
            {
                Playlist = PlaylistsOf(user, c).Skip(c.Offset()).Take(c.Limit()).Select(p => ToPlaylist(p, c)).ToList()
            };
        }

        public PlaylistSongsObject PlaylistSongs(Call c)
        {
            var playlist = Playlists.FirstOrDefault(p => p.Id == c.Int("playlist_id") && CanSee(p, c.Caller))
                           ?? throw new ApiException(404, "This playlist does not exist.");
            return new PlaylistSongsObject { Songs = PlaylistTracks(playlist, c).Select(t => ToSound(t, c)).ToList() };
        }

        public MessageObject AddToPlaylists(Call c)
        {
            var me = c.Me;
            var track = Track(c.Int("id"));
            if (track == null || !CanSee(track, me)) throw new ApiException(404, "This track does not exist.");
            var ids = CommaSeparated(c.Str("playlists"));
            if (ids.Length == 0) throw new ApiException(400, "Please choose a playlist.");
            var playlists = ids.Select(id => Playlists.FirstOrDefault(p => p.Id.ToString() == id && p.UserId == me.Id)
                                             ?? throw new ApiException(404, "Playlist " + id + " is not one of yours.")).ToList();
            foreach (var playlist in playlists.Where(p => !p.Tracks.Contains(track.Id)))
                playlist.Tracks.Add(track.Id);
            return new MessageObject { Message = "Added to " + string.Join(", ", playlists.Select(p => p.Name)) + "." };
        }

        public GetAlbumSongsObject AlbumSongs(Call c)
        {
            var album = Albums.FirstOrDefault(a => a.Id == c.Int("album_id")) ?? throw new ApiException(404, "This album does not exist.");
            return new GetAlbumSongsObject { Songs = Visible(c).Where(t => t.AlbumId == album.Id).OrderBy(t => t.Id).Select(t => ToSound(t, c)).ToList() };
        }

        // ------------------------------------------------------------------ common

        /// <summary>Songs ranked by views (and favourites) decaying with age; albums by the sum of their songs' ranks.</summary>
        public GetTrendingObject Trending(Call c)
        {
            var songs = Visible(c).ToList();
            return new GetTrendingObject
            {
                TopSongs = songs.OrderByDescending(Score).Skip(c.Offset()).Take(c.Limit()).Select(t => ToSound(t, c)).ToList(),
                TopAlbums = Albums.Select(a => (a, score: songs.Where(t => t.AlbumId == a.Id).Sum(Score))).Where(x => x.score > 0)
                    .OrderByDescending(x => x.score).Take(c.Limit()).Select(x => ToAlbum(x.a, c)).ToList()
            };
        }

        public DiscoverObject Discover(Call c)
        {
            var me = c.Caller;
            var liked = me == null ? new HashSet<int>()
                : Favourites.Concat(Plays).Where(l => l.UserId == me.Id).Select(l => Track(l.TrackId)?.CategoryId ?? 0).ToHashSet();
            var recommended = Visible(c).Where(t => t.UserId != me?.Id)
                .OrderByDescending(t => liked.Contains(t.CategoryId)).ThenByDescending(t => t.Views).Take(10);
            return new DiscoverObject
            {
                Randoms = new DiscoverObject.RandomsClass { Recommended = recommended.Select(t => ToSound(t, c)).ToList() },
                RecentlyPlayed = me == null ? null : new DiscoverObject.RecentlyPlayedUnion
                {
                    RecentlyPlayedClass = new DiscoverObject.RecentlyPlayedClass { Data = RecentlyPlayedOf(me, c).Take(10).Select(t => ToSound(t, c)).ToList() }
                },
                NewReleases = new DiscoverObject.NewReleasesUnion
                {
                    NewReleasesClass = new DiscoverObject.NewReleasesClass
                    {
                        Data = new DiscoverObject.NewReleasesData { AnythingArray = Visible(c).OrderByDescending(t => t.Time).Take(10).Select(t => ToSound(t, c)).ToList() }
                    }
                }
            };
        }

        /// <summary>New releases: the last 30 days' tracks, most viewed first; latest music: all tracks, newest first.</summary>
        public GetNewMusicObjectList NewMusic(Call c) => new()
        {
            DataNewMusic = new GetNewMusicObjectList.NewMusicData
            {
                NewReleases = Visible(c).Where(t => t.Time >= Now - 30 * 86400L).OrderByDescending(t => t.Views).Take(20).Select(t => ToSound(t, c)).ToList(),
                LatestMusic = Visible(c).OrderByDescending(t => t.Time).Take(20).Select(t => ToSound(t, c)).ToList()
            }
        };

        /// <summary>
        /// The keyword (case-insensitive) in a song's title, description, tags, artist or album; in an
        /// album's title, description or artist; in an artist's name or username. genres filters songs
        /// by genre ids, price by 1-based positions in the price list; fetch names the parts to fill.
        /// </summary>
        public SearchObject Search(Call c)
        {
            var keyword = c.Str("keyword");
            if (string.IsNullOrEmpty(keyword)) throw new ApiException(400, "Please enter a keyword.");
            bool Has(string text) => text?.Contains(keyword, StringComparison.OrdinalIgnoreCase) == true;
            var fetch = CommaSeparated(c.Str("fetch"));
            bool Wants(string part) => fetch.Length == 0 || fetch.Contains(part);
            var genres = Ids(c.Str("genres"));
            var prices = Ids(c.Str("price")).Where(i => i >= 1 && i <= Prices.Count).Select(i => PriceValue(Prices[i - 1])).ToList();
            var artists = Users.Where(u => Has(u.Name) || Has(u.Username)).Select(u => u.Id).ToHashSet();

            var songs = !Wants("songs") ? new List<TrackRec>() : Visible(c)
                .Where(t => Has(t.Title) || Has(t.Description) || Has(t.Tags) || artists.Contains(t.UserId) || Has(Album(t.AlbumId)?.Title))
                .Where(t => genres.Count == 0 || genres.Contains(t.CategoryId))
                .Where(t => prices.Count == 0 || prices.Contains(t.Price))
                .OrderByDescending(t => t.Views).Skip(c.Offset("songs_offset")).Take(c.Limit("songs_limit")).ToList();
            var albums = !Wants("albums") ? new List<AlbumRec>() : Albums
                .Where(a => Has(a.Title) || Has(a.Description) || artists.Contains(a.UserId))
                .OrderByDescending(a => a.Time).Skip(c.Offset("albums_offset")).Take(c.Limit("albums_limit")).ToList();
            var people = !Wants("artist") ? new List<UserRec>() : Users.Where(u => u.Artist == 1 && artists.Contains(u.Id))
                .OrderBy(u => u.Id).Skip(c.Offset("artists_offset")).Take(20).ToList();
            return new SearchObject
            {
                Data = new SearchObject.SearchData
                {
                    Songs = new SearchObject.SearchSongs { AnythingArray = songs.Select(t => ToSound(t, c)).ToList() },
                    Albums = albums.Select(a => ToAlbum(a, c)).ToList(),
                    Artist = people.Select(u => ToUser(u, c)).ToList()
                }
            };
        }

        /// <summary>A direct link to an audio file becomes a public track of the caller that plays from that link; nothing is fetched.</summary>
        public ImportTrackObject Import(Call c)
        {
            var me = c.Me;
            if (!Uri.TryCreate(c.Str("url"), UriKind.Absolute, out var url) || (url.Scheme != "http" && url.Scheme != "https"))
                throw new ApiException(400, "Please enter a valid http(s) URL.");
            if (!AudioExtensions.Contains(Path.GetExtension(url.AbsolutePath).ToLowerInvariant()))
                throw new ApiException(400, "Only direct links to audio files (" + string.Join(", ", AudioExtensions) + ") can be imported.");
            var title = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(url.AbsolutePath)).Replace('_', ' ').Replace('-', ' ').Trim();
            var track = new TrackRec
            {
                Id = Tracks.Max(t => t.Id) + 1, AudioId = NewId(), UserId = me.Id, Title = title.Length > 0 ? title : "Imported track",
                Description = "Imported from " + url.Host + ".", Lyrics = "", Tags = "", Thumbnail = DefaultCover, Audio = url.AbsoluteUri,
                CategoryId = Genres.First().Id, Duration = "00:00", Time = Now
            };
            Tracks.Add(track);
            AddActivity(me, track, "upload");
            return new ImportTrackObject { Message = "The track was imported.", Data = ToSound(track, c) };
        }

        /// <summary>A plain page for the track link the client opens in the browser (GET /track/{audioId}).</summary>
        public string TrackPage(string audioId)
        {
            var t = Tracks.FirstOrDefault(x => x.AudioId == audioId && x.Availability == 0);
            string E(string s) => System.Net.WebUtility.HtmlEncode(s);
            return t == null
                ? "<html><body><p>This track does not exist.</p></body></html>"
                : $"<html><body><h1>{E(t.Title)}</h1><p>by {E(User(t.UserId).Name)}</p><p>{E(t.Description)}</p>"
                  + $"<p>Price: {(t.Price > 0 ? Options.Value<string>("currency_symbol") + t.Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : "free")}"
                  + " (purchases are not made on this local server)</p></body></html>";
        }

        // ------------------------------------------------------------------ rules shared by the endpoints

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        private static int Flag(string value) => value == "1" ? 1 : 0;
        private static string NewId() => RandomNumberGenerator.GetString(IdChars, 15);
        private static string[] CommaSeparated(string list) => (list ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        private static List<int> Ids(string list) => CommaSeparated(list).Select(s => int.TryParse(s, out var i) ? i : -1).Where(i => i >= 0).ToList();

        private UserRec User(int id) => Users.FirstOrDefault(u => u.Id == id);
        private TrackRec Track(int id) => Tracks.FirstOrDefault(t => t.Id == id);
        private AlbumRec Album(int id) => Albums.FirstOrDefault(a => a.Id == id);
        private GenreRec Genre(int id) => Genres.FirstOrDefault(g => g.Id == id);

        private static bool CanSee(TrackRec t, UserRec me) => t.Availability == 0 || t.UserId == me?.Id;
        private static bool CanSee(PlaylistRec p, UserRec me) => p.Privacy == 0 || p.UserId == me?.Id;
        private IEnumerable<TrackRec> Visible(Call c) => Tracks.Where(t => CanSee(t, c.Caller));

        private double Score(TrackRec t) =>
            (t.Views + 5.0 * Favourites.Count(f => f.TrackId == t.Id) + 1) / Math.Pow(Math.Max(0, Now - t.Time) / 3600.0 + 2, 0.8);

        /// <summary>user_id, or the caller when it is empty; 404 for an unknown user.</summary>
        private UserRec TargetUser(Call c)
        {
            var id = c.Str("user_id");
            if (string.IsNullOrEmpty(id) || id == "0") return c.Me;
            return User(c.Int("user_id", -1)) ?? throw new ApiException(404, "This user does not exist.");
        }

        private IEnumerable<PlaylistRec> PlaylistsOf(UserRec user, Call c) =>
            Playlists.Where(p => p.UserId == user.Id && CanSee(p, c.Caller)).OrderByDescending(p => p.Time);

        private IEnumerable<TrackRec> FavouritesOf(UserRec user, Call c) =>
            Favourites.Where(f => f.UserId == user.Id).OrderByDescending(f => f.Time).Select(f => Track(f.TrackId))
                .Where(t => t != null && CanSee(t, c.Caller));

        /// <summary>The user's plays, latest first (of plays in the same second, the one recorded last).</summary>
        private IEnumerable<LinkRec> PlaysOf(UserRec user) =>
            Plays.Where(p => p.UserId == user.Id).Reverse().OrderByDescending(p => p.Time);

        /// <summary>Each track once, at its latest play.</summary>
        private IEnumerable<TrackRec> RecentlyPlayedOf(UserRec user, Call c) =>
            PlaysOf(user).Select(p => Track(p.TrackId))
                .Where(t => t != null && CanSee(t, c.Caller)).DistinctBy(t => t.Id);

        private IEnumerable<TrackRec> PlaylistTracks(PlaylistRec p, Call c) =>
            p.Tracks.Select(Track).Where(t => t != null && CanSee(t, c.Caller));

        private TrackRec VisibleTrack(Call c, string audioId)
        {
            var track = Tracks.FirstOrDefault(t => t.AudioId == audioId);
            return track != null && CanSee(track, c.Caller) ? track : throw new ApiException(404, "This track does not exist.");
        }

        private TrackRec OwnTrack(Call c)
        {
            var track = VisibleTrack(c, c.Str("audio_id"));
            return track.UserId == c.Me.Id ? track : throw new ApiException(403, "This track is not yours.");
        }

        private int GenreId(string value) =>
            Genres.FirstOrDefault(g => g.Id.ToString() == value)?.Id ?? throw new ApiException(400, "Please choose a genre.");

        /// <summary>The price, which must be one of the site's prices ("" is free).</summary>
        private double PriceValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, ci, out var price)
                && Prices.Any(p => double.Parse(p, ci) == price))
                return price;
            throw new ApiException(400, "Please choose one of the prices.");
        }

        private void AddActivity(UserRec user, TrackRec track, string type) =>
            Activities.Add(new ActivityRec { Id = Activities.Select(a => a.Id).DefaultIfEmpty().Max() + 1, UserId = user.Id, TrackId = track.Id, Type = type, Time = Now });

        /// <summary>Stores the request's file under uploads/ with a new name; returns its stored path.</summary>
        private string SaveUpload(Call c, string[] extensions)
        {
            var me = c.Me;
            var file = c.File ?? throw new ApiException(400, "No file was sent (multipart part \"file\").");
            var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
            if (!extensions.Contains(extension))
                throw new ApiException(400, "Unsupported file type; allowed: " + string.Join(", ", extensions) + ".");
            if (file.Length == 0) throw new ApiException(400, "The file is empty.");
            var name = RandomNumberGenerator.GetHexString(24, lowercase: true) + extension;
            using (var target = File.Create(Path.Combine(_uploadsDir, name)))
                file.CopyTo(target);
            _uploads[name] = me.Id;
            return "uploads/" + name;
        }

        /// <summary>A file the caller uploaded, named by its URL or stored path; null when empty; 400 when not the caller's.</summary>
        private string OwnUpload(Call c, string reference, string[] extensions)
        {
            if (string.IsNullOrEmpty(reference)) return null;
            var path = Uri.TryCreate(reference, UriKind.Absolute, out var url) && url.Scheme.StartsWith("http") ? url.AbsolutePath : reference;
            path = path.TrimStart('/');
            var name = path.StartsWith("uploads/") ? path["uploads/".Length..] : null;
            if (name == null || !_uploads.TryGetValue(name, out var owner) || owner != c.Me.Id || !extensions.Contains(Path.GetExtension(name)))
                throw new ApiException(400, "\"" + reference + "\" is not a file you uploaded.");
            return "uploads/" + name;
        }

        // ------------------------------------------------------------------ answers (the client's classes)

        private static string Ago(long time)
        {
            var s = Math.Max(0, Now - time);
            static string Unit(long n, string unit) => n + " " + unit + (n == 1 ? "" : "s") + " ago";
            return s < 60 ? "just now" : s < 3600 ? Unit(s / 60, "minute") : s < 86400 ? Unit(s / 3600, "hour")
                : s < 30 * 86400 ? Unit(s / 86400, "day") : s < 365 * 86400 ? Unit(s / (30 * 86400), "month") : Unit(s / (365 * 86400), "year");
        }

        private static string Date(long time) => DateTimeOffset.FromUnixTimeSeconds(time).ToString("yyyy/M");

        /// <summary>A user without the list members (those are filled by the profile only); e-mail only for the user themselves.</summary>
        private UserDataObject ToUser(UserRec u, Call c) => new()
        {
            Id = u.Id, Username = u.Username, Email = c.Caller?.Id == u.Id ? u.Email : "", Name = u.Name, NameV = u.Name,
            Gender = u.Gender, GenderText = u.Gender, CountryName = u.CountryName, Language = "english",
            Avatar = c.Url(u.Avatar), OrAvatar = c.Url(u.Avatar), Cover = c.Url(u.Cover), OrCover = c.Url(u.Cover),
            About = u.About, AboutDecoded = u.About, Url = c.BaseUrl + "/" + u.Username, Registered = Date(u.Time),
            Active = 1, LastActive = _tokens.ContainsValue(u.Id) ? Now : u.Time, Artist = u.Artist, Verified = u.Verified,
            Uploads = Tracks.Count(t => t.UserId == u.Id && CanSee(t, c.Caller)),
            IsFollowing = Follows.Any(f => f.FollowerId == c.Caller?.Id && f.FollowingId == u.Id) ? "1" : "0"
        };

        /// <summary>Where the caller plays a stored track: a signed-in caller's own /listen/ URL (see Listen), else the file's.</summary>
        private static string ListenUrl(TrackRec t, Call c) =>
            c.Caller == null || Uri.IsWellFormedUriString(t.Audio, UriKind.Absolute) ? c.Url(t.Audio)
                : c.BaseUrl + "/listen/" + c.Caller.Id + "/" + t.Id + "/" + t.AudioId + Path.GetExtension(t.Audio);

        /// <summary>A track with the caller's own flags: owner, favourite, purchased (only its owner has it), can listen.</summary>
        private SoundDataObject ToSound(TrackRec t, Call c)
        {
            var owner = c.Caller?.Id == t.UserId;
            var url = c.BaseUrl + "/track/" + t.AudioId;
            var tags = CommaSeparated(t.Tags).ToList();
            return new SoundDataObject
            {
                Id = t.Id, AudioId = t.AudioId, UserId = t.UserId, ArtistId = t.UserId, Title = t.Title, Description = t.Description,
                OrgDescription = t.Description, Lyrics = t.Lyrics, Tags = t.Tags, TagsDefault = t.Tags, TagsArray = tags, TagsFiltered = tags,
                Thumbnail = c.Url(t.Thumbnail), ThumbnailOriginal = c.Url(t.Thumbnail),
                AudioLocation = ListenUrl(t, c), AudioLocationOriginal = c.Url(t.Audio), Url = url, SecureUrl = url, Src = "",
                CategoryId = t.CategoryId, CategoryName = Genre(t.CategoryId)?.Name ?? "",
                AlbumId = t.AlbumId, AlbumName = Album(t.AlbumId)?.Title ?? "", Availability = t.Availability,
                AgeRestriction = t.AgeRestriction, AllowDownloads = t.AllowDownloads, DisplayEmbed = 1, Price = t.Price,
                Time = t.Time, TimeFormatted = Ago(t.Time), Registered = Date(t.Time), Duration = t.Duration, DemoDuration = "", DemoTrack = "",
                Size = t.Size, Views = t.Views, CountViews = t.Views, Ffmpeg = t.Converted ? 1 : 0,
                CountFavorite = Favourites.Count(f => f.TrackId == t.Id),
                IsOwner = owner, IsLiked = false, IsDisLiked = false, IsPurchased = owner, CanListen = t.Price == 0 || owner,
                IsFavoriated = Favourites.Any(f => f.TrackId == t.Id && f.UserId == c.Caller?.Id),
                Publisher = ToUser(User(t.UserId), c), SongArray = new Dictionary<string, string>(), Comments = new List<Dictionary<string, string>>()
            };
        }

        private DataAlbumsObject ToAlbum(AlbumRec a, Call c)
        {
            var owner = c.Caller?.Id == a.UserId;
            var publisher = ToUser(User(a.UserId), c);
            return new DataAlbumsObject
            {
                Id = a.Id, AlbumId = a.AlbumId, UserId = a.UserId, Title = a.Title, Description = a.Description, CategoryId = a.CategoryId,
                CategoryName = Genre(a.CategoryId)?.Name ?? "", Thumbnail = c.Url(a.Thumbnail),
                ThumbnailOriginal = c.Url(a.Thumbnail), Time = a.Time, TimeFormatted = Ago(a.Time), Registered = Date(a.Time),
                Price = a.Price, Url = c.BaseUrl + "/album/" + a.AlbumId, CountSongs = Visible(c).Count(t => t.AlbumId == a.Id).ToString(),
                IsOwner = owner, IsPurchased = owner, Publisher = publisher, UserData = publisher
            };
        }

        private PlaylistDataObject ToPlaylist(PlaylistRec p, Call c)
        {
            var songs = PlaylistTracks(p, c).ToList();
            var thumbnail = c.Url(songs.FirstOrDefault()?.Thumbnail ?? DefaultCover);
            return new PlaylistDataObject
            {
                Id = p.Id, Uid = p.Uid, UserId = p.UserId, Name = p.Name, Privacy = p.Privacy, PrivacyText = p.Privacy == 0 ? "Public" : "Private",
                Thumbnail = thumbnail, ThumbnailReady = thumbnail, Time = p.Time, Url = c.BaseUrl + "/playlist/" + p.Uid, Songs = songs.Count,
                IsOwner = c.Caller?.Id == p.UserId,
                Publisher = new PlaylistDataObject.PublisherUnion { PublisherClass = ToUser(User(p.UserId), c) }
            };
        }

        private FeedDataObject ToFeed(ActivityRec a, TrackRec t, Call c)
        {
            var album = Album(t.AlbumId);
            var sound = ToSound(t, c);
            return new FeedDataObject
            {
                AId = a.Id, ActivityText = a.Type == "favourite" ? "added a song to their favourites" : "uploaded a new song",
                ActivityTime = a.Time, ActivityTimeFormatted = Ago(a.Time), AlbumText = sound.AlbumName,
                Album = album == null ? null : ToAlbum(album, c), SId = t.Id, SAudioId = t.AudioId, SName = t.Title,
                SCategory = sound.CategoryName, SDuration = t.Duration, SPrice = t.Price,
                SThumbnail = sound.Thumbnail, STime = t.Time, SUrl = sound.Url, IsSongOwner = sound.IsOwner == true,
                UserData = ToUser(User(a.UserId), c), TrackData = sound
            };
        }

        private GetSoundObject SoundList(IEnumerable<TrackRec> tracks, Call c) => new()
        {
            Data = new GetSoundObject.SoundListData { SoundList = tracks.Select(t => ToSound(t, c)).ToList() }
        };
    }
}
