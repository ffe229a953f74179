/*
 * Shows a map that first centers on a fixed starting region, then asks the device for its position
 * once and recenters there. The lookup stores the fix in the shared Settings.currentPosition, and
 * setMapCenter reads it back from there. If the lookup fails, the map keeps its starting region.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;
using Plugin.Geolocator;
using Norrabex.Helpers;
using Norrabex.UserControls;

namespace Norrabex.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindMyFriendsView : ContentView
    {
        public FindMyFriendsView()
        {
            // This must run before firstSetMapCenter, because the map field is created when the
            // XAML loads.
            InitializeComponent();

            var pin1 = new CustomPin()
            {
                Label = string.Empty,
                Address = string.Empty,
                Id = "1",
                Type = PinType.Place,
                Position = new Position(33.49743, 119.805908),
            };

            var pin2 = new CustomPin()
            {
                Label = string.Empty,
                Address = string.Empty,
                Id = "2",
                Type = PinType.Place,
                Position = new Position(33.03814, 120.487061),
            };

            var pin3 = new CustomPin()
            {
                Label = string.Empty,
                Address = string.Empty,
                Id = "3",
                Type = PinType.Place,
                Position = new Position(33.97252, 117.960205),
            };

            var pin4 = new CustomPin()
            {
                Label = string.Empty,
                Address = string.Empty,
                Id = "4",
                Type = PinType.Place,
                Position = new Position(34.644055, 119.344482),
            };

            // The starting region shows first so the map has a view while the position lookup
            // runs. That lookup is not awaited, so the constructor returns before it finishes.
            firstSetMapCenter();
            getLocation();
        }

        void firstSetMapCenter()
        {
            // Builds a span with a one-mile radius around the fixed point.
            MapSpan mapSpan = MapSpan.FromCenterAndRadius(new Position(-33.8688, 151.2093), Distance.FromMiles(1));
            map.MoveToRegion(mapSpan);
        }

        void setMapCenter()
        {
            // This is called only after getLocation has assigned a fresh position to this setting.
            var position = Settings.currentPosition;

            MapSpan mapSpan = MapSpan.FromCenterAndRadius(new Position(position.Latitude, position.Longitude), Distance.FromMiles(1));
            map.MoveToRegion(mapSpan);
        }

        async Task getLocation()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                // Waits up to 40 seconds. On a timeout or any other exception, the catch leaves
                // Settings.currentPosition and the map region as they were.
                Settings.currentPosition = await locator.GetPositionAsync(TimeSpan.FromSeconds(40));
                setMapCenter();
            }
            catch (Exception) { }
        }
    }
}
