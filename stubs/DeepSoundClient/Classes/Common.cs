// Stands in for the client library the program calls (DeepSoundClient.*), which is served nowhere.
// Results of the common requests: site options, discover, trending, new music, search, prices.
using DeepSoundClient.Classes.Albums;
using DeepSoundClient.Classes.Global;
using Newtonsoft.Json;

namespace DeepSoundClient.Classes.Common
{
    /// <summary>Site options; every option is a string, the two category maps are id → name.</summary>
    public class OptionsObject
    {
        [JsonProperty("data")] public Data DataOptions { get; set; }

        public class Data
        {
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("ajax_url")] public string AjaxUrl { get; set; }
            [JsonProperty("amazone_s3_key")] public string AmazoneS3Key { get; set; }
            [JsonProperty("amazone_s3_s_key")] public string AmazoneS3SKey { get; set; }
            [JsonProperty("apps_api_key")] public string AppsApiKey { get; set; }
            [JsonProperty("audio_statics")] public string AudioStatics { get; set; }
            [JsonProperty("auto_friend_users")] public string AutoFriendUsers { get; set; }
            [JsonProperty("censored_words")] public string CensoredWords { get; set; }
            [JsonProperty("commission")] public string Commission { get; set; }
            [JsonProperty("convert_speed")] public string ConvertSpeed { get; set; }
            [JsonProperty("currency")] public string Currency { get; set; }
            [JsonProperty("currency_symbol")] public string CurrencySymbol { get; set; }
            [JsonProperty("delete_account")] public string DeleteAccount { get; set; }
            [JsonProperty("description")] public string Description { get; set; }
            [JsonProperty("email")] public string Email { get; set; }
            [JsonProperty("facebook_app_key")] public string FacebookAppKey { get; set; }
            [JsonProperty("facebook_url")] public string FacebookUrl { get; set; }
            [JsonProperty("fb_login")] public string FbLogin { get; set; }
            [JsonProperty("ffmpeg_binary_file")] public string FfmpegBinaryFile { get; set; }
            [JsonProperty("ffmpeg_system")] public string FfmpegSystem { get; set; }
            [JsonProperty("ftp_endpoint")] public string FtpEndpoint { get; set; }
            [JsonProperty("ftp_host")] public string FtpHost { get; set; }
            [JsonProperty("ftp_password")] public string FtpPassword { get; set; }
            [JsonProperty("ftp_path")] public string FtpPath { get; set; }
            [JsonProperty("ftp_port")] public string FtpPort { get; set; }
            [JsonProperty("ftp_upload")] public string FtpUpload { get; set; }
            [JsonProperty("ftp_username")] public string FtpUsername { get; set; }
            [JsonProperty("go_pro")] public string GoPro { get; set; }
            [JsonProperty("google")] public string Google { get; set; }
            [JsonProperty("google_app_key")] public string GoogleAppKey { get; set; }
            [JsonProperty("google_url")] public string GoogleUrl { get; set; }
            [JsonProperty("is_ok")] public string IsOk { get; set; }
            [JsonProperty("keyword")] public string Keyword { get; set; }
            [JsonProperty("language")] public string Language { get; set; }
            [JsonProperty("last_admin_collection")] public string LastAdminCollection { get; set; }
            [JsonProperty("last_backup")] public string LastBackup { get; set; }
            [JsonProperty("last_created_sitemap")] public string LastCreatedSitemap { get; set; }
            [JsonProperty("maintenance_mode")] public string MaintenanceMode { get; set; }
            [JsonProperty("max_upload")] public string MaxUpload { get; set; }
            [JsonProperty("night_mode")] public string NightMode { get; set; }
            [JsonProperty("paypal_id")] public string PaypalId { get; set; }
            [JsonProperty("paypal_mode")] public string PaypalMode { get; set; }
            [JsonProperty("paypal_secret")] public string PaypalSecret { get; set; }
            [JsonProperty("plus_login")] public string PlusLogin { get; set; }
            [JsonProperty("pro_price")] public string ProPrice { get; set; }
            [JsonProperty("pro_upload_limit")] public string ProUploadLimit { get; set; }
            [JsonProperty("recaptcha")] public string Recaptcha { get; set; }
            [JsonProperty("recaptcha_key")] public string RecaptchaKey { get; set; }
            [JsonProperty("region")] public string Region { get; set; }
            [JsonProperty("s3_bucket_name")] public string S3BucketName { get; set; }
            [JsonProperty("s3_upload")] public string S3Upload { get; set; }
            [JsonProperty("script_version")] public string ScriptVersion { get; set; }
            [JsonProperty("server_key")] public string ServerKey { get; set; }
            [JsonProperty("site_url")] public string SiteUrl { get; set; }
            [JsonProperty("smtp_encryption")] public string SmtpEncryption { get; set; }
            [JsonProperty("smtp_host")] public string SmtpHost { get; set; }
            [JsonProperty("smtp_or_mail")] public string SmtpOrMail { get; set; }
            [JsonProperty("smtp_password")] public string SmtpPassword { get; set; }
            [JsonProperty("smtp_port")] public string SmtpPort { get; set; }
            [JsonProperty("smtp_username")] public string SmtpUsername { get; set; }
            [JsonProperty("theme")] public string Theme { get; set; }
            [JsonProperty("theme_url")] public string ThemeUrl { get; set; }
            [JsonProperty("title")] public string Title { get; set; }
            [JsonProperty("tw_login")] public string TwLogin { get; set; }
            [JsonProperty("twitter_app_id")] public string TwitterAppId { get; set; }
            [JsonProperty("twitter_app_key")] public string TwitterAppKey { get; set; }
            [JsonProperty("twitter_url")] public string TwitterUrl { get; set; }
            [JsonProperty("user_ads")] public string UserAds { get; set; }
            [JsonProperty("user_max_upload")] public string UserMaxUpload { get; set; }
            [JsonProperty("user_registration")] public string UserRegistration { get; set; }
            [JsonProperty("user_statics")] public string UserStatics { get; set; }
            [JsonProperty("validation")] public string Validation { get; set; }
            [JsonProperty("verification_badge")] public string VerificationBadge { get; set; }
            [JsonProperty("waves_color")] public string WavesColor { get; set; }
            [JsonProperty("wowonder_app_id")] public string WowonderAppId { get; set; }
            [JsonProperty("wowonder_app_key")] public string WowonderAppKey { get; set; }
            [JsonProperty("wowonder_domain_uri")] public string WowonderDomainUri { get; set; }
            [JsonProperty("wowonder_img")] public string WowonderImg { get; set; }
            [JsonProperty("wowonder_login")] public string WowonderLogin { get; set; }
        }
    }

    /// <summary>
    /// Discover page. RecentlyPlayed and NewReleases are nullable structs wrapping one object each;
    /// in JSON they are that object (or null).
    /// </summary>
    public class DiscoverObject
    {
        [JsonProperty("randoms")] public RandomsClass Randoms { get; set; }
        [JsonProperty("recently_played")] public RecentlyPlayedUnion? RecentlyPlayed { get; set; }
        [JsonProperty("new_releases")] public NewReleasesUnion? NewReleases { get; set; }

        public class RandomsClass
        {
            [JsonProperty("recommended")] public List<SoundDataObject> Recommended { get; set; }
        }

        public class RecentlyPlayedClass
        {
            [JsonProperty("data")] public List<SoundDataObject> Data { get; set; }
        }

        public class NewReleasesClass
        {
            [JsonProperty("data")] public NewReleasesData Data { get; set; }
        }

        public class NewReleasesData
        {
            [JsonProperty("anything_array")] public List<SoundDataObject> AnythingArray { get; set; }
        }

        [JsonConverter(typeof(RecentlyPlayedConverter))]
        public struct RecentlyPlayedUnion
        {
            public RecentlyPlayedClass RecentlyPlayedClass { get; set; }
        }

        [JsonConverter(typeof(NewReleasesConverter))]
        public struct NewReleasesUnion
        {
            public NewReleasesClass NewReleasesClass { get; set; }
        }

        public class RecentlyPlayedConverter : WrapperJsonConverter<RecentlyPlayedUnion, RecentlyPlayedClass>
        {
            protected override RecentlyPlayedUnion Wrap(RecentlyPlayedClass inner) => new RecentlyPlayedUnion { RecentlyPlayedClass = inner };
            protected override RecentlyPlayedClass Unwrap(RecentlyPlayedUnion wrapper) => wrapper.RecentlyPlayedClass;
        }

        public class NewReleasesConverter : WrapperJsonConverter<NewReleasesUnion, NewReleasesClass>
        {
            protected override NewReleasesUnion Wrap(NewReleasesClass inner) => new NewReleasesUnion { NewReleasesClass = inner };
            protected override NewReleasesClass Unwrap(NewReleasesUnion wrapper) => wrapper.NewReleasesClass;
        }
    }

    public class GetTrendingObject
    {
        [JsonProperty("top_songs")] public List<SoundDataObject> TopSongs { get; set; }
        [JsonProperty("top_albums")] public List<DataAlbumsObject> TopAlbums { get; set; }
    }

    public class GetNewMusicObjectList
    {
        [JsonProperty("data")] public NewMusicData DataNewMusic { get; set; }

        public class NewMusicData
        {
            [JsonProperty("new_releases")] public List<SoundDataObject> NewReleases { get; set; }
            [JsonProperty("latest_music")] public List<SoundDataObject> LatestMusic { get; set; }
        }
    }

    /// <summary>Search result. Songs come either as a list (AnythingArray) or as a map (NewReleasesDataList).</summary>
    public class SearchObject
    {
        [JsonProperty("data")] public SearchData Data { get; set; }

        public class SearchData
        {
            [JsonProperty("songs")] public SearchSongs Songs { get; set; }
            [JsonProperty("albums")] public List<DataAlbumsObject> Albums { get; set; }
            [JsonProperty("artist")] public List<UserDataObject> Artist { get; set; }
        }

        public class SearchSongs
        {
            [JsonProperty("anything_array")] public List<SoundDataObject> AnythingArray { get; set; }
            [JsonProperty("new_releases_data_list")] public Dictionary<string, SoundDataObject> NewReleasesDataList { get; set; }
        }
    }

    /// <summary>One price a track may be sold at, as text ("0.00" is free).</summary>
    public class DataPrice
    {
        [JsonProperty("price")] public string Price { get; set; }
    }

    public class PricesObject
    {
        [JsonProperty("data")] public List<DataPrice> Data { get; set; }
    }
}
