/*
 * Plays a queue of songs for the main window through NAudio. A MediaFoundationReader decodes the
 * current track, a WaveOutEvent plays it, and a one-second DispatcherTimer moves the window's
 * progress slider and time text. The Initialize methods load a general list, a playlist or an
 * album, pick an index and pass that track's AudioLocation to OutputInitializer. OutputInitializer
 * disposes the previous reader and output, builds new ones and can start playback. TrackType
 * remembers which list is loaded, so a repeat call with the same key only appends unseen tracks
 * and then toggles play/pause or jumps to another index. Next, previous, shuffle and the automatic
 * advance at the end of a track all move CurrentTrackIndex and reload through OutputInitializer;
 * unbought paid tracks are paused and rewound at ten seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using DeepSoundClient;
using DeepSoundClient.Classes.Auth;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using MaterialDesignThemes.Wpf;
using NAudio.MediaFoundation;
using NAudio.Wave;
using Newtonsoft.Json;
using Application = System.Windows.Application;

namespace DeepSoundDesktop.Functions
{
    /// <summary>
    /// Holds one reader/output pair at a time. Most methods catch their own exceptions and pass
    /// them to IMethods.DisplayReportResultTrack, so callers see no exception from them.
    /// </summary>
    public class AudioPlayer
    {
        #region Variables

        private readonly Forms.MainWindow MainContext;

        /// <summary>
        /// Its Tick handler updates the position display and enforces the ten-second limit on
        /// unbought paid tracks; TogglePlayPause starts and stops it together with playback.
        /// </summary>
        private readonly DispatcherTimer PlayTimer;

        /// <summary>
        /// Replaced on every OutputInitializer call and set to null by Dispose. Its CurrentTime is
        /// the playback position read by the timer, by seeking and by the end-of-track check.
        /// </summary>
        private MediaFoundationReader AudioFileReader;

        /// <summary>
        /// Initialized from AudioFileReader and rebuilt for each track; its PlaybackState decides
        /// whether TogglePlayPause pauses or plays.
        /// </summary>
        private WaveOutEvent Output;

        /// <summary>
        /// When true, NextSong and PreviousSong keep the same index, so the current track reloads
        /// from the start.
        /// </summary>
        public bool isRepeat;
        private static int CurrentTrackIndex { get; set; }//static to make same value on all instances of the class
        /// <summary>
        /// The queue being played; after ShuffleList it is a shuffled copy and no longer the
        /// caller's collection.
        /// </summary>
        private ObservableCollection<SongDataClass> TrackList { get; set; }
        private bool Shuffled { get; set; }
        /// <summary>
        /// The order that ShuffleList restores; the Initialize methods point it at the same
        /// collection as TrackList.
        /// </summary>
        private ObservableCollection<SongDataClass> BackupList { get; set; }
        private SoundDataObject CurrentTrack;
        /// <summary>
        /// Reads Output directly, so Output must have been created by a loaded track; SetAudioMute
        /// makes this false.
        /// </summary>
        public bool HasAudio => Output.Volume > 0;
        public bool isPlaying => Output.PlaybackState.Equals(PlaybackState.Playing);

        /// <summary>
        ///     TrackType sist to know witch type is it to skip initializelist if the same list was set
        /// </summary>
        private string TrackType = "";

        /// <summary>
        /// InitializePlaylist sets this and InitializeAlbum sets PlayingAlbumId, each clearing the
        /// other. InitializeTracks clears both, so after any Initialize call that runs to its end
        /// at most one of them is non-empty.
        /// </summary>
        public string PlayingPlaylistId = "";
        public string PlayingAlbumId = "";

        #endregion

        public AudioPlayer(Forms.MainWindow main)
        {
            MainContext = main;

            TrackList = new ObservableCollection<SongDataClass>();

            // One-second ticks refresh the position text and slider once per second while playing.
            PlayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            PlayTimer.Tick += PlayTimer_Tick;
        }

        #region No-preview mode

        /// <summary>
        ///     Track duration changed refresh
        /// </summary>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The limit applies only with a non-zero price and with both IsOwner and
                // IsPurchased present and false. Example: Price 2, IsOwner false, IsPurchased null
                // gives false, so no limit.
                var nonPurchased = CurrentTrack != null && CurrentTrack.Price != 0 && (CurrentTrack.IsOwner != null && !CurrentTrack.IsOwner.Value)
                                   && (CurrentTrack.IsPurchased != null && !CurrentTrack.IsPurchased.Value);
                // CheckPopOut returns true only after it has already paused and rewound. Stopping
                // the timer keeps the popup from showing again on every tick until playback is
                // toggled back on.
                if (nonPurchased && CheckPopOut())
                {
                    PlayTimer.Stop();
                    return;
                }

                // While paused or stopped the display keeps its last value.
                if (Output != null && Output.PlaybackState != PlaybackState.Playing) return;
                if (AudioFileReader == null) return;

                // Position zero resets the display to "00:00" and 0 directly, without formatting.
                if (AudioFileReader?.CurrentTime.TotalSeconds == 0)
                {
                    MainContext.ProgressCurrentDuration.Text = @"00:00";
                    MainContext.SliderSongProgress.Value = 0;
                }
                else
                {
                    MainContext.ProgressCurrentDuration.Text = MusicUtils.SecondsToTimer(AudioFileReader.CurrentTime.TotalSeconds);
                    // The slider works in seconds, matching the Maximum that OutputInitializer
                    // sets from GetLengthInSeconds.
                    MainContext.SliderSongProgress.Value = AudioFileReader.CurrentTime.TotalSeconds;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private bool CheckPopOut()
        {
            try
            {
                // Below ten seconds nothing happens; at 9.5 s this returns false and playback
                // continues.
                if (AudioFileReader.CurrentTime.TotalSeconds < 10) return false;
                // Pausing before rewinding means the next Play starts from zero.
                Pause();
                AudioFileReader.CurrentTime = TimeSpan.Zero;
                MainContext.ProgressCurrentDuration.Text = MusicUtils.SecondsToTimer(0);
                MainContext.SliderSongProgress.Value = 0;
                MainContext.ShowPaidSongPopOut();
                return true;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
                return false;
            }
        }

        #endregion

        #region Main

        public void InitializeTracks(ObservableCollection<SongDataClass> listTracks, string trackType, int currentTrackIndex, bool play = true)
        {
            try
            {
                // An unknown key reloads everything. "_searchedSongs" always takes this path even
                // when unchanged, so a new search replaces the list instead of merging into it.
                if (!TrackType.Equals(trackType) || TrackType.Equals("_searchedSongs"))
                {
                    ResetPrevious();
                    TrackType = trackType;
                    // Both fields point to the caller's collection; ShuffleList later makes a
                    // separate shuffled copy.
                    TrackList = BackupList = listTracks;
                    CurrentTrackIndex = currentTrackIndex;
                    // currentTrackIndex must be within the list; an out-of-range index throws and
                    // is caught below without loading anything.
                    CurrentTrack = TrackList[CurrentTrackIndex];
                    if (CurrentTrack == null) return;
                    OutputInitializer(TrackList[CurrentTrackIndex].AudioLocation, play);
                }
                else
                {
                    // With the same key, only tracks whose Id is not yet in TrackList are merged,
                    // keeping the existing order and current index. Example: ids [1,2] plus
                    // incoming [1,2,3] appends 3.
                    List<SongDataClass> newItems = listTracks.Where(c => !TrackList.Select(fc => fc.Id).Contains(c.Id))
                        .ToList();
                    if (newItems.Count > 0)
                    {
                        // The append runs on the window's dispatcher thread so the collection's
                        // change notifications are raised there.
                        MainContext.Dispatcher.Invoke(() =>
                        {
                            TrackList.AddRange(newItems);
                        });
                    }

                    // Choosing the index already playing in the same list acts as a play/pause
                    // button; any other index switches tracks.
                    if (CurrentTrackIndex.Equals(currentTrackIndex))
                        TogglePlayPause();
                    else
                    {
                        // ResetPrevious finds the old track by CurrentTrack.Id, so it has to run
                        // before the index and CurrentTrack change.
                        ResetPrevious();
                        CurrentTrackIndex = currentTrackIndex;
                        if (CurrentTrack == null) return;
                        CurrentTrack = TrackList[CurrentTrackIndex];
                        OutputInitializer(CurrentTrack.AudioLocation, play);
                    }
                }

                // A general list is neither a playlist nor an album, so both ids are cleared.
                PlayingAlbumId = "";
                PlayingPlaylistId = "";
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Same flow as InitializeTracks, keyed by the playlist id. A newly chosen track always
        /// starts playing, and merged tracks are appended on the calling thread.
        /// </summary>
        public void InitializePlaylist(ObservableCollection<SongDataClass> playlist, string playlistId, int index = 0)
        {
            try
            {
                if (!TrackType.Equals(playlistId))
                {
                    ResetPrevious();
                    TrackType = playlistId;
                    TrackList = BackupList = playlist;
                    CurrentTrackIndex = index;
                    CurrentTrack = TrackList[CurrentTrackIndex];
                    if (CurrentTrack == null) return;
                    OutputInitializer(CurrentTrack.AudioLocation);
                }
                else
                {
                    if (CurrentTrackIndex.Equals(index))
                    {
                        var newItems = playlist
                            .Where(c => !TrackList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                        if (newItems.Count > 0) TrackList.AddRange(newItems);

                        TogglePlayPause();
                    }
                    else
                    {
                        ResetPrevious();
                        CurrentTrackIndex = index;
                        if (CurrentTrack == null) return;
                        CurrentTrack = TrackList[CurrentTrackIndex];
                        OutputInitializer(CurrentTrack.AudioLocation);
                    }
                }

                // Recorded after loading so callers can tell which playlist is active.
                PlayingPlaylistId = playlistId;
                PlayingAlbumId = "";
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Same flow as InitializePlaylist, keyed by the album id.
        /// </summary>
        public void InitializeAlbum(ObservableCollection<SongDataClass> album, string albumId, int index = 0)
        {
            try
            {
                if (!TrackType.Equals(albumId))
                {
                    ResetPrevious();
                    TrackType = albumId;
                    TrackList = BackupList = album;
                    CurrentTrackIndex = index;
                    CurrentTrack = TrackList[CurrentTrackIndex];
                    if (CurrentTrack == null) return;
                    OutputInitializer(CurrentTrack.AudioLocation);
                }
                else
                {
                    if (CurrentTrackIndex.Equals(index))
                    {
                        var newItems = album
                            .Where(c => !TrackList.Select(fc => fc.Id).Contains(c.Id)).ToList();
                        if (newItems.Count > 0) TrackList.AddRange(newItems);

                        TogglePlayPause();
                    }
                    else
                    {
                        ResetPrevious();
                        CurrentTrackIndex = index;
                        if (CurrentTrack == null) return;
                        CurrentTrack = TrackList[CurrentTrackIndex];
                        OutputInitializer(CurrentTrack.AudioLocation);
                    }
                }

                // Marks the album as active and clears the playlist id.
                PlayingAlbumId = albumId;
                PlayingPlaylistId = "";
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// A null or empty path leaves the current output untouched. Otherwise the old pair is
        /// disposed first, so only one reader and output exist at a time.
        /// </summary>
        private void OutputInitializer(string audioPath, bool play = true)
        {
            try
            {
                if (!string.IsNullOrEmpty(audioPath))
                {
                    Dispose();

                    MainContext.DisplaySongOnUi(CurrentTrack);

                    // The reader opens whatever location GetSoundFromCache returns for the path,
                    // and that same value is later passed to SaveCache.
                    var url = IMethods.GetSoundFromCache(audioPath);

                    AudioFileReader = new MediaFoundationReader(url);

                    Output = new WaveOutEvent();

                    // The handler is attached to each new output; the previous output was disposed
                    // together with its subscription.
                    Output.PlaybackStopped += _output_PlaybackStopped;

                    // The output must be initialized with the reader before Play is called or the
                    // total time is shown.
                    Output.Init(AudioFileReader);

                    MainContext.Dispatcher.Invoke(() =>
                    {
                        MainContext.ProgressMaxDuration.Text = MusicUtils.SecondsToTimer(AudioFileReader.TotalTime.TotalSeconds);
                    });

                    // A fresh output is not Playing, so TogglePlayPause starts both playback and
                    // the timer.
                    if (play) TogglePlayPause();

                    MainContext.Dispatcher.Invoke(() =>
                    {
                        MainContext.SliderSongProgress.Maximum = GetLengthInSeconds();
                    });

                    // Caching runs only when the SongCachingSystem setting is on, after playback
                    // has already been started.
                    if (AppSettings.SongCachingSystem)
                        SaveCache(url);

                    //Add item to recently played
                    ApiHelper api = new ApiHelper(MainContext, MainContext.Dispatcher);
                    api.AddToRecentlyPlayed(CurrentTrack);
                }

            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Cycles through three states. With no backup, the current list is saved and shuffled.
        /// When not shuffled, a new shuffled copy is made. When shuffled, BackupList is restored.
        /// Ordering by a fresh Guid per item gives a random permutation, and CurrentTrackIndex is
        /// kept, so Next continues from the same position in the new order.
        /// </summary>
        public void ShuffleList()
        {
            try
            {
                if (BackupList == null)
                {
                    BackupList = TrackList;
                    TrackList = new ObservableCollection<SongDataClass>(TrackList.OrderBy(a => Guid.NewGuid()).ToList());
                    Shuffled = true;
                }
                else if (!Shuffled)
                {
                    TrackList = new ObservableCollection<SongDataClass>(TrackList.OrderBy(a => Guid.NewGuid()).ToList());
                    Shuffled = true;
                }
                else
                {
                    TrackList = BackupList;
                    Shuffled = false;
                }

                var pack = MainContext.BtnShuffle.Content as PackIcon;
                // The shuffle button's icon is switched through IMethods.SetPackIcon, based on the
                // icon it currently shows.
                if (pack != null) pack.Kind = IMethods.SetPackIcon(pack);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Past the last index the queue wraps to the start: with Count 5 and index 4, the index
        /// becomes 5, which is greater than 4, so it resets to 0.
        /// </summary>
        public void NextSong()
        {
            try
            {
                ResetPrevious();

                if (isRepeat == false)
                    if (++CurrentTrackIndex > TrackList.Count - 1)
                        CurrentTrackIndex = 0;

                CurrentTrack = TrackList[CurrentTrackIndex];
                OutputInitializer(TrackList[CurrentTrackIndex].AudioLocation);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        public void PreviousSong()
        {
            try
            {
                ResetPrevious();

                if (isRepeat == false)
                    if (--CurrentTrackIndex == -1)
                        CurrentTrackIndex = 0;

                CurrentTrack = TrackList[CurrentTrackIndex];
                OutputInitializer(TrackList[CurrentTrackIndex].AudioLocation);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Advances only when the position has reached TotalTime, so a stop partway through a track
        /// does not skip to the next one.
        /// </summary>
        private void _output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                // Auto play when playback stopped, so play next song
                if (AudioFileReader.CurrentTime.TotalSeconds >= AudioFileReader.TotalTime.TotalSeconds)
                    NextSong();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void ExtractWavFromMedia(string destinationFile)
        {
        }

        /// <summary>
        /// Names the cache file after the last '/' segment of the url and returns if the url is not
        /// a well-formed URI. The url is decoded a second time on a separate thread and written as
        /// WAV to CacheAudioFolder plus that name. If setting this up throws, the catch block
        /// instead encodes an MP3 at 64000 bps on the calling thread.
        /// </summary>
        private void SaveCache(string url)
        {
            string soundName;
            try
            {
                // For a url ending in "/a/b.mp3" the file name is "b.mp3".
                soundName = url.Split('/').LastOrDefault();

                if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute)) return;

                var addSongThread = new Thread(() =>
                {
                    try
                    {
                        using (var reader = new MediaFoundationReader(url))
                        {
                            WaveFileWriter.CreateWaveFile(IMethods.CacheAudioFolder + soundName, reader);
                        }
                    }
                    catch (Exception e)
                    {
                        IMethods.DisplayReportResultTrack(e);
                    }
                });
                addSongThread.Start();
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
                if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute)) return;

                var name = url.Split('/').LastOrDefault();
                var mediaType = AudioSubtypes.MFAudioFormat_MP3;
                // This format is used only to ask Media Foundation for a matching MP3 media type;
                // a null result skips encoding.
                var sourceFormat = new WaveFormat(44100, 2);

                var targetType = MediaFoundationEncoder.SelectMediaType(mediaType, sourceFormat, 64000);
                try
                {
                    if (targetType != null)
                        using (var reader = new MediaFoundationReader(url))
                        using (var encoder = new MediaFoundationEncoder(targetType))
                        {
                            encoder.Encode(IMethods.CacheAudioFolder + name, reader);
                        }
                }
                catch (Exception ex)
                {
                    IMethods.DisplayReportResultTrack(ex);
                }
            }
        }

        #endregion

        #region Player controllers 

        /// <summary>
        /// Starts the output, shows the Pause icon on the main button, and gives the matching
        /// TrackList entry, found by Id, the Pause icon too.
        /// </summary>
        private void Play()
        {
            try
            {
                if (Output != null)
                {
                    Output.Play();

                    MainContext.Dispatcher.Invoke(() =>
                    {
                        MainContext.icon_MainPlay.Kind = PackIconKind.Pause;
                    });

                    var track = TrackList.FirstOrDefault(a => a.Id == CurrentTrack.Id);
                    if (track != null)
                        track.isPlaying = PackIconKind.Pause;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Mirrors Play: pauses the output and returns both the main button and the track's entry
        /// to the Play icon.
        /// </summary>
        private void Pause()
        {
            try
            {
                if (Output != null)
                {
                    Output.Pause();

                    MainContext.Dispatcher.Invoke(() =>
                    {
                        MainContext.icon_MainPlay.Kind = PackIconKind.Play;
                    });

                    var track = TrackList.FirstOrDefault(a => a.Id == CurrentTrack.Id);
                    if (track != null)
                        track.isPlaying = PackIconKind.Play;
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Returns the current track's list entry to the Play icon; it must run before CurrentTrack
        /// changes because it matches by CurrentTrack.Id.
        /// </summary>
        private void ResetPrevious()
        {
            try
            {
                var track = TrackList.FirstOrDefault(a => a.Id == CurrentTrack.Id);
                if (track != null)
                    track.isPlaying = PackIconKind.Play;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// The timer runs only while audio is playing. With no output loaded this does nothing.
        /// </summary>
        public void TogglePlayPause()
        {
            try
            {
                if (Output != null)
                {
                    if (Output.PlaybackState == PlaybackState.Playing)
                    {
                        PlayTimer.Stop();
                        Pause();
                    }
                    else
                    {
                        PlayTimer.Start();
                        Play();
                    }
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Stops playback before releasing the output, then disposes the reader the output was
        /// reading from. Both fields end up null, and calling it again is a no-op.
        /// </summary>
        public void Dispose()
        {
            if (Output != null)
            {
                if (Output.PlaybackState == PlaybackState.Playing)
                    Output.Stop();

                Output.Dispose();
                Output = null;
            }

            if (AudioFileReader == null) return;
            AudioFileReader.Dispose();
            AudioFileReader = null;
        }

        /// <summary>
        /// Returns 0 when nothing is loaded; OutputInitializer uses the result as the slider
        /// maximum.
        /// </summary>
        public double GetLengthInSeconds()
        {
            if (AudioFileReader != null)
                return AudioFileReader.TotalTime.TotalSeconds;

            return 0;
        }

        public double GetPositionInSeconds()
        {
            if (AudioFileReader == null)
                return 0;

            return AudioFileReader.CurrentTime.TotalSeconds;
        }

        /// <summary>
        /// The value is in seconds, so 75.5 seeks to 1:15.5. With no reader loaded, the exception
        /// is reported and the position is left unchanged.
        /// </summary>
        public void SetPosition(double value)
        {
            try
            {
                AudioFileReader.CurrentTime = TimeSpan.FromSeconds(value);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// NAudio's WaveOutEvent accepts volumes from 0 to 1; values outside that range throw and
        /// are reported here.
        /// </summary>
        public void SetAudioVolume(float value)
        {
            try
            {
                if (Output != null)
                    Output.Volume = value;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// The previous level is not kept, so unmuting needs a new SetAudioVolume call.
        /// </summary>
        public void SetAudioMute()
        {
            try
            {
                if (Output != null)
                    Output.Volume = 0;
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        /// Builds the public track link from WebsiteUrl and the track's AudioId, or returns an
        /// empty string when no track is loaded.
        /// </summary>
        public string GetCurrentSongUri()
        {
            if (CurrentTrack != null)
                return InitializeDeepSound.WebsiteUrl + "/track/" + CurrentTrack.AudioId;
            return "";
        }

        #endregion
    }
}
