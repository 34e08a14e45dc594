namespace DeepSoundDesktop.Helpers
{
    /// <summary>
    ///     The signed-in user, set at login (or from the stored login at start).
    /// </summary>
    public static class UserDetails
    {
        public static int UserID { get; set; }
        public static string Username { get; set; } = "";
        public static string Avatar { get; set; } = "";
        public static int IsPro { get; set; }
        public static int IsArtist { get; set; }
        public static int Admin { get; set; }
    }
}
