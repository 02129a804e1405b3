using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Acquisition
{
    /// <summary>
    /// The session and company file, kept through Plugin.Settings; a string never set reads "".
    /// </summary>
    public static class Settings
    {
        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        public static string UserId
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserId), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(UserId), value); }
        }

        public static string AuthToken
        {
            get { return AppSettings.GetValueOrDefault(nameof(AuthToken), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(AuthToken), value); }
        }

        public static string AuthRefreshToken
        {
            get { return AppSettings.GetValueOrDefault(nameof(AuthRefreshToken), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(AuthRefreshToken), value); }
        }

        public static string UserExpires
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserExpires), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(UserExpires), value); }
        }

        public static string UserEmail
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserEmail), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(UserEmail), value); }
        }

        /// <summary>
        /// Name of the chosen company file; empty until one is chosen.
        /// </summary>
        public static string Dossier
        {
            get { return AppSettings.GetValueOrDefault(nameof(Dossier), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(Dossier), value); }
        }

        /// <summary>
        /// Set when the user has more than one company file, so the list can be opened again.
        /// </summary>
        public static bool MultiDossier
        {
            get { return AppSettings.GetValueOrDefault(nameof(MultiDossier), false); }
            set { AppSettings.AddOrUpdateValue(nameof(MultiDossier), value); }
        }

        /// <summary>
        /// A stored access token is the session.
        /// </summary>
        public static bool IsLoggedIn
        {
            get { return !string.IsNullOrEmpty(AuthToken); }
        }
    }
}
