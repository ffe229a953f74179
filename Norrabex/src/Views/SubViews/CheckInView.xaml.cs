/*
 * Code-behind for a check-in panel that shows service places on a map next to a searchable list.
 * On construction the map is centred on a fixed default region. The device's last known position
 * is then read and stored in shared settings. Each place from the view model becomes a plain map
 * Pin wrapped in a CustomPin. These pins build up in the pins list, are published through
 * customPins and a shared constant, and are then added to the map. Pin loading starts when an
 * "AddPinOnMap" message arrives and runs on the main thread.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using Norrabex.Models;
using Norrabex.UserControls;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using Norrabex.Helpers;
using System.Threading.Tasks;
using Norrabex.ViewModels;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Norrabex.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Norrabex.Converters;

namespace Norrabex.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckInView : ContentView
    {

        /// <summary>
        /// The cast runs on every access, so it always reflects the current BindingContext; a
        /// context of another type makes it throw.
        /// </summary>
        CheckInViewModel _checkInViewModel => (CheckInViewModel)BindingContext;
        /// <summary>
        /// Used as the CustomPin Id; it is advanced only in GetNearestLocationOnMap, when a nearest
        /// place is found.
        /// </summary>
        int id;
        
        List<CustomPin> _customPins;
        public List<CustomPin> customPins
        {
            get
            {
                return _customPins;
            }
            set
            {
                _customPins = value;
                // Raises the change by name so bindings to customPins refresh when the list is
                // replaced.
                OnPropertyChanged("customPins");
            }
        }

        /// <summary>
        /// Collects every CustomPin added by either loading method and is never cleared here, so
        /// repeated loads keep appending to it.
        /// </summary>
        public List<CustomPin> pins = new List<CustomPin>();
				public CheckInView()
        {
            InitializeComponent();
            // The view model is the page's, inherited, so the page's navigation drives this view.

            firstSetMapCenter();

            // Called without await, so the constructor finishes before the position arrives.
            getLocation();
            checkinMap.Focused += CheckinMap_Focused;
            checkinMap.Unfocused += CheckinMap_UnFocused;
            MessagingCenter.Subscribe<string>(this, "NearestLatLng", (sender) => {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    return;
                });

            });
            MessagingCenter.Subscribe<string>(this, "AddPinOnMap", (sender) => {
                // Marshalled to the main thread because it changes the map's pins; any exception
                // it raises is swallowed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        
                        await AddPinOnMap();

                    }
                    catch (Exception)
                    {
                    }
                });

            });

        }

        private void CheckinMap_Focused(object sender, FocusEventArgs e)
        {

        }

        private void CheckinMap_UnFocused(object sender, FocusEventArgs e)
        {

        }
        void firstSetMapCenter()
        {
            // Starting region with a one-mile radius around fixed coordinates, shown before any
            // device position has been read.
            var mapSpan = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(-33.8688, 151.2093), Xamarin.Forms.Maps.Distance.FromMiles(1.0));
            checkinMap.MoveToRegion(mapSpan);

        }

        async Task setMapCenter()
        {
            var position = Helpers.Settings.currentPosition;
            // Builds a one-mile span around the position that getLocation stored in settings.
            var mapSpan = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude), Xamarin.Forms.Maps.Distance.FromMiles(1.0));
        }

        async Task getLocation()
        {
            try
            {
                IGeolocator locator = CrossGeolocator.Current;
                // The geolocator plugin treats this value as metres.
                locator.DesiredAccuracy = 50;

                // Stores the cached last known fix, not a fresh reading, in shared settings.
                Helpers.Settings.currentPosition = await locator.GetLastKnownLocationAsync();

                setMapCenter();
            }
            catch (Exception)
            {
            }
        }



        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            GrdMain.IsVisible = false;
            // Swaps the main grid for the detail grid; clearing SelectedItem lets the same row
            // fire ItemTapped again.
            GrdSub.IsVisible = true;
            ((ListView)sender).SelectedItem = null;
        }
        void OnCloseTapped(object sender, EventArgs e)
        {
            GrdMain.IsVisible = true;
            GrdSub.IsVisible = false;
        }

        void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // The search runs through the view model's command; the list shows its results by its
            // binding (setting ItemsSource here dropped the binding and showed the previous list).
            _checkInViewModel.OnSearchCommand.Execute(e.NewTextValue);
        }
        
        void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            // Moves GrdMain to row 0 while the search bar has focus; the unfocus handler puts it
            // back in row 1.
            Grid.SetRow(GrdMain, 0);
        }
        void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            Grid.SetRow(GrdMain, 1);
        }
        #region:Map:

        public async Task GetNearestLocationOnMap()
        {
            try
            {

                // Picks, from the view model's services, the place closest to the fixed centre
                // coordinates.
                var address = Utility.Utility.FindNearestPlace(Constants.CenterLattitude, Constants.CenterLongitude, _checkInViewModel.AddServicesModel);

                if (address != null)
                {
                    await Task.Delay(500);
                     id = id + 1;
                }
                // Coordinates arrive as text and are parsed with the invariant culture, so
                // "-33.8688" reads the same on a device whose culture uses a comma as decimal
                // separator.
                var openMapPosition = new Xamarin.Forms.Maps.Position(Convert.ToDouble(address.latitude, CultureInfo.InvariantCulture), Convert.ToDouble(address.longitude, CultureInfo.InvariantCulture));

                var pin = new Xamarin.Forms.Maps.Pin()
                {
                    Type = PinType.Place,
                    Position = openMapPosition,
                    Label = address.post_title,
                    Address = address.address
                };

                // The CustomPin repeats the plain Pin's position, label and address, and adds the
                // id, icons, website and a "servicetype" tag.
                pins.Add(new CustomPin()
                {
                    Type = PinType.Place,
                    Position = openMapPosition,
                    Label = address.post_title,
                    Address = address.address,
                    Id = id.ToString(),
                    Pin = pin,
                    pintype = "servicetype",
                    icons = address.icons,
                    Website = address.website
                });
                customPins = pins;
                Constants.customPins = customPins;
                // Adds every pin in the accumulated list to the map, including pins appended by
                // earlier calls.
                foreach (var item in customPins)
                {
                    checkinMap.Pins.Add(item.Pin);
                }
                checkinMap.CustomPins = customPins;
            }
            catch (Exception)
            {
            }

        }
        public async Task AddPinOnMap()
        {
            try
            {
                // Loads pins only on iOS; on other platforms the method does nothing.
                if (Device.OS == TargetPlatform.iOS)
                {
                    // A null list and an empty list both skip loading.
                    if (_checkInViewModel.pinsList != null)
                        if (_checkInViewModel.pinsList.Count != 0)
                        {
                            foreach (var address in _checkInViewModel.pinsList)
                            {
                                var openMapPosition = new Xamarin.Forms.Maps.Position(Convert.ToDouble(address.latitude, CultureInfo.InvariantCulture), Convert.ToDouble(address.longitude, CultureInfo.InvariantCulture));

                                var pin = new Xamarin.Forms.Maps.Pin()
                                {
                                    Type = PinType.Place,
                                    Position = openMapPosition,
                                    Label = address.post_title,
                                    Address = address.address
                                };

                                // Each pin gets id's current value as its Id, because the loop
                                // does not change id.
                                pins.Add(new CustomPin()
                                {
                                    Type = PinType.Place,
                                    Position = openMapPosition,
                                    Label = address.post_title,
                                    Address = address.address,
                                    Id = id.ToString(),
                                    Pin = pin,
                                    pintype = "servicetype",
                                    icons = address.icons,
                                    Website = address.website
                                });
                                customPins = pins;
                                Constants.customPins = customPins;

                            }
                            // Runs once after the loop and adds every accumulated pin to the map,
                            // including pins appended by earlier calls.
                            foreach (var item in customPins)
                            {
                                checkinMap.Pins.Add(item.Pin);
                            }
                            checkinMap.CustomPins = customPins;
                        }
                }
            }
            catch (Exception)
            {
            }

        }
        #endregion
        void Hide_Tapped(object sender, EventArgs e)
        {
            // Sends the CloseServiceDetails message with an empty string as its sender.
            MessagingCenter.Send<string>("", "CloseServiceDetails");
        }
    }
}
