/*
 * Backs a four-tab friends screen with search, friends, friend requests and message rooms. Each
 * server call is one form-encoded POST to Settings.ApiUrl. An "action" field picks the operation,
 * and user-specific calls add Settings.Psy_UserId as user_id. The JSON reply's isSuccess flag
 * decides between filling a bound ObservableCollection and showing an alert. PageNavigation flips
 * paired visibility and highlight flags so one tab shows at a time, then reloads that tab's list.
 * Row commands (add, unfriend, accept, reject) receive the tapped row as their parameter and
 * change the bound collections in place on success.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Norrabex.Common.Command;
using Norrabex.Common.Enumerators;
using Norrabex.Helpers;
using Norrabex.Models;
using Norrabex.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    /// <summary>
    /// Every property setter raises OnPropertyChanged with its own name, so the bound view
    /// refreshes on each assignment, even when the value is unchanged.
    /// </summary>
    public class FriendsViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept from the constructor and used only to push the new-message page modally.
        /// </summary>
        INavigation _navigation;

        /// <summary>
        /// Which tab's view is shown. Each PageNavigation case assigns all four of these, so the
        /// previous tab's flag is always cleared.
        /// </summary>
        bool _isSearchFriendsViewVisible, _isFriendRequestsViewVisible, _isFriendsViewVisible, _isFriendsMessagesViewVisible;
        /// <summary>
        /// Council picker source. It stays null until the council/breed reply succeeds, and then
        /// starts with "All".
        /// </summary>
        private ObservableCollection<string> _council;
        /// <summary>
        /// Council filter. Null or "All" means no council filter in GetSearchFriends.
        /// </summary>
        private string _selectedCouncil;
        /// <summary>
        /// Breed picker source, filled the same way as the council list, with "All" first.
        /// </summary>
        private ObservableCollection<string> _breed;
        private string _selectedBreed;
        /// <summary>
        /// Set to the same list instance as ageList by BindSearchPickers.
        /// </summary>
        private List<string> _age;
        private string _selectedAge;
        private List<string> _name;
        private string _selectedName;
        private int _FriendUserId;
        private Friends _SelectedFriend;
        /// <summary>
        /// Initialized to empty collections so the bound lists have a non-null source before the
        /// first loads finish.
        /// </summary>
        ObservableCollection<Friendsinfo> _showFriendsList = new ObservableCollection<Friendsinfo>();
        ObservableCollection<FriendRequestsinfo> _showFriendRequestsList = new ObservableCollection<FriendRequestsinfo>();
        ObservableCollection<Friends> _searchFriendsList = new ObservableCollection<Friends>();
        ObservableCollection<service> _showfriendsMessageList = new ObservableCollection<service>();
        /// <summary>
        /// Kept alongside Age so GetSearchFriends can turn the selected age text back into its
        /// position. The position, not the text, is what gets sent.
        /// </summary>
        List<string> ageList;
        /// <summary>
        /// Tab highlight flags, kept separate from the view visibility flags. PageNavigation sets
        /// both groups together.
        /// </summary>
        bool _isSearchActive, _isRequestsActive, _isFriendsActive, _isMessagesActive;

        /// <summary>
        /// Makes the search tab the starting tab and fills the fixed pickers. It then starts the
        /// friends, requests and council/breed loads. OnPagePreparing is async void and
        /// GetBreedsAndCouncilList's task is not awaited, so the constructor returns before any
        /// reply arrives. The lists and pickers fill later through their property setters.
        /// </summary>
        public FriendsViewModel(INavigation navigation)
        {
            _navigation = navigation;
            Header = "Friends";
            IsSearchFriendsViewVisible = true;
            IsFriendRequestsViewVisible = IsFriendsViewVisible = false;
            IsSearchActive = true;
            IsRequestsActive = false;
            IsFriendsActive = false;
            IsMessagesActive = false;

            // Must run before any search, because GetSearchFriends loops over ageList.
            BindSearchPickers();
            OnPagePreparing();
            GetBreedsAndCouncilList();

            // Each DelegateCommand hands its CommandParameter to the handler. The row commands
            // expect the tapped list item, and the navigation command expects a tab name string.
            OnNavigationCommand = new DelegateCommand(OnNavigationAsync);
            SearchFriendsCommand = new DelegateCommand(OnSearchFriendsAsync);
            CreateMessageCommand = new DelegateCommand(OnCreateMessageAsync);
            UnfriendCommand = new DelegateCommand(OnUnfriendAsync);
            AddFriendCommand = new DelegateCommand(OnAddfriendAsync);
            AcceptCommand = new DelegateCommand(OnAcceptRequestAsync);
            RejectCommand = new DelegateCommand(OnRejectRequestAsync);
        }

        /// <summary>
        /// These properties raise no change notification, so the view sees only the commands
        /// assigned in the constructor.
        /// </summary>
        public DelegateCommand OnNavigationCommand { get; set; }
        public DelegateCommand SearchFriendsCommand { get; set; }
        public DelegateCommand CreateMessageCommand { get; set; }
        public DelegateCommand UnfriendCommand { get; set; }
        public DelegateCommand AddFriendCommand { get; set; }
        public DelegateCommand AcceptCommand { get; set; }
        public DelegateCommand RejectCommand { get; set; }

        /// <summary>
        /// Highlight state for the search tab button.
        /// </summary>
        public bool IsSearchActive
        {
            get => _isSearchActive;
            set
            {
                _isSearchActive = value;
                OnPropertyChanged("IsSearchActive");
            }
        }
        public bool IsRequestsActive
        {
            get => _isRequestsActive;
            set
            {
                _isRequestsActive = value;
                OnPropertyChanged("IsRequestsActive");
            }
        }
        public bool IsMessagesActive
        {
            get => _isMessagesActive;
            set
            {
                _isMessagesActive = value;
                OnPropertyChanged("IsMessagesActive");
            }
        }
        public bool IsFriendsActive
        {
            get => _isFriendsActive;
            set
            {
                _isFriendsActive = value;
                OnPropertyChanged("IsFriendsActive");
            }
        }
        /// <summary>
        /// A load replaces this collection as a whole. Unfriending removes a single item from
        /// whichever instance is current.
        /// </summary>
        public ObservableCollection<Friendsinfo> ShowFriendsList
        {
            get => _showFriendsList;
            set
            {
                _showFriendsList = value;
                OnPropertyChanged("ShowFriendsList");
            }
        }
        /// <summary>
        /// A load replaces this collection as a whole. Accept and reject remove the tapped row from
        /// the current instance by reference.
        /// </summary>
        public ObservableCollection<FriendRequestsinfo> ShowFriendRequestsList
        {
            get => _showFriendRequestsList;
            set
            {
                _showFriendRequestsList = value;
                OnPropertyChanged("ShowFriendRequestsList");
            }
        }
        /// <summary>
        /// OnSearchFriendsAsync assigns GetSearchFriends' result directly, so this becomes null
        /// when a search is blocked for having no filter.
        /// </summary>
        public ObservableCollection<Friends> SearchFriendsList
        {
            get => _searchFriendsList;
            set
            {
                _searchFriendsList = value;
                OnPropertyChanged("SearchFriendsList");
            }
        }
        /// <summary>
        /// Loaded only when the messages tab is opened, not at construction.
        /// </summary>
        public ObservableCollection<service> ShowFriendMessagesList
        {
            get => _showfriendsMessageList;
            set
            { _showfriendsMessageList = value; OnPropertyChanged("ShowFriendMessagesList"); }
        }
        public bool IsSearchFriendsViewVisible
        {
            get => _isSearchFriendsViewVisible;
            set
            {
                _isSearchFriendsViewVisible = value;
                OnPropertyChanged("IsSearchFriendsViewVisible");
            }
        }
        public bool IsFriendRequestsViewVisible
        {
            get => _isFriendRequestsViewVisible;
            set
            {
                _isFriendRequestsViewVisible = value;
                OnPropertyChanged("IsFriendRequestsViewVisible");
            }
        }
        public bool IsFriendsViewVisible
        {
            get => _isFriendsViewVisible;
            set
            {
                _isFriendsViewVisible = value;
                OnPropertyChanged("IsFriendsViewVisible");
            }
        }
        public bool IsFriendsMessagesViewVisible
        {
            get => _isFriendsMessagesViewVisible;
            set
            {
                _isFriendsMessagesViewVisible = value;
                OnPropertyChanged("IsFriendsMessagesViewVisible");
            }
        }
        public ObservableCollection<string> Council
        {
            get => _council;
            set
            {
                _council = value;
                OnPropertyChanged(nameof(Council));
            }
        }
        /// <summary>
        /// The picked council text, sent as is unless it is null or "All".
        /// </summary>
        public string SelectedCouncil
        {
            get => _selectedCouncil;
            set
            {
                _selectedCouncil = value;
                OnPropertyChanged(nameof(SelectedCouncil));
            }
        }
        public ObservableCollection<string> Breed
        {
            get => _breed;
            set
            {
                _breed = value;
                OnPropertyChanged(nameof(Breed));
            }
        }
        /// <summary>
        /// The picked breed text, handled the same way as SelectedCouncil.
        /// </summary>
        public string SelectedBreed
        {
            get => _selectedBreed;
            set
            {
                _selectedBreed = value;
                OnPropertyChanged(nameof(SelectedBreed));
            }
        }
        /// <summary>
        /// The same list object as ageList. The index of the picked entry is what the search sends.
        /// </summary>
        public List<string> Age
        {
            get => _age;
            set
            {
                _age = value;
                OnPropertyChanged(nameof(Age));
            }
        }
        /// <summary>
        /// Matched by exact text against ageList. Null or "All" means no age filter.
        /// </summary>
        public string SelectedAge
        {
            get => _selectedAge;
            set
            {
                _selectedAge = value;
                OnPropertyChanged(nameof(SelectedAge));
            }
        }
        /// <summary>
        /// A fixed list whose first entry is "Name". GetSearchFriends treats only a null
        /// SelectedName as no name filter, so any picked entry, the first included, is sent as
        /// dogname.
        /// </summary>
        public List<string> Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public string SelectedName
        {
            get => _selectedName;
            set
            {
                _selectedName = value;
                OnPropertyChanged(nameof(SelectedName));
            }
        }

        public int FriendUserId
        {
            get => _FriendUserId;
            set
            {
                _FriendUserId = value;
                OnPropertyChanged("FriendUserId");
            }
        }
        public Friends SelectedFriend
        {
            get => _SelectedFriend;
            set
            {
                _SelectedFriend = value;
                OnPropertyChanged("SelectedFriend");
            }
        }

        /// <summary>
        /// Builds both fixed pickers. The order of the age entries matters, because the search
        /// sends an entry's position: "All" is 0, "0-1 year" is 1 and "Over 7 years" is 8.
        /// </summary>
        public void BindSearchPickers()
        {
            ageList = new List<String>();
            
            ageList.Add("All");
            ageList.Add("0-1 year");
            ageList.Add("1-2 years");
            ageList.Add("2-3 years");
            ageList.Add("3-4 years");
            ageList.Add("4-5 years");
            ageList.Add("5-6 years");
            ageList.Add("6-7 years");
            ageList.Add("Over 7 years");

            // Sharing the instance keeps the picker positions and the ageList positions identical.
            Age = ageList;

            Name = new List<string>
            {
                "Name",
                "Buddy Walker",
                "Sumo",
                "Magento",
                "Charlie",
                "Nanna",
                "Aussle",
                "Zamba",
                "Lumi",
                "Molly",
                "Bruno",
                "Dog Lover",
                "Tommy",
                "Leni",
                "LUMINI",
                "Shinki",
                "Miku"
            };
        }
        /// <summary>
        /// Loads friends first, then requests, one after the other. Both getters catch their own
        /// errors and return an empty collection, so neither property is ever set to null here.
        /// </summary>
        public async void OnPagePreparing()
        {
            ShowFriendsList = await GetFriendsList();
            ShowFriendRequestsList = await GetFriendRequestsList();
        }
        /// <summary>
        /// Rebuilds the council and breed pickers from one server call. On any failure the previous
        /// collections are left as they were, so they stay null if the first call fails.
        /// </summary>
        private async Task GetBreedsAndCouncilList()
        {
            try
            {
                // When offline, the request is skipped and only an alert is shown.
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (HttpClient client = new HttpClient())
                    {
                        // This action needs no user_id, so the lists it fetches are not per user.
                        var content = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("action", "all_councils_breeds_search"),
                    });

                        var response = await client.PostAsync(Settings.ApiUrl, content);
                        // The HTTP status code is not checked. Success is decided only by
                        // isSuccess in the body. A body that cannot be parsed, or parses to null,
                        // ends in the catch alert.
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        CouncilAndBreedModel obj_response = JsonConvert.DeserializeObject<CouncilAndBreedModel>(responseJson);
                        if (obj_response.isSuccess)
                        {
                            // New instances are assigned before filling, so the pickers bind to
                            // them first and then pick up each Add as a collection change.
                            Council = new ObservableCollection<string>();
                            Breed = new ObservableCollection<string>();
                            // "All" goes first so GetSearchFriends can map it to no filter.
                            Council.Add("All");
                            Breed.Add("All");
                            foreach (string item in obj_response.councils)
                            {
                                Council.Add(item);
                            }
                            foreach (string item in obj_response.breeds)
                            {
                                Breed.Add(item);
                            }
                        }
                        else
                        {
                            // Shows the server's own error text.
                            await UserDialogs.Instance.AlertAsync(obj_response.error, "Login Error", "Okay");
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
                // Any exception, such as a network or deserialization failure, is shown with its
                // message and swallowed.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }

        }
        /// <summary>
        /// Fetches the user's friends and builds new display rows from them. Any failure leads to
        /// an alert and an empty collection, never null.
        /// </summary>
        private async Task<ObservableCollection<Friendsinfo>> GetFriendsList()
        {
            ObservableCollection<Friendsinfo> friendsList = new ObservableCollection<Friendsinfo>();
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (HttpClient client = new HttpClient())
                    {
                        var content = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("action", "friends_list"),
                        new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                    });

                        var response = await client.PostAsync(Settings.ApiUrl, content);
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        FriendsListModel obj_response = JsonConvert.DeserializeObject<FriendsListModel>(responseJson);
                        if (obj_response.isSuccess)
                        {
                            foreach (Friendsinfo item in obj_response.friendsinfo)
                            {
                                // Rows are rebuilt rather than reused so display text can be
                                // added. For example, age "3" becomes "3 yrs" and friends_count
                                // "12" becomes "12 Friends". friends_user_id is copied unchanged
                                // because OnUnfriendAsync matches rows on it.
                                friendsList.Add(new Friendsinfo
                                {
                                    dog_image = item.dog_image,
                                    name = item.name,
                                    breed = item.breed,
                                    age = item.age + " yrs",
                                    address = item.address,
                                    status = item.status,
                                    unfriend = "Unfriend",
                                    friends_user_id = item.friends_user_id,
                                    friends_count = item.friends_count + " Friends",
                                    council = item.council
                                });
                            }
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(obj_response.error, "Login Error", "Okay");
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
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }

            // Holds only what was added before any failure, which is nothing on the failure paths
            // above.
            return friendsList;

        }

        /// <summary>
        /// Same flow as GetFriendsList, for incoming requests. The "friend_request" action returns
        /// friendrequest rows.
        /// </summary>
        private async Task<ObservableCollection<FriendRequestsinfo>> GetFriendRequestsList()
        {
            ObservableCollection<FriendRequestsinfo> friendRequestsList = new ObservableCollection<FriendRequestsinfo>();
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (HttpClient client = new HttpClient())
                    {
                        var content = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("action", "friend_request"),
                        new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                    });

                        var response = await client.PostAsync(Settings.ApiUrl, content);
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        FriendRequestsListModel obj_response = JsonConvert.DeserializeObject<FriendRequestsListModel>(responseJson);
                        if (obj_response.isSuccess)
                        {
                            foreach (FriendRequestsinfo item in obj_response.friendrequest)
                            {
                                // These new instances are what the accept and reject handlers
                                // later remove by reference.
                                friendRequestsList.Add(new FriendRequestsinfo
                                {
                                    dog_image = item.dog_image,
                                    name = item.name,
                                    breed = item.breed,
                                    age = item.age + " yrs",
                                    friends_user_id = item.friends_user_id,
                                    friends_count = item.friends_count + " Friends",
                                    council = item.council
                                });
                            }
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(obj_response.error, "Login Error", "Okay");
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
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }

            return friendRequestsList;

        }
        /// <summary>
        /// Loads the user's message rooms behind a loading indicator. Every path, the catch
        /// included, hides the indicator before returning.
        /// </summary>
        public async Task<ObservableCollection<service>> GetFriendMessagesList()
        {
            UserDialogs.Instance.ShowLoading();

            ObservableCollection<service> finalfriendsMessagesList = new ObservableCollection<service>();
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (HttpClient client = new HttpClient())
                    {
                        var content = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("action", "all_message_rooms"),
                        new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                    });

                        var response = await client.PostAsync(Settings.ApiUrl, content);
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        FriendsMessageModel messagesResponse = JsonConvert.DeserializeObject<FriendsMessageModel>(responseJson);
                        if (messagesResponse.isSuccess)
                        {
                            // Success with no service list gives an empty collection, not an
                            // alert.
                            if (messagesResponse.service!=null)
                            {
                                // Each item is taken over as is. It is not rebuilt, only patched
                                // where the picture is missing.
                                foreach (service item in messagesResponse.service.ToList())
                                {
                                    // Only null is replaced. An empty string is kept as the
                                    // picture value.
                                    if (item.dogpicture == null)
                                    {
                                        item.dogpicture = "default_dog.png";
                                    }
                                    finalfriendsMessagesList.Add(item);
                                }
                            }
                            
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync(messagesResponse.error, "Login Error", "Okay");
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

            return finalfriendsMessagesList;

        }
        /// <summary>
        /// The parameter must be the exact, case-sensitive name of an ApplicationActivity member,
        /// such as "FriendsView". A null or empty value does nothing. Any other non-member text
        /// throws in Enum.Parse and is dropped by the empty catch.
        /// </summary>
        public async void OnNavigationAsync(object obj)
        {
            try
            {
                string activity = obj as string;
                if (string.IsNullOrEmpty(activity))
                {
                    return;
                }

                // A numeric string also parses here. If it is not one of the four tabs handled
                // below, it falls through to the default case.
                var page = (ApplicationActivity)Enum.Parse(typeof(ApplicationActivity), activity);
                await PageNavigation(page);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Each case sets all four view flags and all four highlight flags before awaiting any
        /// load, so the tab switches at once and its data arrives later. The search case starts no
        /// load and keeps the earlier search results.
        /// </summary>
        private async Task PageNavigation(ApplicationActivity page)
        {
            try
            {
                switch (page)
                {
                    case ApplicationActivity.SearchView:
                        IsSearchFriendsViewVisible = true;
                        IsFriendRequestsViewVisible = IsFriendsViewVisible = false;
                        IsSearchActive = true;
                        IsRequestsActive = IsFriendsActive = IsMessagesActive = false;
                        IsFriendsMessagesViewVisible = false;
                        break;
                    case ApplicationActivity.FriendsView:
                        IsFriendsViewVisible = true;
                        IsFriendRequestsViewVisible = IsSearchFriendsViewVisible = false;
                        IsSearchActive = IsRequestsActive = IsMessagesActive = false;
                        IsFriendsMessagesViewVisible = false;
                        IsFriendsActive = true;
                        // Reloads from the server on every visit, replacing the collection.
                        ShowFriendsList = await GetFriendsList();
                        break;
                    case ApplicationActivity.FriendsMessagesView:
                        IsFriendsMessagesViewVisible = true;
                        IsFriendRequestsViewVisible = false;
                        IsFriendsViewVisible = IsSearchFriendsViewVisible = false;
                        IsSearchActive = IsFriendsActive = false;
                        IsRequestsActive = false;
                        IsMessagesActive = true;
                        // Reloads message rooms on every visit to the messages tab.
                        ShowFriendMessagesList = await GetFriendMessagesList();
                        break;
                    case ApplicationActivity.FriendRequestsView:
                        IsFriendRequestsViewVisible = true;
                        IsFriendsViewVisible = IsSearchFriendsViewVisible = false;
                        IsSearchActive = IsFriendsActive = IsMessagesActive = false;
                        IsRequestsActive = true;
                        IsFriendsMessagesViewVisible = false;
                        // Reloads from the server, replacing the collection, so earlier accept or
                        // reject removals are replaced by the server's current list.
                        ShowFriendRequestsList = await GetFriendRequestsList();
                        break;
                    // Any other ApplicationActivity member leaves all flags and lists unchanged.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// The parameter is ignored. The result is null when no filter was chosen, and a collection
        /// otherwise.
        /// </summary>
        public async void OnSearchFriendsAsync(object obj)
        {
            SearchFriendsList = await GetSearchFriends();
        }
        /// <summary>
        /// The parameter is ignored. Opens the new-message page as a modal on the navigation given
        /// to the constructor.
        /// </summary>
        public async void OnCreateMessageAsync(object obj)
        {
            await _navigation.PushModalAsync(new CreateNewMessageView());
        }
        /// <summary>
        /// Turns the four picker selections into the fields dogname, council, breed and age. It
        /// returns null, without calling the server, when none of the four filters is set.
        /// Otherwise it returns the matches, or an empty collection on failure.
        /// </summary>
        private async Task<ObservableCollection<Friends>> GetSearchFriends()
        {
            int ageIndex = 0;
            // Scans the whole list without stopping, so the last match wins. With no match
            // ageIndex stays 0, the index of "All". For example, "3-4 years" gives 4.
            for (int i = 0; i < ageList.Count; i++)
            {
                if (ageList[i].Equals(SelectedAge))
                {
                    ageIndex = i;
                }
            }
            // A null selection becomes an empty name, which counts as no name filter below.
            string name = SelectedName == null ? string.Empty : SelectedName;
            string breed = SelectedBreed == null ? string.Empty : SelectedBreed;

            // This check and the next one together give "All" when SelectedBreed is null or "All",
            // and the selected text otherwise. The empty string set here is always overwritten by
            // the following check.
            if (breed.Equals("All"))
            {
                breed = string.Empty;
            }
            if ((SelectedBreed == null) || (SelectedBreed == "All"))
            {
                breed = "All";
            }
            // Same mapping as for breed: null or "All" gives "All", and any other council passes
            // through unchanged.
            string council = SelectedCouncil == null ? string.Empty : SelectedCouncil;
            if (council.Equals("All"))
            {
                council = string.Empty;
            }
            if ((SelectedCouncil == null) || (SelectedCouncil == "All"))
            {
                council = "All";
            }
            // ageIndex is never negative, so age is always the index as text at this point. The
            // next check replaces it with "Age" for no selection or "All".
            string age= ageIndex < 0 ? string.Empty : ageIndex.ToString();
            // "Age" stands for no age filter. Otherwise the index from ageList is sent, so "0-1
            // year" sends "1" and "Over 7 years" sends "8".
            if ((SelectedAge == null)||(SelectedAge=="All"))
            {
                age = "Age";
            }
            // Returns before the loading indicator is shown, so nothing needs hiding on this path.
            if ((breed=="All") && (council== "All")  && (age == "Age") && (name == string.Empty))
            {
                await UserDialogs.Instance.AlertAsync("Please select at least one of the Breeds, Councils or Age.", "Alert", "Okay");
                return null;
            }
            ObservableCollection<Friends> searchFriends = new ObservableCollection<Friends>();
            try
            {

                // Shown before the connectivity check. Each failure branch hides it, and the final
                // hide below runs on every path that reaches it.
                UserDialogs.Instance.ShowLoading("Loading...");
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (HttpClient client = new HttpClient())
                    {
                        // All four values are trimmed before sending. The "All" and "Age" markers
                        // are sent as they are.
                        var content = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("action", "find_friend"),
                        new KeyValuePair<string, string>("dogname", name.Trim()),
                        new KeyValuePair<string, string>("council", council.Trim()),
                        new KeyValuePair<string, string>("breed", breed.Trim()),
                        new KeyValuePair<string, string>("age", age.Trim()),
                    });
                        
                        var response = await client.PostAsync(Settings.ApiUrl, content);
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        SearchFriendsResponse obj_response = JsonConvert.DeserializeObject<SearchFriendsResponse>(responseJson);
                        if (obj_response.isSuccess)
                        {
                            foreach (Friends item in obj_response.friends)
                            {
                                // A missing or empty image falls back to the bundled default. The
                                // age suffix here is "yrs" with no space, unlike the friends list.
                                // user_id is kept because OnAddfriendAsync sends it.
                                searchFriends.Add(new Friends
                                {
                                    dog_image = string.IsNullOrEmpty(item.dog_image) ? "default_dog.png" : item.dog_image,
                                    dogname = item.dogname,
                                    breed = item.breed,
                                    age = item.age + "yrs",
                                    council = item.council,
                                    friendscount = item.friendscount + " Friends",
                                    AddFriend = "Add Friend",
                                    user_id = item.user_id,
                                });
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.Loading().Hide();
                            await UserDialogs.Instance.AlertAsync(obj_response.error, string.Empty, "Okay");
                        }
                    }
                }
                else
                {
                    UserDialogs.Instance.Loading().Hide();
                    await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                }
            }

            catch (Exception ex)
            {
                UserDialogs.Instance.Loading().Hide();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
            // Also runs after the catch and failure branches, so the indicator may be hidden
            // twice.
            UserDialogs.Instance.Loading().Hide();
            // An empty collection on failure. Null comes only from the no-filter return above.
            return searchFriends;
        }
        /// <summary>
        /// The parameter is expected to be a Friendsinfo. The row is removed only after the user
        /// confirms and the service reports success. Any exception, including a failed cast or
        /// lookup, is caught and shown in an alert.
        /// </summary>
        public async void OnUnfriendAsync(object obj)
        {
            try
            {
                // A null parameter does nothing and shows nothing.
                if (obj != null)
                {
                    Friendsinfo model = obj as Friendsinfo;
                    // Cancelling the confirmation sends no request.
                    if (await UserDialogs.Instance.ConfirmAsync("Are you sure to remove friend", "Friend Remove", "Okay", "Cancel"))
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            var content = new FormUrlEncodedContent(new[]
                            {
                             new KeyValuePair<string, string>("action", "remove_friend"),
                             new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                             new KeyValuePair<string, string>("friend_user_id", model.friends_user_id),
                           });
                            var response = await client.PostAsync(Settings.ApiUrl, content);
                            var responseJson = response.Content.ReadAsStringAsync().Result;
                            // Only isSuccess is read from this reply model.
                            LoginResponse result = JsonConvert.DeserializeObject<LoginResponse>(responseJson);
                            if (result.isSuccess)
                            {
                                await UserDialogs.Instance.AlertAsync("Friend removed", "Friend Remove Success", "Okay");
                                // Matching by friends_user_id, not by reference, finds the row
                                // even after ShowFriendsList was reloaded. Single throws when no
                                // row, or more than one row, has that id, and the success alert
                                // has already been shown by then.
                                ShowFriendsList.Remove(ShowFriendsList.Single(i => i.friends_user_id == model.friends_user_id));
                            }
                            else
                            {
                                await UserDialogs.Instance.AlertAsync("Friend remove failed", "Friend Remove Failure", "Okay");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Sends a friend request for a search result, passed in as the Friends row. The search
        /// list is left unchanged either way, so the same dog can be requested again. Exceptions
        /// are caught and shown in an alert.
        /// </summary>
        public async void OnAddfriendAsync(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // The search row's user_id is sent as the friend to request.
                    Friends model = obj as Friends;
                    using (HttpClient client = new HttpClient())
                    {
                        var content = new FormUrlEncodedContent(new[]
                        {
                         new KeyValuePair<string, string>("action", "add_friend"),
                         new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                         new KeyValuePair<string, string>("friend_user_id", model.user_id),
                      });
                        var response = await client.PostAsync(Settings.ApiUrl, content);
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        // Only isSuccess is read from this reply model.
                        LoginResponse result = JsonConvert.DeserializeObject<LoginResponse>(responseJson);
                        if (result.isSuccess)
                        {
                            await UserDialogs.Instance.AlertAsync("Friend request sent", "Friend Request Success", "Okay");
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync("Friend request send failed", "Friend Request Failure", "Okay");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Rejects an incoming request shown in the requests list. The loading indicator is shown
        /// only for a non-null parameter and is hidden on each outcome, including an exception.
        /// </summary>
        private async void OnRejectRequestAsync(object obj)
        {
            try
            {
                if (obj != null)
                {
                    UserDialogs.Instance.ShowLoading("Please wait...");
                    FriendRequestsinfo model = obj as FriendRequestsinfo;
                    using (HttpClient client = new HttpClient())
                    {
                        var content = new FormUrlEncodedContent(new[]
                        {
                         new KeyValuePair<string, string>("action", "reject_friendship"),
                         new KeyValuePair<string, string>("friend_user_id", model.friends_user_id),
                         new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                      });
                        var response = await client.PostAsync(Settings.ApiUrl, content);
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        FriendRequestResponseModel result = JsonConvert.DeserializeObject<FriendRequestResponseModel>(responseJson);
                        // The row is removed only on success. Remove matches by reference, so if
                        // the list was reloaded after the tap, nothing is removed and the row
                        // stays until the next reload.
                        if (result.isSuccess)
                        {
                            UserDialogs.Instance.Loading().Hide();
                            ShowFriendRequestsList.Remove(model);
                            await UserDialogs.Instance.AlertAsync("Friend Request Rejected", "Reject friend request", "Okay");
                        }
                        else
                        {
                            UserDialogs.Instance.Loading().Hide();
                            await UserDialogs.Instance.AlertAsync("Friend Request Reject Failed", "Reject Friend request", "Okay");
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                UserDialogs.Instance.Loading().Hide();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Accepts an incoming request and removes its row from the requests list. The new friend
        /// is not added to ShowFriendsList here; it appears when the friends tab reloads through
        /// PageNavigation.
        /// </summary>
        private async void OnAcceptRequestAsync(object obj)
        {
            try
            {
               
                if (obj!=null)
                {
                    // Shown only for a non-null parameter. Each outcome below hides it, including
                    // an exception.
                    UserDialogs.Instance.ShowLoading("Please wait...");
                    FriendRequestsinfo model = obj as FriendRequestsinfo;
                    using (HttpClient client = new HttpClient())
                    {
                        var content = new FormUrlEncodedContent(new[]
                        {
                         new KeyValuePair<string, string>("action", "accept_friendship"),
                         new KeyValuePair<string, string>("user_id", Settings.Psy_UserId),
                         new KeyValuePair<string, string>("friend_user_id", model.friends_user_id),
                      });
                        var response = await client.PostAsync(Settings.ApiUrl, content);
                        var responseJson = response.Content.ReadAsStringAsync().Result;
                        FriendRequestResponseModel result = JsonConvert.DeserializeObject<FriendRequestResponseModel>(responseJson);
                        if (result.isSuccess)
                        {
                            // Removal by reference, as in the reject handler. The list is
                            // unchanged if the tapped row is no longer in the current collection.
                            ShowFriendRequestsList.Remove(model);
                            UserDialogs.Instance.Loading().Hide();
                            await UserDialogs.Instance.AlertAsync("Friend request accepted", "Friend Request Accepted Success", "Okay");
                        }
                        else
                        {
                            UserDialogs.Instance.Loading().Hide();
                            await UserDialogs.Instance.AlertAsync("Friend request accept failed", "Friend Request Accept Failure", "Okay");
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                UserDialogs.Instance.Loading().Hide();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }
    }
}
