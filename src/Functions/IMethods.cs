/*
 * Shared helpers of the program: error reporting, text and colour conversion, the local cache of
 * images and songs (one folder under the user's local application data), the reachability check of
 * the server, the time-ago text and the language switch. Every member is a plain static so that
 * `using static IMethods` imports it as a bare name; IMethodsExtensions below offers the same calls
 * as extension methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DeepSoundClient;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Forms;
using DeepSoundDesktop.Language;
using MaterialDesignThemes.Wpf;

namespace DeepSoundDesktop.Functions
{
    public static class IMethods
    {
        #region Folders

        /// <summary>
        ///     The program's one folder: LocalApplicationData/ApplicationName. The cache and the
        ///     database live below it.
        /// </summary>
        internal static readonly string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppSettings.ApplicationName);

        private static readonly string CacheFolder = Path.Combine(AppFolder, "Cache");

        /// <summary>
        ///     Folder of the cached songs, ending with a directory separator (AudioPlayer appends the
        ///     file name).
        /// </summary>
        public static string CacheAudioFolder { get; } = Path.Combine(CacheFolder, "Sounds") + Path.DirectorySeparatorChar;

        private static readonly string[] ImageFolders = { "Songs", "Users", "Playlists", "Albums", "Genres" };

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static void CreateCachedFolders()
        {
            try
            {
                Directory.CreateDirectory(CacheAudioFolder);
                foreach (var folder in ImageFolders)
                    Directory.CreateDirectory(Path.Combine(CacheFolder, folder));
            }
            catch (Exception exception)
            {
                DisplayReportResultTrack(exception);
            }
        }

        #endregion

        #region Reports

        public static void DisplayReportResultTrack(Exception exception)
        {
            if (exception == null) return;
            Debug.WriteLine(exception);
            Console.WriteLine(exception);
        }

        public static void DisplayReportResultTrack(string message)
        {
            if (string.IsNullOrEmpty(message)) return;
            Debug.WriteLine(message);
            Console.WriteLine(message);
        }

        /// <summary>
        ///     Shows the server's error text (ErrorObject.Error) in a message box on the UI thread.
        /// </summary>
        public static void DisplayAndHudErrorResult(MainWindow main, object respond)
        {
            try
            {
                var text = respond is ErrorObject error ? error.Error : respond?.ToString();
                if (string.IsNullOrEmpty(text)) return;

                var dispatcher = main?.Dispatcher ?? Application.Current?.Dispatcher;
                if (dispatcher == null)
                {
                    DisplayReportResultTrack(text);
                    return;
                }

                dispatcher.Invoke(() =>
                {
                    if (main != null && main.IsLoaded)
                        MessageBox.Show(main, text);
                    else
                        MessageBox.Show(text);
                });
            }
            catch (Exception exception)
            {
                DisplayReportResultTrack(exception);
            }
        }

        #endregion

        #region Text And Colors

        public static string HtmlDecodestring(string text)
        {
            return string.IsNullOrEmpty(text) ? text : WebUtility.HtmlDecode(text);
        }

        /// <summary>
        ///     "#e32636" to a Color.
        /// </summary>
        public static Color ConvertStringToColor(string hexColor)
        {
            return (Color)ColorConverter.ConvertFromString(hexColor);
        }

        public static class Time
        {
            /// <summary>
            ///     How long ago a unix time (seconds) was, in the words of the Lbl_* resources.
            /// </summary>
            public static string TimeAgo(long unixTime)
            {
                var seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unixTime;
                if (seconds < 60) return LocalResource.Lbl_justNow;

                var minutes = seconds / 60;
                if (minutes < 2) return LocalResource.Lbl_about_minute;
                if (minutes < 60) return minutes + " " + LocalResource.Lbl_minutes;

                var hours = minutes / 60;
                if (hours < 2) return LocalResource.Lbl_about_hour;
                if (hours < 24) return hours + " " + LocalResource.Lbl_hours;

                var days = hours / 24;
                if (days < 2) return LocalResource.Lbl_yesterday;
                if (days < 30) return days + " " + LocalResource.Lbl_days;

                var months = days / 30;
                if (months < 2) return LocalResource.Lbl_about_month;
                if (days < 365) return months + " " + LocalResource.Lbl_month;

                var years = days / 365;
                return years < 2 ? LocalResource.Lbl_about_year : years + " " + LocalResource.Lbl_year;
            }
        }

        #endregion

        #region Cache

        private static string CachedFilePath(string folder, string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;

            var extension = Path.GetExtension(uri.AbsolutePath);
            if (extension.Length > 5) extension = "";
            var name = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))) + extension;
            return Path.Combine(CacheFolder, folder ?? "", name);
        }

        /// <summary>
        ///     The cached copy of an image when there is one, else the image at its URL; null for no URL.
        ///     Callable from any thread: an image loaded from its URL is made on the UI thread.
        /// </summary>
        public static BitmapImage GetImageFromCache(string folder, string url)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url)) return null;

                var path = CachedFilePath(folder, url);
                if (path != null && File.Exists(path))
                {
                    try
                    {
                        var cached = new BitmapImage();
                        cached.BeginInit();
                        cached.CacheOption = BitmapCacheOption.OnLoad;
                        cached.UriSource = new Uri(path, UriKind.Absolute);
                        cached.EndInit();
                        cached.Freeze();
                        return cached;
                    }
                    catch (Exception exception)
                    {
                        // A cache file that cannot be read: use the URL.
                        DisplayReportResultTrack(exception);
                    }
                }

                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;

                BitmapImage image = null;
                RunOnUiThread(() =>
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = uri;
                    image.EndInit();
                    if (image.CanFreeze) image.Freeze();
                });
                return image;
            }
            catch (Exception exception)
            {
                DisplayReportResultTrack(exception);
                return null;
            }
        }

        /// <summary>
        ///     Downloads into the cache, in the background, the files of these URLs not cached yet.
        /// </summary>
        public static void SaveToLocal(string folder, List<string> urls)
        {
            if (urls == null || urls.Count == 0) return;

            var list = urls.Where(url => !string.IsNullOrWhiteSpace(url)).Distinct().ToList();
            Task.Run(async () =>
            {
                foreach (var url in list)
                {
                    try
                    {
                        var path = CachedFilePath(folder, url);
                        if (path == null || File.Exists(path) || !url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) continue;

                        var bytes = await Http.GetByteArrayAsync(url).ConfigureAwait(false);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        await File.WriteAllBytesAsync(path, bytes).ConfigureAwait(false);
                    }
                    catch (Exception exception)
                    {
                        DisplayReportResultTrack(exception);
                    }
                }
            });
        }

        /// <summary>
        ///     The cached copy of a song when a finished one is there, else the URL. AudioPlayer.SaveCache
        ///     writes WAV data under the URL's file name (e.g. song.mp3); Media Foundation picks its
        ///     reader by the file extension, so such a file is first renamed to song.mp3.wav.
        /// </summary>
        public static string GetSoundFromCache(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url)) return url;

                var path = CacheAudioFolder + url.Split('/').LastOrDefault();
                var wavPath = path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) ? path : path + ".wav";
                if (wavPath != path && !IsFinishedWave(wavPath) && IsFinishedWave(path))
                    File.Move(path, wavPath, true);
                return IsFinishedWave(wavPath) ? wavPath : url;
            }
            catch (Exception exception)
            {
                DisplayReportResultTrack(exception);
                return url;
            }
        }

        /// <summary>
        ///     A RIFF/WAVE file whose writer is done: WaveFileWriter fills in the RIFF size (file length
        ///     - 8) only when it closes the file, so a song still being cached is not played cut short.
        /// </summary>
        private static bool IsFinishedWave(string path)
        {
            if (!File.Exists(path)) return false;

            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var header = new byte[12];
            return stream.Read(header, 0, 12) == 12 && Encoding.ASCII.GetString(header, 0, 4) == "RIFF"
                   && Encoding.ASCII.GetString(header, 8, 4) == "WAVE" && BitConverter.ToUInt32(header, 4) == stream.Length - 8;
        }

        #endregion

        #region Connection

        /// <summary>
        ///     True when the server at InitializeDeepSound.WebsiteUrl accepts a connection within a
        ///     short time.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                if (!Uri.TryCreate(InitializeDeepSound.WebsiteUrl, UriKind.Absolute, out var uri)) return false;

                using var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                var connect = socket.ConnectAsync(new DnsEndPoint(uri.Host, uri.Port));
                return connect.Wait(TimeSpan.FromMilliseconds(1500)) && socket.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Controls

        /// <summary>
        ///     Play/Pause button of UC_Album and UC_Playlist: shows the other state.
        /// </summary>
        public static void SetPlayedButton(Button button)
        {
            if (button == null) return;
            button.Content = Equals(button.Content, LocalResource.btn_Pause) ? LocalResource.btn_Play : LocalResource.btn_Pause;
        }

        /// <summary>
        ///     The shuffle icon's other state: Shuffle (on) and ShuffleDisabled (off).
        /// </summary>
        public static PackIconKind SetPackIcon(PackIcon pack)
        {
            return pack != null && pack.Kind == PackIconKind.Shuffle ? PackIconKind.ShuffleDisabled : PackIconKind.Shuffle;
        }

        #endregion

        #region Threads

        /// <summary>
        ///     Runs the action on the UI thread: at once when called there (or when there is no
        ///     application), else through its dispatcher.
        /// </summary>
        public static void RunOnUiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        #endregion

        #region Language

        /// <summary>
        ///     Sets the language of LocalResource and the culture of the UI thread (and of new
        ///     threads). Takes a culture name ("ar", "en-US") or an English language name ("Arabic").
        /// </summary>
        public static void ChangeLanguage(string language)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(language)) return;

                CultureInfo culture;
                try
                {
                    culture = CultureInfo.GetCultureInfo(language);
                }
                catch (CultureNotFoundException)
                {
                    // "Arabic" → ar, "ar-XX" → ar
                    culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                        .FirstOrDefault(c => c.EnglishName.Equals(language, StringComparison.OrdinalIgnoreCase) ||
                                             c.Name.Equals(language.Split('-')[0], StringComparison.OrdinalIgnoreCase));
                    if (culture == null) throw;
                }

                LocalResource.Culture = culture;
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;

                RunOnUiThread(() =>
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                });
            }
            catch (Exception exception)
            {
                DisplayReportResultTrack(exception);
            }
        }

        #endregion
    }

    /// <summary>
    ///     The IMethods calls the code also writes as extension methods (e.g.
    ///     exception.DisplayReportResultTrack()); `using static IMethods` never imports an extension
    ///     method as a bare name, so these forward to the plain statics.
    /// </summary>
    public static class IMethodsExtensions
    {
        public static void DisplayReportResultTrack(this Exception exception)
        {
            IMethods.DisplayReportResultTrack(exception);
        }

        public static string HtmlDecodestring(this string text)
        {
            return IMethods.HtmlDecodestring(text);
        }

        public static void SetPlayedButton(this Button button)
        {
            IMethods.SetPlayedButton(button);
        }
    }
}
