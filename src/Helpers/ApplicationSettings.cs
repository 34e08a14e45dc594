namespace DeepSoundDesktop.Helpers
{
    public static class ApplicationSettings
    {
        public static void SaveShowWalkTroughSlidesSettings(bool showWalkTroughSlides)
        {
            Properties.Settings.Default.ShowWalkTroughSlides = showWalkTroughSlides;
            // Save writes the flag to the user's settings store so it survives a restart; without
            // it the change would last only for this run.
            Properties.Settings.Default.Save();
        }

        public static bool GetShowWalkTroughSlidesSettings()
        {
            // Returns the value currently held in memory, which may not have been saved.
            return Properties.Settings.Default.ShowWalkTroughSlides;
        }
    }
}
