using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Norrabex.Helpers
{
    /// <summary>
    /// The app's settings, kept in the device's settings store so they survive restarts.
    /// </summary>
    public static class Settings
    {
        static ISettings AppSettings => CrossSettings.Current;

        public static string Psy_UserId
        {
            get => AppSettings.GetValueOrDefault(nameof(Psy_UserId), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(Psy_UserId), value);
        }

        public static string Psy_UserName
        {
            get => AppSettings.GetValueOrDefault(nameof(Psy_UserName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(Psy_UserName), value);
        }

        public static string Psy_ActiveTabIndex
        {
            get => AppSettings.GetValueOrDefault(nameof(Psy_ActiveTabIndex), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(Psy_ActiveTabIndex), value);
        }

        /// <summary>
        /// The address of the app's web API.
        /// </summary>
        public static string ApiUrl
        {
            get => AppSettings.GetValueOrDefault(nameof(ApiUrl), "https://dogapp.example/apis/");
            set => AppSettings.AddOrUpdateValue(nameof(ApiUrl), value);
        }

        /// <summary>
        /// The address of the place search; "autocomplete/json" and "details/json" follow it.
        /// </summary>
        public static string PlacesApiUrl
        {
            get => AppSettings.GetValueOrDefault(nameof(PlacesApiUrl), "https://maps.googleapis.com/maps/api/place/");
            set => AppSettings.AddOrUpdateValue(nameof(PlacesApiUrl), value);
        }

        /// <summary>
        /// The device's last known position; null until one is read.
        /// </summary>
        public static Plugin.Geolocator.Abstractions.Position currentPosition { get; set; }
    }
}
