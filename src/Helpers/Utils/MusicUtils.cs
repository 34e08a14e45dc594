using System;

namespace DeepSoundDesktop.Helpers.Utils
{
    public static class MusicUtils
    {
        /// <summary>
        ///     Seconds as "mm:ss" (minutes go past 59 for long tracks: 75:03).
        /// </summary>
        public static string SecondsToTimer(double seconds)
        {
            var time = TimeSpan.FromSeconds(seconds);
            return $"{(int)time.TotalMinutes:00}:{time.Seconds:00}";
        }
    }
}
