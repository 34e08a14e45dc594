/*
 * The user-scoped settings the program keeps between runs (what the designer usually generates
 * from Settings.settings): only the walk-through-slides flag that Helpers/ApplicationSettings reads
 * and saves.
 */
using System.Configuration;

namespace DeepSoundDesktop.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowWalkTroughSlides
        {
            get { return (bool)this["ShowWalkTroughSlides"]; }
            set { this["ShowWalkTroughSlides"] = value; }
        }
    }
}
