/*
 * Drives a map screen that shows friends' recent check-ins and service places as pins, searches
 * places through the autocomplete and details endpoints under Settings.PlacesApiUrl, and posts a
 * check-in. Loading runs GetFriends and then GetCheckinServices. The first resets the shared pins
 * and pinsList fields and fills them with friend entries; the second appends service and
 * current-location entries and publishes the result through customPins. A search row chosen in
 * OnSelectingItem stores PlaceID, which OnCheckIn reads to fetch details and post through
 * PostCheckIn. GetData fills one service's detail fields from Constants.ServiceList, which
 * GetCheckinServices sets.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Norrabex.Common.Command;
using Norrabex.Common.Enumerators;
using Norrabex.Helpers;
using Norrabex.Models;
using Norrabex.UserControls;
using Norrabex.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace Norrabex.ViewModels
{
    /// <summary>
    /// Every bindable property here calls the inherited OnPropertyChanged on each set without
    /// comparing values. Assigning the same list object again therefore still makes the view
    /// re-read it.
    /// </summary>
    public class CheckInViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Used on iOS only. GetFriends and GetCheckinServices collect plain models here, and
        /// GetCheckinServices turns each one into a CustomPin at the end. On Android it stays empty
        /// after GetFriends resets it.
        /// </summary>
        public List<IOSCustomPinModel> pinsList = new List<IOSCustomPinModel>();
        INavigation _navigation;
        /// <summary>
        /// Working list shared by the two loaders. GetFriends replaces it with a new list, and
        /// GetCheckinServices appends to it. Calling GetCheckinServices without GetFriends first
        /// keeps adding to whatever the list already holds.
        /// </summary>
        public List<CustomPin> pins = new List<CustomPin>();
        Plugin.Geolocator.Abstractions.Position myPosition;
        ObservableCollection<ShowCheckIn> _searchResultList = new ObservableCollection<ShowCheckIn>();
        ObservableCollection<Friendsinfo> _getFriendsList = new ObservableCollection<Friendsinfo>();
        List<CustomPin> _customPins;
        List<CustomPin> _customServicesPins;
        bool _isGridMain = true;
        /// <summary>
        /// Holds the last deserialized service-list response from GetCheckinServices, assigned
        /// before its isSuccess flag is checked.
        /// </summary>
        public AddServicesModel AddServicesModel = new AddServicesModel();
        bool _isFindMyFriendsVisible;
        bool _isCheckInViewVisible;
        bool _isFriendsListViewVisible;
        bool _isBackArrowVisible;
        string _SearchText;
        string _Name;
        string _Address;
        string _PlaceID;
        ShowCheckIn _CheckInItemSelected;
        bool _isGridSub;
        Place _PlaceData;
        /// <summary>
        /// Pins for the second map. GetCheckinServices gives it a copy of all pins, and
        /// OnSelectingItem replaces it with the single selected place.
        /// </summary>
        List<CustomPin> _CustomPinsList = new List<CustomPin>();
        MapSpan _MapSpanSearchFriendsView;
        private DateTime _startDate;
        private TimeSpan _startTime;
        private bool _isCheckinActive;
        /// <summary>
        /// Lets only the first GetCheckinServices call show the loading dialog; the flag is cleared
        /// as soon as the dialog is shown.
        /// </summary>
        public bool IsShowLoader = true;
        Plugin.Geolocator.Abstractions.Position _currentPosition;
        #endregion

        #region CheckInViewModel
        /// <summary>
        /// Starts in the Find My Friends state, sets the default check-in date and time, starts the
        /// first data load and wires the commands. OnPagePreparing is async void, so the
        /// constructor does not wait for the load. The commands are assigned while the network
        /// calls may still be running.
        /// </summary>
        public CheckInViewModel(INavigation navigation)
        {
            _navigation = navigation;
            Header = "Check In";
            IsFindMyFriendsVisible = true;
            IsFriendsListViewVisible = IsBackArrowVisible = IsCheckInViewVisible = false;
            IsCheckinActive = true;
            // Midnight of the default day: PostCheckIn adds the picked time of day to it.
            StartDate = DateTime.Now.AddHours(1).Date;
            DateTime time = DateTime.Now;
            // The default check-in time is one hour ahead, keeping only the time of day. At 23:30
            // this gives 00:30 on tomorrow's StartDate. At exactly 23:00 it gives 00:00, which
            // PostCheckIn treats as no time chosen.
            time = time.AddHours(1);
            StartTime = time.TimeOfDay;
            OnPagePreparing();
            // Both navigation commands share one DelegateCommand instance, so either one passes
            // its string parameter to OnNavigationAsync.
            OnNavigationFromFriendlistCommand = OnNavigationCommand = new DelegateCommand(OnNavigationAsync);
            OnSearchCommand = new DelegateCommand(OnSearchAsync);
            CheckInCommand = new DelegateCommand(OnCheckIn);
            SelectedItemCommand = new DelegateCommand(OnSelectingItem);
            CloseTapCommand = new DelegateCommand(OnClosingTab);


            Device.StartTimer(TimeSpan.FromMinutes(1), () =>
            {
                return true; // True = Repeat again, False = Stop the timer
            });

        }
        #endregion

        #region Properties
        public DelegateCommand OnNavigationCommand { get; set; }
        public DelegateCommand OnNavigationFromFriendlistCommand { get; set; }
        public DelegateCommand OnSearchCommand { get; set; }
        public DelegateCommand CheckInCommand { get; set; }
        public DelegateCommand SelectedItemCommand { get; set; }
        public DelegateCommand CloseTapCommand { get; set; }
        /// <summary>
        /// Rows shown under the search box. OnSearchAsync replaces the collection whole with
        /// GetSearchList's result, null included.
        /// </summary>
        public ObservableCollection<ShowCheckIn> SearchResultList
        {
            get { return _searchResultList; }
            set
            {
                _searchResultList = value;
                OnPropertyChanged(nameof(SearchResultList));
            }
        }

        /// <summary>
        /// Rows for the friends list, replaced each time GetFriends finishes; only check-ins that
        /// pass its recency rule are included.
        /// </summary>
        public ObservableCollection<Friendsinfo> GetFriendsList
        {
            get { return _getFriendsList; }
            set
            {
                _getFriendsList = value;
                OnPropertyChanged(nameof(GetFriendsList));
            }
        }

        /// <summary>
        /// Pins for the main map. GetFriends (Android), GetCheckinServices and OnCheckIn replace
        /// the list whole and then assign it again on the UI thread. Items added to a List after
        /// assignment raise no notification, which is why the list is reassigned.
        /// </summary>
        public List<CustomPin> customPins
        {
            get { return _customPins; }
            set
            {
                _customPins = value;
                OnPropertyChanged(nameof(customPins));
            }
        }
        public List<CustomPin> customServicesPins
        {
            get { return _customServicesPins; }
            set
            {
                _customServicesPins = value;
                OnPropertyChanged(nameof(customServicesPins));
            }
        }
        public bool IsFindMyFriendsVisible
        {
            get { return _isFindMyFriendsVisible; }
            set
            {
                _isFindMyFriendsVisible = value;
                OnPropertyChanged(nameof(IsFindMyFriendsVisible));
            }
        }
        public bool IsCheckInViewVisible
        {
            get { return _isCheckInViewVisible; }
            set
            {
                _isCheckInViewVisible = value;
                OnPropertyChanged(nameof(IsCheckInViewVisible));
            }
        }
        public bool IsFriendsListViewVisible
        {
            get { return _isFriendsListViewVisible; }
            set
            {
                _isFriendsListViewVisible = value;
                OnPropertyChanged(nameof(IsFriendsListViewVisible));
            }
        }
        public bool IsBackArrowVisible
        {
            get { return _isBackArrowVisible; }
            set
            {
                _isBackArrowVisible = value;
                OnPropertyChanged(nameof(IsBackArrowVisible));
            }
        }
        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                _SearchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public string Address
        {
            get { return _Address; }
            set
            {
                _Address = value;
                OnPropertyChanged(nameof(Address));
            }
        }
        /// <summary>
        /// Set by OnSelectingItem from the chosen search row and read by OnCheckIn. It keeps the
        /// last selection after the detail panel closes.
        /// </summary>
        public string PlaceID
        {
            get { return _PlaceID; }
            set
            {
                _PlaceID = value;
                OnPropertyChanged(nameof(PlaceID));
            }
        }
        public ShowCheckIn CheckInItemSelected
        {
            get { return _CheckInItemSelected; }
            set
            {
                _CheckInItemSelected = value;
                OnPropertyChanged(nameof(CheckInItemSelected));
            }
        }
        /// <summary>
        /// GridMain and GridSub are always set as an opposite pair. OnSelectingItem shows the
        /// detail panel through GridSub, and OnClosingTab and OnCheckIn return to the main grid.
        /// </summary>
        public bool GridMain
        {
            get { return _isGridMain; }
            set
            {
                _isGridMain = value;
                OnPropertyChanged(nameof(GridMain));
            }
        }
        public bool GridSub
        {
            get { return _isGridSub; }
            set
            {
                _isGridSub = value;
                OnPropertyChanged(nameof(GridSub));
            }
        }
        public Place PlaceData
        {
            get { return _PlaceData; }
            set
            {
                _PlaceData = value;
                OnPropertyChanged(nameof(PlaceData));
            }
        }
        public List<CustomPin> CustomPinsList
        {
            get { return _CustomPinsList; }
            set
            {
                _CustomPinsList = value;
                OnPropertyChanged(nameof(CustomPinsList));
            }
        }
        /// <summary>
        /// Set only by OnSelectingItem, to a one-mile radius around the selected place.
        /// </summary>
        public MapSpan MapSpanSearchFriendsView
        {
            get { return _MapSpanSearchFriendsView; }
            set
            {
                _MapSpanSearchFriendsView = value;
                OnPropertyChanged(nameof(MapSpanSearchFriendsView));
            }
        }
        /// <summary>
        /// Midnight of the check-in day. PostCheckIn adds StartTime to it or, when StartTime is
        /// zero, the current time of day.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        public TimeSpan StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }
        /// <summary>
        /// True in the Find My Friends state and false in the check-in view. The friend list state
        /// leaves it as it was.
        /// </summary>
        public bool IsCheckinActive
        {
            get { return _isCheckinActive; }
            set
            {
                _isCheckinActive = value;
                OnPropertyChanged(nameof(IsCheckinActive));
            }
        }


        public Plugin.Geolocator.Abstractions.Position CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                _currentPosition = value;
                OnPropertyChanged(nameof(CurrentPosition));
            }
        }
        #endregion

        #region private Function
        /// <summary>
        /// Clears search results, then loads friends before services. The order matters because
        /// GetFriends resets the shared pin lists that GetCheckinServices appends to.
        /// </summary>
        public async void OnPagePreparing()
        {
            SearchResultList = new ObservableCollection<ShowCheckIn>();
            GetFriendsList = await GetFriends();
            await GetCheckinServices();
        }
        /// <summary>
        /// Posts the friends_list_checkin action for the stored user and keeps only friends whose
        /// check-in counts as recent. Each kept friend becomes a Friendsinfo row plus a map entry:
        /// a CustomPin on Android, an IOSCustomPinModel on iOS. Failures are shown as alerts rather
        /// than thrown, and the rows collected so far are returned.
        /// </summary>
        private async Task<ObservableCollection<Friendsinfo>> GetFriends()
        {
            ObservableCollection<Friendsinfo> friendsList = new ObservableCollection<Friendsinfo>();
            // The fields start afresh with the friend pins; GetCheckinServices adds the rest.
            pins = new List<CustomPin>();
            pinsList = new List<IOSCustomPinModel>();
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        var formContent = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("action", "friends_list_checkin"),
                            new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                        });

                        var Result = await client.PostAsync(Settings.ApiUrl, formContent);

                        var response = Result.Content.ReadAsStringAsync().Result;

                        FriendsListModel friendsResponse = JsonConvert.DeserializeObject<FriendsListModel>(response);

                        // When isSuccess is false, the server's error text is shown and no pins
                        // are published; pins stays as the empty list set above.
                        if (friendsResponse.isSuccess)
                        {
                            // Counts accepted friends. It is raised before a pin is built, so
                            // Android friend pins get ids 1, 2, 3 in order.
                            int id = 0;

                            foreach (var friendCheckIn in friendsResponse.friendsinfo_checkin)
                            {
                                // The rules below compare by calendar date against local now. A
                                // check-in earlier today counts only when it is at most 30 minutes
                                // old; one later today or on a future date counts; one on an
                                // earlier date does not. For example, a check-in at 14:10 is kept
                                // at 14:35 (25 minutes) and dropped at 14:45 (35 minutes). One at
                                // 23:50 is dropped at 00:05 because its date has passed.
                                bool isRecentCheckIn = false;
                                // Server check-in times are read in the fixed form "dd/MM/yyyy
                                // HH:mm:ss", whatever the phone's culture. Any other form throws,
                                // and the catch below then ends the whole loop: friends already
                                // added are returned and the rest are dropped.
                                DateTime serverTime = DateTime.ParseExact(friendCheckIn.status, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                // ParseExact gives an Unspecified kind, which ToLocalTime treats
                                // as UTC. So server times are taken as UTC, which matches
                                // PostCheckIn sending UTC.
                                DateTime dt = serverTime.ToLocalTime();
                                // dispTime is the check-in's time of day in 12-hour form with the
                                // current culture's AM/PM designator. For example, 14:05:09
                                // becomes 02:05 PM in an English culture; the date part of
                                // timeToday is not used.
                                TimeSpan ts = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                                DateTime timeToday = DateTime.Today.Add(ts);
                                string dispTime = timeToday.ToString("hh:mm tt");
                                if (dt.Date == DateTime.Now.Date)
                                {
                                    TimeSpan TimeCheckIn = dt.TimeOfDay;
                                    // A check-in time equal to now falls to the else branch and
                                    // counts as recent.
                                    if (TimeCheckIn < DateTime.Now.TimeOfDay)
                                    {
                                        TimeSpan TimeCurrent = DateTime.Now.TimeOfDay;
                                        TimeSpan elapsed = TimeCurrent - TimeCheckIn;
                                        TimeSpan recentLimit = new TimeSpan(0, 30, 0);
                                        if (elapsed <= recentLimit)
                                        {
                                            isRecentCheckIn = true;
                                        }
                                        else
                                        {
                                            isRecentCheckIn = false;
                                        }

                                    }
                                    else
                                    {
                                        isRecentCheckIn = true;
                                    }

                                }
                                else if (dt.Date < DateTime.Now.Date)
                                {
                                    isRecentCheckIn = false;
                                }
                                else
                                {
                                    isRecentCheckIn = true;
                                }
                                if (isRecentCheckIn)
                                {
                                    // The raw server text in status is replaced by the local
                                    // display form before it is copied into the row and the pin
                                    // labels. The slashes in the format become the current
                                    // culture's date separator.
                                    friendCheckIn.status = dt.Date.ToString("dd/MM/yyyy") + " " + dispTime;
                                    Friendsinfo friend = new Friendsinfo()
                                    {
                                        dog_image = friendCheckIn.dog_image,
                                        name = friendCheckIn.name,
                                        breed = friendCheckIn.breed,
                                        age = friendCheckIn.age,
                                        address = friendCheckIn.location,
                                        status = friendCheckIn.status,
                                        unfriend = "Now",
                                        CheckInColor = Xamarin.Forms.Color.Orange,
                                        friends_count = friendCheckIn.friends_count
                                    };
                                    friendsList.Add(friend);
                                    id++;




                                    // Coordinates arrive as strings and are parsed with the
                                    // invariant culture, so "12.5" reads as 12.5 even where the
                                    // phone uses a comma. A null string gives 0. Text that is not
                                    // a number throws and ends the loop through the catch.
                                    Position position = new Position(Convert.ToDouble(friendCheckIn.latitude, CultureInfo.InvariantCulture), Convert.ToDouble(friendCheckIn.longitude, CultureInfo.InvariantCulture));
                                    // On iOS the friend is kept only as a model in pinsList, and
                                    // GetCheckinServices builds its CustomPin later.
                                    if (Device.RuntimePlatform == Device.iOS)
                                    {
                                        IOSCustomPinModel model = new IOSCustomPinModel();
                                        model.address = friendCheckIn.location;
                                        model.status = friendCheckIn.status;
                                        model.name = friendCheckIn.name;
                                        model.dog_image = friendCheckIn.dog_image;
                                        model.latitude = friendCheckIn.latitude;
                                        model.longitude = friendCheckIn.longitude;
                                        // GetCheckinServices matches pinType exactly against
                                        // "servicetype" and "CurrentLocType". Any other value,
                                        // this one included, takes the check-in branch there.
                                        model.pinType = "Chikintype";
                                        pinsList.Add(model);
                                    }
                                    else
                                    {
                                        pins.Add(new CustomPin
                                        {
                                            Address = "CheckIn Address : " + friendCheckIn.location,
                                            Id = id.ToString(),
                                            Label = "CheckIn Time : " + friendCheckIn.status,
                                            Position = position,
                                            dog_image = friendCheckIn.dog_image,
                                            dog_name = friendCheckIn.name,
                                            Type = PinType.Place,
                                            checkin = friendCheckIn.status,
                                            location = friendCheckIn.location,
                                            pintype = "Chikintype"
                                        });

                                    }



                                }
                            }
                            // After the loop, the last known location is read and stored in
                            // Settings.currentPosition. The null check below covers a device with
                            // no cached location; in that case no current-location model is added.
                            var locator = CrossGeolocator.Current;
                            locator.DesiredAccuracy = 50;

                            Settings.currentPosition = await locator.GetLastKnownLocationAsync();
                            // Android gets its current-position pin from GetCheckinServices.
                            if (Settings.currentPosition != null && Device.RuntimePlatform == Device.iOS)
                            {
                                var position = Settings.currentPosition;

                                Position current = new Position(position.Latitude, position.Longitude);

                                // The iOS current-location model carries empty text fields and its
                                // coordinates as invariant-culture strings. GetCheckinServices
                                // later places the pin from its own fresh reading instead.
                                IOSCustomPinModel model = new IOSCustomPinModel();
                                model.address = "";
                                model.status = "";
                                model.name = "";
                                model.dog_image = "";
                                model.latitude = current.Latitude.ToString(CultureInfo.InvariantCulture);
                                model.longitude = current.Longitude.ToString(CultureInfo.InvariantCulture);
                                model.pinType = "CurrentLocType";
                                pinsList.Add(model);

                            }
                            // Android publishes the friend pins now, before services load, and
                            // assigns them again on the UI thread. iOS has no CustomPin yet at
                            // this point.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                customPins = pins;

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    customPins = pins;

                                });
                            }


                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(friendsResponse.error, "Login Error", "Okay");
                        }
                    }
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                }
            }
            catch (Exception ex)
            {

                // An exception from the request, the JSON, a coordinate or a check-in time is
                // shown with its message. friendsList keeps the rows added before it.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
            return friendsList;
        }


        /// <summary>
        /// Builds text from the day, the current culture's genitive name for the month and the
        /// year, with no separators. It parses that with the current culture, then formats and
        /// reparses it through the short date pattern. MM is 1-based, so an MM of 0 indexes the
        /// array at -1 and throws IndexOutOfRangeException.
        /// </summary>
        public static DateTime GetDate(int dd, int MM, int yyyy)
        {
            string[] monthNames = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthGenitiveNames;
            string dateText = dd + monthNames[MM - 1] + yyyy;
            string shortDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            return DateTime.Parse(Convert.ToDateTime(dateText).ToString(shortDatePattern));
        }
        /// <summary>
        /// Posts the checkin_service_list action, numbers the services, stores them in
        /// Constants.ServiceList, and adds a pin for each service and for the current location.
        /// Everything is published through customPins and CustomPinsList. Because it appends to
        /// pins and pinsList as GetFriends left them, it must run right after GetFriends. It
        /// returns pins and also stores it in Constants.customPins, even when the request fails.
        /// </summary>
        public async Task<List<CustomPin>> GetCheckinServices()
        {
            try
            {
                if (IsShowLoader)
                {
                    UserDialogs.Instance.ShowLoading("Please be patient while we fetch all pawsome dog friendly places for you!");
                    IsShowLoader = false;
                }
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        // Only the action name is sent; no user id goes with this request.
                        var formContent = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("action", "checkin_service_list"),
                        });

                        var Result = await client.PostAsync(Settings.ApiUrl, formContent);

                        var response = Result.Content.ReadAsStringAsync().Result;

                        AddServicesModel servicesResponse = JsonConvert.DeserializeObject<AddServicesModel>(response);
                        AddServicesModel = servicesResponse;


                        if (servicesResponse.isSuccess)
                        {

                            int id = 0;
                            int itemIndex = 0;
                            // ItemId is the service's position in the response as text, "0" for
                            // the first. Pins carry it, and GetData looks the entry up in
                            // Constants.ServiceList by ItemId.
                            foreach (AddServicesListModel model in servicesResponse.service)
                            {
                                model.ItemId = itemIndex.ToString();
                                itemIndex++;
                            }
                            // A new list holding the same model objects, made after numbering, so
                            // the ItemId values are already set in it.
                            Constants.ServiceList = new List<AddServicesListModel>(servicesResponse.service);


                            // Services are handled after friends. On iOS their models follow the
                            // friend models in pinsList; on Android their pins follow the friend
                            // pins.
                            foreach (var service in servicesResponse.service)
                            {
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    IOSCustomPinModel model = new IOSCustomPinModel();
                                    model.address = service.address;
                                    model.post_title = service.post_title;
                                    model.latitude = service.latitude;
                                    model.longitude = service.longitude;
                                    model.website = service.website;
                                    model.icons = service.icons;
                                    model.pinType = "servicetype";
                                    model.placecategory = service.placecategory;
                                    model.ItemId = service.ItemId;
                                    pinsList.Add(model);
                                }
                                else
                                {
                                    // On Android, numbering starts from zero again in this method,
                                    // so service pins get ids 1 to m, counted separately from the
                                    // friend-pin ids set in GetFriends.
                                    id++;
                                    // Parsed with the invariant culture as for friend pins. Each
                                    // Android service pin also carries a Xamarin.Forms Pin with
                                    // the same label and position.
                                    Position position = new Position(Convert.ToDouble(service.latitude, CultureInfo.InvariantCulture), Convert.ToDouble(service.longitude, CultureInfo.InvariantCulture));
                                    pins.Add(new CustomPin
                                    {
                                        Address = service.address,
                                        Id = id.ToString(),
                                        Label = service.post_title,
                                        Position = position,
                                        Type = PinType.Place,
                                        Website = service.website,
                                        icons = service.icons,
                                        pintype = "servicetype",
                                        placecategory = service.placecategory,
                                        ItemId = service.ItemId,
                                        Pin = new Pin()
                                        {
                                            Label = service.post_title,
                                            Position = position
                                        }
                                    });

                                }
                            }
                            // id moves one past the last service. With three services on Android,
                            // service pins are 1 to 3 and the current-position pin is 4. On iOS,
                            // where the service loop does not count, id becomes 1 here and the
                            // pinsList pins below get 2, 3 and so on.
                            id++;
                            var locator = CrossGeolocator.Current;
                            locator.DesiredAccuracy = 50;

                            // A second reading of the last known location, which replaces the one
                            // GetFriends stored.
                            Settings.currentPosition = await locator.GetLastKnownLocationAsync();
                            // currentOrDefault falls back to default(Position), which is (0,0), when
                            // the device has no last known location.
                            Position currentOrDefault = Settings.currentPosition != null ? new Position(Settings.currentPosition.Latitude, Settings.currentPosition.Longitude) : default(Position);
                            // iOS gets its current-position pin from the model GetFriends put in pinsList.
                            if (Settings.currentPosition != null && Device.RuntimePlatform != Device.iOS)
                            {
                                var position = Settings.currentPosition;
                                Position current = new Position(position.Latitude, position.Longitude);

                                pins.Add(new CustomPin
                                {
                                    Address = "",
                                    Id = id.ToString(),
                                    Label = "Current Position",
                                    Position = current,
                                    Type = PinType.Place,
                                    Website = "",
                                    icons = "",
                                    pintype = "CurrentLocType",
                                    Pin = new Pin()
                                    {
                                        Label = "Current Position",
                                        Position = current
                                    }
                                });

                            }
                            // On iOS, pinsList holds models from GetFriends (friend check-ins and
                            // the current location) plus the service models added above. Each one
                            // becomes a CustomPin with the next running id.
                            foreach (IOSCustomPinModel model in pinsList)
                            {
                                id++;

                                // The position is parsed from the model's strings for every entry,
                                // the current-location model included.
                                Position position = new Position(Convert.ToDouble(model.latitude, CultureInfo.InvariantCulture), Convert.ToDouble(model.longitude, CultureInfo.InvariantCulture));

                                CustomPin pin = new CustomPin();
                                if (model.pinType == "servicetype")
                                {
                                    pin.Address = model.address;
                                    pin.Id = id.ToString();
                                    pin.Label = model.post_title;
                                    pin.Position = position;
                                    pin.Type = PinType.Place;
                                    pin.pintype = "servicetype";
                                    pin.location = model.address;
                                    pin.Website = model.website;
                                    pin.icons = model.icons;
                                    pin.placecategory = model.placecategory;
                                    pin.ItemId = model.ItemId;
                                    pin.Pin = new Pin()
                                    {
                                        Position = position,
                                        Label = model.post_title
                                    };
                                }
                                else if (model.pinType == "CurrentLocType")
                                {
                                    pin.Address = model.address;
                                    pin.Id = id.ToString();
                                    pin.Label = "Current Position";
                                    // Uses currentOrDefault from this method's reading rather than
                                    // the coordinates stored in the model by GetFriends.
                                    pin.Position = currentOrDefault;
                                    pin.Type = PinType.Place;
                                    pin.pintype = "CurrentLocType";
                                    pin.location = model.address;
                                    pin.Website = model.website;
                                    pin.icons = model.icons;
                                    pin.Pin = new Pin()
                                    {
                                        Position = currentOrDefault,
                                        Label = "Current Position"
                                    };
                                }
                                else
                                {
                                    // Models of any other pinType, which in this file are the
                                    // friend models from GetFriends, become check-in pins. Their
                                    // labels use the display time already written into status.
                                    pin.Address = "CheckIn Address : " + model.location;
                                    pin.Id = id.ToString();
                                    pin.Label = "CheckIn Time : " + model.status;
                                    pin.Position = position;
                                    pin.dog_image = model.dog_image;
                                    pin.dog_name = model.name;
                                    pin.Type = PinType.Place;
                                    pin.checkin = model.status;
                                    pin.location = model.address;
                                    pin.Website = model.website;
                                    pin.icons = model.icons;
                                    pin.pintype = "Chikintype";
                                    pin.placecategory = model.placecategory;
                                    pin.ItemId = model.ItemId;
                                    pin.Pin = new Pin()
                                    {
                                        Position = position,
                                        Label = model.post_title
                                    };
                                }
                                pins.Add(pin);
                            }
                            // A new list: GetFriends already published the field itself.
                            customPins = new List<CustomPin>(pins);
                            // On the UI thread the property is set to pins itself, and
                            // CustomPinsList gets its own copy. The second map therefore does not
                            // share a list object with the first.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                customPins=pins;
                                CustomPinsList = new List<CustomPin>(customPins);
                            });


                            UserDialogs.Instance.HideLoading();
                            IsShowLoader = false;
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync(servicesResponse.error, "Login Error", "Okay");
                        }
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                }

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
            // Runs after each of the paths above: success, server error, no network or a caught
            // exception. On failure Constants.customPins gets the pins list as it stands, possibly
            // empty or partial.
            Constants.customPins =pins;
            return pins;
        }
        /// <summary>
        /// Checks in at the place whose id OnSelectingItem stored in PlaceID. It fetches the
        /// place's details, posts the check-in and returns to the main grid. On success it shows a
        /// single pin at the place, then navigates to Find My Friends, which reloads friends and
        /// services and replaces that pin list. obj only serves as a null guard; its value is not
        /// otherwise used.
        /// </summary>
        public async void OnCheckIn(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }
                // getPlaceDetails returns null on any failure. PostCheckIn then returns an empty
                // string, that deserializes to null, and the method ends in the catch below,
                // which reports the failed check-in.
                Place place = await getPlaceDetails(PlaceID);

                var response = await PostCheckIn(place);

                // The reply is read as a LoginResponse, and only its isSuccess flag is used.
                LoginResponse checkInResponse = JsonConvert.DeserializeObject<LoginResponse>(response);

                // The main grid comes back before success is checked, so a check-in the server
                // rejects also closes the detail panel.
                GridMain = true;
                GridSub = false;
                if (checkInResponse.isSuccess)
                {
                    Position position = new Position(place.Latitude, place.Longitude);
                    // A local list that hides the pins field, so the shared friend and service
                    // pins are not touched here.
                    List<CustomPin> pins = new List<CustomPin>();
                    pins.Add(new CustomPin
                    {
                        Address = string.Empty,
                        Id = "1",
                        Label = string.Empty,
                        Position = position,
                        Type = PinType.Place,
                    });
                    customPins = pins;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        customPins = pins;
                    });
                    await UserDialogs.Instance.AlertAsync("You are successfully checked in.", "Checkin Success.", "Okay");

                    await PageNavigation(ApplicationActivity.FindMyFriendsView);


                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("Checkin Failed, Please try again.", "Checkin Failed", "Okay");
                }
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync("Checkin Failed, Please try again.", "Checkin Failed", "Okay");
            }
        }
        #endregion


        #region Public Function

        /// <summary>
        /// The parameter must be the exact name of an ApplicationActivity member, for example
        /// "CheckInView", and parsing is case-sensitive. A name that does not match throws inside
        /// the try, which ends the call without navigating.
        /// </summary>
        public async void OnNavigationAsync(object obj)
        {
            try
            {
                string navigation = obj as string;
                if (string.IsNullOrEmpty(navigation))
                {
                    return;
                }
                ApplicationActivity navigatingTo = (ApplicationActivity)Enum.Parse(typeof(ApplicationActivity), navigation);
                await PageNavigation(navigatingTo);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Copies the selected ShowCheckIn row into Name, Address and PlaceID and opens the detail
        /// panel. It then loads the place on the UI thread to center the second map on it. An
        /// object of another type throws InvalidCastException at the cast, which is caught before
        /// any state changes.
        /// </summary>
        public void OnSelectingItem(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }
                CheckInItemSelected = (ShowCheckIn)obj;
                Name = CheckInItemSelected.Place;
                Address = CheckInItemSelected.Address;
                PlaceID = CheckInItemSelected.Place_id;
                GridMain = false;
                GridSub = true;

                // The lambda runs later on the UI thread, outside this method's try/catch. When
                // the details fail, PlaceData is null and the map is left as it is.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PlaceData = await getPlaceDetails(PlaceID);
                    if (PlaceData == null)
                        return;
                    Position position = new Position(PlaceData.Latitude, PlaceData.Longitude);
                    CustomPin pin = new CustomPin()
                    {
                        Id = "1",
                        Position = position,
                        Type = PinType.Place,
                        Address = PlaceData.Name,
                        Label = string.Empty
                    };
                    CustomPinsList = new List<CustomPin>() { pin };
                    MapSpanSearchFriendsView = MapSpan.FromCenterAndRadius(position, Distance.FromMiles(1.0));
                });

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Only swaps the grids back; PlaceID, Name and Address keep the last selection.
        /// </summary>
        public void OnClosingTab(object obj)
        {
            try
            {
                GridMain = true;
                GridSub = false;
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Switches the view flags for the three states. Only FindMyFriendsView loads data,
        /// awaiting GetFriends and then GetCheckinServices. FriendListView shows the back arrow and
        /// leaves IsCheckinActive unchanged, and any value not listed falls through the switch with
        /// no change.
        /// </summary>
        private async Task PageNavigation(ApplicationActivity page)
        {
            try
            {
                switch (page)
                {
                    case ApplicationActivity.FindMyFriendsView:
                        IsFindMyFriendsVisible = true;
                        IsFriendsListViewVisible = IsBackArrowVisible = IsCheckInViewVisible = false;
                        IsCheckinActive = true;

                        // Friends load before services, as in OnPagePreparing.
                        GetFriendsList = await GetFriends();
                        await GetCheckinServices();



                        break;
                    case ApplicationActivity.CheckInView:
                        IsCheckInViewVisible = true;
                        IsFriendsListViewVisible = IsBackArrowVisible = IsFindMyFriendsVisible = false;
                        IsCheckinActive = false;
                        break;
                    case ApplicationActivity.FriendListView:
                        IsBackArrowVisible = IsFriendsListViewVisible = true;
                        IsCheckInViewVisible = IsFindMyFriendsVisible = false;
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// A null parameter keeps the current SearchText, so the search can run on the bound text.
        /// A parameter that is not a string sets SearchText to null through the as cast.
        /// </summary>
        private async void OnSearchAsync(object obj)
        {
            if (obj != null)
            {
                SearchText = obj as string;
            }
            SearchResultList = await GetSearchList(SearchText);
        }

        /// <summary>
        /// Turns each autocomplete prediction into a ShowCheckIn row with a fixed location icon,
        /// the main text as Place, the full description as Address, and the place id. Null or empty
        /// text returns null rather than an empty collection. A failed lookup or zero predictions
        /// return an empty collection.
        /// </summary>
        private async Task<ObservableCollection<ShowCheckIn>> GetSearchList(string searchText)
        {
            ObservableCollection<ShowCheckIn> searchResultList = new ObservableCollection<ShowCheckIn>();
            try
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    return null;
                }
                AutoCompleteResult findResults = await GetPlaces(searchText);
                if (findResults != null && findResults.AutoCompletePlaces.Count > 0)
                {
                    foreach (AutoCompletePrediction prediction in findResults.AutoCompletePlaces)
                    {
                        ShowCheckIn row = new ShowCheckIn
                        {
                            PlaceImage = ImageSource.FromFile("icon_checkinlocation"),
                            Place = prediction.Structured_Formatting.Main_Text,
                            Address = prediction.Description,
                            Place_id = prediction.Place_ID
                        };
                        searchResultList.Add(row);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return searchResultList;
        }
        /// <summary>
        /// The search text is escaped with EscapeDataString, so "dog park" is sent as dog%20park.
        /// The key is appended as the last query parameter.
        /// </summary>
        private string CreateAutoCompleteRequestUri(string searchText)
        {
            var apikey = "YOUR_GOOGLE_MAPS_API_KEY";
            var url = Settings.PlacesApiUrl + "autocomplete/json";
            return url + "?input=" + Uri.EscapeDataString(searchText) + "&key=" + apikey;
        }
        /// <summary>
        /// Builds the details request for one place id under Settings.PlacesApiUrl, escaping the id
        /// with EscapeUriString.
        /// </summary>
        private string CreateDetailsRequestUri(string place_id)
        {
            var apikey = "YOUR_GOOGLE_MAPS_API_KEY";
            var url = Settings.PlacesApiUrl + "details/json";
            return url + "?place_id=" + Uri.EscapeUriString(place_id) + "&key=" + apikey;
        }
        /// <summary>
        /// Returns null for a non-success status, a body equal to "ERROR", or any exception,
        /// including malformed JSON or a failing Place constructor. Otherwise it returns a Place
        /// built from the parsed JSON object. OnSelectingItem and OnCheckIn both rely on that null.
        /// </summary>
        private async Task<Place> getPlaceDetails(string placeid)
        {
            try
            {
                string requestUri = CreateDetailsRequestUri(placeid);
                using HttpClient http = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                using HttpResponseMessage response = await http.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                    return null;

                string content = await response.Content.ReadAsStringAsync();

                if (content == "ERROR")
                    return null;

                return new Place(JObject.Parse(content));
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Follows the same null rules as getPlaceDetails, but deserializes the body into
        /// AutoCompleteResult.
        /// </summary>
        private async Task<AutoCompleteResult> GetPlaces(string newTextValue)
        {
            try
            {
                string requestUri = CreateAutoCompleteRequestUri(newTextValue);
                using HttpClient http = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                using HttpResponseMessage response = await http.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                    return null;

                string content = await response.Content.ReadAsStringAsync();

                if (content == "ERROR")
                    return null;
                return JsonConvert.DeserializeObject<AutoCompleteResult>(content);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Builds the check-in time from StartDate and StartTime, converts it to UTC, and posts it
        /// with the place's coordinates and name as form fields. It returns the raw response text,
        /// or an empty string if anything in the request throws, a null place included.
        /// </summary>
        private async Task<string> PostCheckIn(Place place)
        {
            DateTime localCheckIn;
            TimeSpan noTimeChosen = new TimeSpan(0, 0, 0);
            string checkInText = string.Empty;
            // A StartTime of exactly zero means no time was chosen, so the current time of day is
            // used instead. With StartDate at midnight and the clock at 10:15:30, localCheckIn is
            // 10:15:30 on StartDate.
            if (StartTime == noTimeChosen)
            {
                localCheckIn = StartDate + DateTime.Now.TimeOfDay;

                checkInText = localCheckIn.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            }
            else
            {
                localCheckIn = StartDate + StartTime;
                checkInText = localCheckIn.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            // Parsing the string back gives an Unspecified kind, which ConvertTime treats as local
            // time before converting to UTC. For example, 15:30 at UTC+2 is sent as 13:30. The
            // round trip through the string also drops fractions of a second. The text is in the
            // Gregorian form the server reads, whatever the phone's culture.
            var checkInUtc = TimeZoneInfo.ConvertTime(Convert.ToDateTime(checkInText, CultureInfo.InvariantCulture), TimeZoneInfo.Utc);
            checkInText = checkInUtc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            try
            {
                using (var client = new HttpClient())

                {
                    // Coordinates are written with the invariant culture, so a decimal point is
                    // sent whatever the phone's culture.
                    var formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("action", "checkin"),
                        new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                        new KeyValuePair<string, string>("latitude", place.Latitude.ToString(CultureInfo.InvariantCulture)),
                        new KeyValuePair<string, string>("longitude", place.Longitude.ToString(CultureInfo.InvariantCulture)),
                        new KeyValuePair<string, string>("checkin_datetime", checkInText),
                        new KeyValuePair<string, string>("checkin_location", place.Name)
                    });

                    // The response text is returned whatever the HTTP status. OnCheckIn judges
                    // success only from its isSuccess field.
                    var Result = await client.PostAsync(Settings.ApiUrl, formContent);


                    return await Result.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ioex)
            {
                return string.Empty;
            }
        }
        #region FurryFeature

        

        ObservableCollection<FeatureModel> _FurryFeatureList = new ObservableCollection<FeatureModel>();
        /// <summary>
        /// Rat1 to Rat5 and NoRat1 to NoRat5 form five pairs that GetData keeps opposite for
        /// ratings "0" to "5".
        /// </summary>
        bool _Rat1;
        bool _NoRat1;
        bool _Rat2;
        bool _NoRat2;
        bool _Rat3;
        bool _NoRat3;
        bool _Rat4;
        bool _NoRat4;
        bool _Rat5;
        bool _NoRat5;
        int _FurryImageHeight;
        int _FurryImageWidth;
        string _FurryImage;
        string _CategoryName;
        string _PostTitle;
        string _Reviews;
        string _DistanceFromYou;
        /// <summary>
        /// Starts at the same color GetData uses for an empty placecategory.
        /// </summary>
        string _CateGoryColor = "#1eabc7";
        /// <summary>
        /// A plain public field, set by GetData from the selected service and not announced through
        /// OnPropertyChanged.
        /// </summary>
        public string Website = string.Empty;

        public ObservableCollection<FeatureModel> FurryFeatureList
        {
            get { return _FurryFeatureList; }
            set
            {
                _FurryFeatureList = value;
                OnPropertyChanged(nameof(FurryFeatureList));
            }
        }

        public bool Rat1
        {
            get { return _Rat1; }
            set
            {
                _Rat1 = value;
                OnPropertyChanged(nameof(Rat1));
            }
        }
        public bool NoRat1
        {
            get { return _NoRat1; }
            set
            {
                _NoRat1 = value;
                OnPropertyChanged(nameof(NoRat1));
            }
        }
        public bool Rat2
        {
            get { return _Rat2; }
            set
            {
                _Rat2 = value;
                OnPropertyChanged(nameof(Rat2));
            }
        }
        public bool NoRat2
        {
            get { return _NoRat2; }
            set
            {
                _NoRat2 = value;
                OnPropertyChanged(nameof(NoRat2));
            }
        }
        public bool Rat3
        {
            get { return _Rat3; }
            set
            {
                _Rat3 = value;
                OnPropertyChanged(nameof(Rat3));
            }
        }
        public bool NoRat3
        {
            get { return _NoRat3; }
            set
            {
                _NoRat3 = value;
                OnPropertyChanged(nameof(NoRat3));
            }
        }
        public bool Rat4
        {
            get { return _Rat4; }
            set
            {
                _Rat4 = value;
                OnPropertyChanged(nameof(Rat4));
            }
        }
        public bool NoRat4
        {
            get { return _NoRat4; }
            set
            {
                _NoRat4 = value;
                OnPropertyChanged(nameof(NoRat4));
            }
        }
        public bool Rat5
        {
            get { return _Rat5; }
            set
            {
                _Rat5 = value;
                OnPropertyChanged(nameof(Rat5));
            }
        }
        public bool NoRat5
        {
            get { return _NoRat5; }
            set
            {
                _NoRat5 = value;
                OnPropertyChanged(nameof(NoRat5));
            }
        }

        public int FurryImageHeight
        {
            get { return _FurryImageHeight; }
            set
            {
                _FurryImageHeight = value;
                OnPropertyChanged(nameof(FurryImageHeight));
            }
        }
        public int FurryImageWidth
        {
            get { return _FurryImageWidth; }
            set
            {
                _FurryImageWidth = value;
                OnPropertyChanged(nameof(FurryImageWidth));
            }
        }
        public string FurryImage
        {
            get { return _FurryImage; }
            set
            {
                _FurryImage = value;
                OnPropertyChanged(nameof(FurryImage));
            }
        }
        public string CategoryName
        {
            get { return _CategoryName; }
            set
            {
                _CategoryName = value;
                OnPropertyChanged(nameof(CategoryName));
            }
        }
        public string PostTitle
        {
            get { return _PostTitle; }
            set
            {
                _PostTitle = value;
                OnPropertyChanged(nameof(PostTitle));
            }
        }
        public string Reviews
        {
            get { return _Reviews; }
            set
            {
                _Reviews = value;
                OnPropertyChanged(nameof(Reviews));
            }
        }
        public string DistanceFromYou
        {
            get { return _DistanceFromYou; }
            set
            {
                _DistanceFromYou = value;
                OnPropertyChanged(nameof(DistanceFromYou));
            }
        }

        public string CateGoryColor
        {
            get { return _CateGoryColor; }
            set
            {
                _CateGoryColor = value;
                OnPropertyChanged(nameof(CateGoryColor));
            }
        }

        /// <summary>
        /// Fills the detail fields from the entry in Constants.ServiceList whose ItemId equals
        /// Constants.SelectedItemId, but only when Constants.Selectedplacecategory is non-empty. It
        /// expects GetCheckinServices to have filled that list and the id to match an entry. It
        /// then sizes the image, builds the distance text, sets the five Rat and NoRat pairs, picks
        /// the category color and builds the feature list.
        /// </summary>
        public async void GetData()
        {
            
            if (!string.IsNullOrEmpty(Constants.Selectedplacecategory))
            {
                // FirstOrDefault takes the first match; GetCheckinServices numbers ItemId values
                // uniquely within one response.
                AddServicesListModel ServiceItem = Constants.ServiceList.Where(a => a.ItemId == Constants.SelectedItemId).FirstOrDefault();

                CategoryName = ServiceItem.category_name;
                PostTitle = ServiceItem.post_title;
                Reviews = ServiceItem.rating_count + " Reviews";
                FurryImage = ServiceItem.featured_image;
                // The image is 38 percent of the page width using integer division, and its height
                // is 45 units less. A 400-wide page gives 152 by 107.
                var CurrentPageWidth = Convert.ToInt32(Application.Current.MainPage.Width);
                var FurryLayoutWidth = (CurrentPageWidth * 38) / 100;
                var FurryLayoutHeight = FurryLayoutWidth - 45;
                FurryImageHeight = FurryLayoutHeight;
                FurryImageWidth = FurryLayoutWidth;
                Website = ServiceItem.website;

                // Essentials returns null when the device has no cached location, and the distance
                // is then left out.
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    var deviceLatitude = location.Latitude;
                    var deviceLongitude = location.Longitude;
                    // Coordinates are parsed with the invariant culture before CalculateDistance,
                    // which returns the distance as text.
                    var distanceKm = Utility.Utility.CalculateDistance(Convert.ToDouble(ServiceItem.latitude, CultureInfo.InvariantCulture),Convert.ToDouble(ServiceItem.longitude, CultureInfo.InvariantCulture), deviceLatitude, deviceLongitude);

                    // Below 1, the full text is kept, so "0.42" shows as "0.42kms  from you".
                    // Otherwise the decimals are cut without rounding, so "12.78" becomes "12kms
                    // from you". Text with no point is used as it is.
                    var distanceParts = distanceKm.Split('.');
                    if (distanceParts.Count() > 1)
                    {
                        if (distanceParts[0] == "0")
                        {
                            DistanceFromYou = distanceKm + "kms  from you";
                        }
                        else
                        {
                            DistanceFromYou = distanceParts[0] + "kms  from you";
                        }
                    }
                    else
                    {
                        DistanceFromYou = distanceKm + "kms  from you";
                    }
                }
                string FinalPoiRatings = string.Empty;

                // overall_rating is text, and only the part before the first point counts, without
                // rounding, so "3.8" becomes "3".
                var DecideRatings = ServiceItem.overall_rating.Split('.');

                if (DecideRatings.Count() > 1)
                {
                    if (DecideRatings[0] == "0")
                    {
                        FinalPoiRatings = "0";
                    }
                    else
                    {
                        FinalPoiRatings = DecideRatings[0];
                    }
                }
                else
                {
                    FinalPoiRatings = DecideRatings[0];
                }
                // Each rating from "0" to "5" sets Rat1 up to that number true and the remaining
                // Rat flags false, with each NoRat the opposite. For "3", Rat1 to Rat3 plus NoRat4
                // and NoRat5 are true. Any other text, such as "7", leaves all ten flags as they
                // were.
                if (FinalPoiRatings == "0")
                {
                    Rat1 = false;
                    NoRat1 = true;

                    Rat2 = false;
                    NoRat2 = true;

                    Rat3 = false;
                    NoRat3 = true;

                    Rat4 = false;
                    NoRat4 = true;

                    Rat5 = false;
                    NoRat5 = true;
                }
                if (FinalPoiRatings == "1")
                {
                    Rat1 = true;
                    NoRat1 = false;

                    Rat2 = false;
                    NoRat2 = true;

                    Rat3 = false;
                    NoRat3 = true;

                    Rat4 = false;
                    NoRat4 = true;

                    Rat5 = false;
                    NoRat5 = true;
                }
                if (FinalPoiRatings == "2")
                {
                    Rat1 = true;
                    NoRat1 = false;

                    Rat2 = true;
                    NoRat2 = false;

                    Rat3 = false;
                    NoRat3 = true;

                    Rat4 = false;
                    NoRat4 = true;

                    Rat5 = false;
                    NoRat5 = true;
                }
                if (FinalPoiRatings == "3")
                {
                    Rat1 = true;
                    NoRat1 = false;

                    Rat2 = true;
                    NoRat2 = false;

                    Rat3 = true;
                    NoRat3 = false;

                    Rat4 = false;
                    NoRat4 = true;

                    Rat5 = false;
                    NoRat5 = true;
                }
                if (FinalPoiRatings == "4")
                {
                    Rat1 = true;
                    NoRat1 = false;

                    Rat2 = true;
                    NoRat2 = false;

                    Rat3 = true;
                    NoRat3 = false;

                    Rat4 = true;
                    NoRat4 = false;

                    Rat5 = false;
                    NoRat5 = true;
                }
                if (FinalPoiRatings == "5")
                {
                    Rat1 = true;
                    NoRat1 = false;

                    Rat2 = true;
                    NoRat2 = false;

                    Rat3 = true;
                    NoRat3 = false;

                    Rat4 = true;
                    NoRat4 = false;

                    Rat5 = true;
                    NoRat5 = false;
                }
                // The color follows placecategory by exact text match against a fixed set of
                // codes. A null or empty category resets to the default color, and a code not
                // listed keeps the color from the previous call.
                if (string.IsNullOrEmpty(ServiceItem.placecategory))
                {
                    CateGoryColor = "#1eabc7";
                }
                else if (ServiceItem.placecategory == "816")
                {
                    CateGoryColor = "#000000";
                }
                else if (ServiceItem.placecategory == "22")
                {
                    CateGoryColor = "#ffe6ed";
                }
                else if (ServiceItem.placecategory == "88")
                {
                    CateGoryColor = "#ff99ff";
                }
                else if (ServiceItem.placecategory == "422")
                {
                    CateGoryColor = "#111880";
                }
                else if (ServiceItem.placecategory == "232")
                {
                    CateGoryColor = "#18e9f0";
                }
                else if (ServiceItem.placecategory == "86")
                {
                    CateGoryColor = "#f06e3e";
                }

                else if (ServiceItem.placecategory == "513")
                {
                    CateGoryColor = "#ffcc00";
                }
                else if (ServiceItem.placecategory == "514")
                {
                    CateGoryColor = "#38a629";
                }
                else if (ServiceItem.placecategory == "89")
                {
                    CateGoryColor = "#ce2dfa";
                }
                else if (ServiceItem.placecategory == "535")
                {
                    CateGoryColor = "#faad39";
                }
                else if (ServiceItem.placecategory == "427")
                {
                    CateGoryColor = "#940101";
                }
                else if (ServiceItem.placecategory == "83")
                {
                    CateGoryColor = "#6e29c2";
                }
                else if (ServiceItem.placecategory == "111")
                {
                    CateGoryColor = "#155214";
                }

                else if (ServiceItem.placecategory == "512")
                {
                    CateGoryColor = "#ff9edf";
                }
                else if (ServiceItem.placecategory == "827")
                {
                    CateGoryColor = "#a63333";
                }
                else if (ServiceItem.placecategory == "85")
                {
                    CateGoryColor = "#22b1c7";
                }
                else if (ServiceItem.placecategory == "87")
                {
                    CateGoryColor = "#22c75c";
                }
                else if (ServiceItem.placecategory == "350")
                {
                    CateGoryColor = "#ffd747";
                }

                else if (ServiceItem.placecategory == "419")
                {
                    CateGoryColor = "#3c6dcf";
                }
                else if (ServiceItem.placecategory == "82")
                {
                    CateGoryColor = "#46bfeb";
                }
                else if (ServiceItem.placecategory == "789")
                {
                    CateGoryColor = "#eb4731";
                }
                else if (ServiceItem.placecategory == "84")
                {
                    CateGoryColor = "#de1d1d";
                }
                // Each feature with a non-empty label is added in a fixed order with a fixed Id
                // from 1 to 11, so an Id marks the kind of feature, not its position. A place with
                // only the small and bed features yields Ids 2 and 6.
                List<FeatureModel> featurelist = new List<FeatureModel>();

                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_large_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 1,
                        ImageText = ServiceItem.furryfeatures.pet_large_label,
                        FurryImage = ServiceItem.furryfeatures.pet_large,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_small_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 2,
                        ImageText = ServiceItem.furryfeatures.pet_small_label,
                        FurryImage = ServiceItem.furryfeatures.pet_small,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_multiple_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 3,
                        ImageText = ServiceItem.furryfeatures.pet_multiple_label,
                        FurryImage = ServiceItem.furryfeatures.pet_multiple,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_fenced_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 4,
                        ImageText = ServiceItem.furryfeatures.pet_fenced_label,
                        FurryImage = ServiceItem.furryfeatures.pet_fenced,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_fee_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 5,
                        ImageText = ServiceItem.furryfeatures.pet_fee_label,
                        FurryImage = ServiceItem.furryfeatures.pet_fee,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_bed_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 6,
                        ImageText = ServiceItem.furryfeatures.pet_bed_label,
                        FurryImage = ServiceItem.furryfeatures.pet_bed,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_water_bowl_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 7,
                        ImageText = ServiceItem.furryfeatures.pet_water_bowl_label,
                        FurryImage = ServiceItem.furryfeatures.pet_water_bowl,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_inside_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 8,
                        ImageText = ServiceItem.furryfeatures.pet_inside_label,
                        FurryImage = ServiceItem.furryfeatures.pet_inside,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_treats_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 9,
                        ImageText = ServiceItem.furryfeatures.pet_treats_label,
                        FurryImage = ServiceItem.furryfeatures.pet_treats,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_outdoor_covered_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 10,
                        ImageText = ServiceItem.furryfeatures.pet_outdoor_covered_label,
                        FurryImage = ServiceItem.furryfeatures.pet_outdoor_covered,
                    };
                    featurelist.Add(feature);
                }
                if (!string.IsNullOrEmpty(ServiceItem.furryfeatures.pet_agility_equipment_label))
                {
                    FeatureModel feature = new FeatureModel
                    {
                        Id = 11,
                        ImageText = ServiceItem.furryfeatures.pet_agility_equipment_label,
                        FurryImage = ServiceItem.furryfeatures.pet_agility_equipment,
                    };
                    featurelist.Add(feature);
                }
                // Replaced as a new collection, so a single change notification covers the whole
                // set.
                FurryFeatureList = new ObservableCollection<FeatureModel>(featurelist);
            }
        }
        #endregion
    }
}
