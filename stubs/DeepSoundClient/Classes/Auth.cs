// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
// Results of the sign-in requests.
using DeepSoundClient.Classes.Global;
using Newtonsoft.Json;

namespace DeepSoundClient.Classes.Auth
{
    public class LoginObject
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("data")] public UserDataObject Data { get; set; }
    }

    public class RegisterObject
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("data")] public UserDataObject Data { get; set; }
    }
}
