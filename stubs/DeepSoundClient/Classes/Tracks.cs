// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
// Results of the track requests: tracks of a genre, uploads, submit, edit, import.
using DeepSoundClient.Classes.Global;
using Newtonsoft.Json;

namespace DeepSoundClient.Classes.Tracks
{
    /// <summary>Tracks of a genre, either as a list (AnythingArray) or as a map (SoundList).</summary>
    public class GetTracksByGenresObject
    {
        [JsonProperty("tracks")] public TracksClass Tracks { get; set; }

        public class TracksClass
        {
            [JsonProperty("data")] public TracksData Data { get; set; }
        }

        public class TracksData
        {
            [JsonProperty("anything_array")] public List<SoundDataObject> AnythingArray { get; set; }
            [JsonProperty("sound_list")] public Dictionary<string, SoundDataObject> SoundList { get; set; }
        }
    }

    /// <summary>Server-side reference of an uploaded cover image, passed on as "thumbnail" / "song-thumbnail".</summary>
    public class UploadThumbnailObject
    {
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
    }

    /// <summary>An uploaded audio file: its name, and where the server keeps it (passed on as song_location).</summary>
    public class UploadSongObject
    {
        [JsonProperty("file_name")] public string FileName { get; set; }
        [JsonProperty("file_path")] public string FilePath { get; set; }
    }

    public class SubmitTrackObject
    {
        [JsonProperty("audio_id")] public string AudioId { get; set; }
        [JsonProperty("song_location")] public string SongLocation { get; set; }
        [JsonProperty("track_data")] public SoundDataObject TrackData { get; set; }
    }

    /// <summary>The edited track.</summary>
    public class EditTrackObject
    {
        [JsonProperty("data")] public SoundDataObject Data { get; set; }
    }

    /// <summary>An imported track; Message tells e.g. that the track will be "converted to mp3 soon".</summary>
    public class ImportTrackObject
    {
        [JsonProperty("message")] public string Message { get; set; }
        [JsonProperty("data")] public SoundDataObject Data { get; set; }
    }
}
