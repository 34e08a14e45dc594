// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
// InitializeDeepSound says where the server is; Current holds the signed-in user's token.
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Requests;

namespace DeepSoundClient
{
    public static class InitializeDeepSound
    {
        /// <summary>Server address, from DEEPSOUND_SERVER_URL (default http://localhost:5080), no trailing slash.</summary>
        public static string WebsiteUrl { get; private set; } = ReadWebsiteUrl();

        /// <summary>
        /// The first argument stays opaque: it is neither stored, decoded nor checked. The others
        /// are accepted for the callers' sake; only the server address is (re)read here.
        /// </summary>
        public static void Initialize(string tripleDes, string assemblyName, bool webExceptionSecurity, bool apisReportMode)
        {
            WebsiteUrl = ReadWebsiteUrl();
        }

        private static string ReadWebsiteUrl()
        {
            var url = Environment.GetEnvironmentVariable("DEEPSOUND_SERVER_URL");
            if (string.IsNullOrWhiteSpace(url))
                url = "http://localhost:5080";
            return url.Trim().TrimEnd('/');
        }
    }

    public static class Current
    {
        /// <summary>Sent as the access_token field of every request.</summary>
        public static string AccessToken { get; set; }

        /// <summary>POST /api/v1/options → OptionsObject.</summary>
        public static Task<(int, object)> GetOptionsAsync()
        {
            return RequestsAsync.SendAsync<OptionsObject>("options", null);
        }
    }
}
