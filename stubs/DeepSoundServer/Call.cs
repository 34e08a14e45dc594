// Stands in for the music site's API server: one request as the endpoints see it — its form
// fields, its uploaded file, the caller its access_token names, and the request's own
// scheme+host, from which every URL in the answer is built.
namespace DeepSoundServer
{
    /// <summary>A refusal: answered as {"error": Message} with Status.</summary>
    public class ApiException(int status, string message) : Exception(message)
    {
        public int Status { get; } = status;
    }

    public class Call(IFormCollection form, string baseUrl)
    {
        /// <summary>Scheme and host of the request, e.g. http://localhost:5080 (no trailing slash).</summary>
        public string BaseUrl { get; } = baseUrl;

        /// <summary>The signed-in caller, or null for an anonymous request.</summary>
        public UserRec Caller { get; set; }

        /// <summary>The caller, or 401 when there is none.</summary>
        public UserRec Me => Caller ?? throw new ApiException(401, "Please log in first.");

        public IFormFile File => form.Files.GetFile("file");

        /// <summary>The trimmed field, or null when it was not sent.</summary>
        public string Str(string name) => form.TryGetValue(name, out var value) ? value.ToString().Trim() : null;

        public int Int(string name, int fallback = 0) => int.TryParse(Str(name), out var i) ? i : fallback;

        public int Limit(string name = "limit") => Math.Clamp(Int(name, 20), 1, 100);

        public int Offset(string name = "offset") => Math.Max(0, Int(name, 0));

        /// <summary>A stored path (media/…, uploads/…) as an absolute URL of this host; absolute URLs stay as they are.</summary>
        public string Url(string path)
        {
            if (string.IsNullOrEmpty(path) || Uri.IsWellFormedUriString(path, UriKind.Absolute)) return path ?? "";
            return BaseUrl + "/" + path.TrimStart('/');
        }
    }
}
