// Stands in for the music site's API server, which cannot be had: answers the client library's
// requests (POST /api/v1/{endpoint}, form fields, access_token; see the PROTOCOL comment of
// stubs/DeepSoundClient/Requests/RequestsAsync.cs) from the in-memory store of Store.cs, and serves
// the seed's media (/media/...) and received files (/uploads/...), also as a signed-in user's
// stream of a track (/listen/..., which records the play).
// Start: dotnet run --project stubs/DeepSoundServer  (listens on http://localhost:5080; --urls changes it)
using System.Text;
using DeepSoundClient.Classes.Global;
using DeepSoundServer;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Limits.MaxRequestBodySize = Store.MaxUpload);
builder.Services.Configure<FormOptions>(form => form.MultipartBodyLengthLimit = Store.MaxUpload);
var app = builder.Build();

var uploadsDir = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "uploads")).FullName;
var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"), uploadsDir);

app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "media")), RequestPath = "/media" });
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(uploadsDir), RequestPath = "/uploads" });

// Who may call: None ignores access_token; Optional answers per caller when a valid token is sent
// (401 for a wrong one); User needs a valid token (401 otherwise).
// Optional: a stored login whose token this server no longer knows gets 401 here, which signs the client out.
Post("options", Caller.Optional, store.SiteOptions);
Post("auth/login", Caller.None, store.Login);
Post("auth/register", Caller.None, store.Register);
Post("auth/logout", Caller.User, store.Logout);
Post("user/feed", Caller.User, store.Feed);
Post("user/artists", Caller.Optional, store.Artists);
Post("user/genres", Caller.Optional, store.GenreList);
Post("user/recently_played", Caller.User, store.RecentlyPlayed);
Post("user/favorites", Caller.User, store.Favorites);
Post("user/profile", Caller.Optional, store.Profile);
Post("user/follow", Caller.User, store.Follow);
Post("tracks/by_genre", Caller.Optional, store.TracksByGenre);
Post("tracks/upload_thumbnail", Caller.User, store.UploadThumbnail);
Post("tracks/upload_song", Caller.User, store.UploadSong);
Post("tracks/submit", Caller.User, store.Submit);
Post("tracks/convert", Caller.User, store.ConvertTrack);
Post("tracks/edit", Caller.User, store.Edit);
Post("tracks/favorite", Caller.User, store.ToggleFavourite);
Post("playlist/public", Caller.Optional, store.PublicPlaylists);
Post("playlist/user", Caller.Optional, store.UserPlaylists);
Post("playlist/songs", Caller.Optional, store.PlaylistSongs);
Post("playlist/add_song", Caller.User, store.AddToPlaylists);
Post("common/trending", Caller.Optional, store.Trending);
Post("common/discover", Caller.Optional, store.Discover);
Post("common/new_music", Caller.Optional, store.NewMusic);
Post("common/search", Caller.Optional, store.Search);
Post("common/import", Caller.User, store.Import);
Post("common/prices", Caller.None, _ => store.PriceList());
Post("albums/songs", Caller.Optional, store.AlbumSongs);

// The pages the client opens in the browser: a track (AudioPlayer.GetCurrentSongUri) and password reset (LoginForm).
app.MapGet("/track/{audioId}", (string audioId) =>
{
    lock (store) return Results.Content(store.TrackPage(audioId), "text/html", Encoding.UTF8);
});

// A signed-in user's stream of a track (the audio_location of that user's answers), counted as a play
// (Store.Listen); byte ranges are served as for the static files.
var contentTypes = new FileExtensionContentTypeProvider();
app.MapGet("/listen/{userId:int}/{trackId:int}/{file}", (HttpContext http, int userId, int trackId, string file) =>
{
    var range = http.Request.Headers.Range.ToString();
    string path;
    lock (store) path = store.Listen(userId, trackId, range.Length == 0 || range.StartsWith("bytes=0-"));
    var full = path == null ? null : Path.Combine(AppContext.BaseDirectory, path);
    if (full == null || !File.Exists(full)) return Results.NotFound();
    return Results.File(full, contentTypes.TryGetContentType(full, out var type) ? type : "application/octet-stream",
        enableRangeProcessing: true);
});

app.MapGet("/forgot-password", () => Results.Content(
    "<html><body><p>This local server cannot reset passwords: register a new account, or use the demo accounts of its README.</p></body></html>",
    "text/html", Encoding.UTF8));

app.Run();

Call NewCall(HttpContext http, IFormCollection form) => new(form, http.Request.Scheme + "://" + http.Request.Host);

IResult Json(object result, int status) => Results.Text(JsonConvert.SerializeObject(result), "application/json", Encoding.UTF8, status);

void Post(string endpoint, Caller who, Func<Call, object> answer) => app.MapPost("/api/v1/" + endpoint, async (HttpContext http) =>
{
    try
    {
        var call = NewCall(http, http.Request.HasFormContentType ? await http.Request.ReadFormAsync() : FormCollection.Empty);
        lock (store)
        {
            if (who != Caller.None) call.Caller = store.Authenticate(call.Str("access_token"), who == Caller.User);
            return Json(answer(call), 200);
        }
    }
    catch (ApiException e)
    {
        return Json(new ErrorObject { Error = e.Message }, e.Status);
    }
    catch (BadHttpRequestException e)
    {
        return Json(new ErrorObject { Error = e.Message }, e.StatusCode);
    }
    catch (InvalidDataException e)
    {
        return Json(new ErrorObject { Error = e.Message }, 400);
    }
});

enum Caller { None, Optional, User }
