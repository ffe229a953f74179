/*
 * Composes and sends a first message to a friend's dog, sent without a thread id, unlike a reply.
 * GetAllDogs loads the recipients for the user id stored in Settings into AllDogslist, which stays
 * the same collection instance across reloads. UserName and ToUserId are set through their public
 * properties when a friend is chosen, and OnSendNewMessageAsync validates the name, subject and
 * message before posting a send_message request. On success the alert's DONE callback broadcasts a
 * list refresh message and pops this modal page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Norrabex.Common.Command;
using Norrabex.Helpers;
using Norrabex.Models;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    /// <summary>
    /// View model for composing a new message to a friend's dog chosen from a list loaded by
    /// GetAllDogs.
    /// </summary>
    public class NewMessageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only inside the success callback to pop this modal page.
        /// </summary>
        INavigation _navigation;

        /// <summary>
        /// This text doubles as the "nobody chosen yet" marker; OnSendNewMessageAsync compares
        /// against it, so both must change together.
        /// </summary>
        string _username = "Please select your friend";
        /// <summary>
        /// ToUserId has no default and is posted as the "to" field exactly as set; none of the send
        /// checks look at it, only at UserName.
        /// </summary>
        string _touserId, _subject;
        /// <summary>
        /// Starts empty, so sending without typing fails the Message check.
        /// </summary>
        string _message = string.Empty;
        /// <summary>
        /// No method in this class fills it; it changes only through the DogNameLsit setter.
        /// </summary>
        List<string> _DogNameList;

        /// <summary>
        /// Created once per view model; GetAllDogs clears and refills this same instance, so a
        /// binding made before the load still sees the entries.
        /// </summary>
        ObservableCollection<Alldog> _allDogslist = new ObservableCollection<Alldog>();

        /// <summary>
        /// Does not load the dog list; GetAllDogs has to be called and awaited separately before
        /// the list has entries.
        /// </summary>
        public NewMessageViewModel(INavigation navigation)
        {
            this._navigation = navigation;
            SendNewMessageCommand = new DelegateCommand(OnSendNewMessageAsync);
        }

        public DelegateCommand OnNavigationCommand { get; set; }
        public DelegateCommand SendNewMessageCommand { get; set; }
        /// <summary>
        /// Holds the chosen friend's display name, or the placeholder default until a name is set.
        /// </summary>
        public string UserName
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged("UserName");
            }
        }
        public string ToUserId
        {
            get { return _touserId; }
            set
            {
                _touserId = value;
                OnPropertyChanged("ToUserId");
            }
        }

        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }
        /// <summary>
        /// Replacing the collection through this setter raises a property change, while GetAllDogs
        /// changes it in place and raises collection change events instead.
        /// </summary>
        public ObservableCollection<Alldog> AllDogslist
        {
            get
            {
                return _allDogslist;
            }
            set
            {
                _allDogslist = value;
                OnPropertyChanged("AllDogslist");
            }
        }
        public List<string> DogNameLsit
        {
            get { return _DogNameList; }
            set
            {
                _DogNameList = value;
                OnPropertyChanged("DogNameLsit");
            }
        }
        /// <summary>
        /// Returns Task so the caller can await the list load; a failed response leaves the
        /// previous list unchanged.
        /// </summary>
        public async Task GetAllDogs()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        // Asks for the dogs tied to the user id stored at sign-in; that id must be
                        // set before this runs.
                        var request = new FormUrlEncodedContent(new[]
                                            {
                                                new KeyValuePair<string, string>("action", "all_dogs"),
                                                 new KeyValuePair<string, string>("user_id", Settings.Psy_UserId)
                                            });
                        var response = await client.PostAsync(Settings.ApiUrl, request);
                        // A null deserialization result makes the isSuccess check throw, which the
                        // catch below turns into an alert.
                        AllUsersModel result = JsonConvert.DeserializeObject<AllUsersModel>(response.Content.ReadAsStringAsync().Result);
                        if (result.isSuccess)
                        {
                            // A success response with no alldogs leaves the current list untouched
                            // rather than clearing it.
                            if (result.alldogs != null)
                            {
                                var data = result.alldogs.ToList();
                                // Entries with an empty or null name are dropped so the picker
                                // shows no blank rows.
                                AllDogslist.Clear();
                                foreach (var item in data)
                                {
                                    // Example: entries named Rex, an empty name and Ace leave two
                                    // entries, Rex and Ace, before sorting.
                                    if(!string.IsNullOrEmpty(item.name))
                                    {
                                        AllDogslist.Add(item);
                                    }
                                }

                                // Sorting is done on a copy and the collection is refilled, so the
                                // bound ObservableCollection stays the same instance and the UI
                                // sees Add notifications. Example: names Rex, Bo, Ace are shown as
                                // Ace, Bo, Rex.
                                var orderdata = AllDogslist.OrderBy(x => x.name).ToList();
                                AllDogslist.Clear();
                                foreach(var item in orderdata)
                                {
                                    AllDogslist.Add(item);
                                }
                            }
                        }
                        else
                        {
                            // No alert on a failed response; the list keeps its previous contents
                            // and only a loading dialog, if one is showing, is hidden.
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    // The offline alert is awaited, so a caller awaiting GetAllDogs continues only
                    // after it is dismissed.
                    await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Checks run in order: friend chosen, subject, message, placeholder; the first failure
        /// shows an alert and nothing is sent.
        /// </summary>
        public async void OnSendNewMessageAsync(object obj)
        {
            if (UserName == "Please select your friend")
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Please select your friend's name.", "Alert", "Ok");
                return;
            }
            // An empty or null name set through the property is rejected with the same alert as
            // the placeholder.
            if (String.IsNullOrEmpty(UserName))
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Please select your friend's name.", "Alert", "Ok");
                return;
            }

            // Subject is required here, but only null or empty is rejected, so a subject of spaces
            // passes this check.
            if (String.IsNullOrEmpty(Subject))
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Please enter subject.", "Alert", "Ok");
                return;
            }

            // Only null or empty is rejected here; the placeholder check follows as a separate
            // step.
            if (String.IsNullOrEmpty(Message))
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Please enter Message.", "Alert", "Ok");
                return;
            }

            if (Message == "Enter your message...")
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Please enter Message.", "Alert", "Ok");
                return;
            }
            try
            {
                // Shown only after every check passes; each exit path below hides it before an
                // alert.
                UserDialogs.Instance.ShowLoading("sending message...");
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        // thread_id is sent empty here, while the reply screen sends the message's
                        // thread id; subject and content both come from the user.
                        var request = new FormUrlEncodedContent(new[]
                                            {
                                                new KeyValuePair<string, string>("action", "send_message"),
                                                new KeyValuePair<string, string>("sender_id", Settings.Psy_UserId),
                                                new KeyValuePair<string, string>("thread_id", ""),
                                                new KeyValuePair<string, string>("to", ToUserId),
                                                new KeyValuePair<string, string>("subject", Subject),
                                                new KeyValuePair<string, string>("content", Message)
                                            });
                        var response = await client.PostAsync(Settings.ApiUrl, request);
                        // A body that is not JSON throws here and a null result throws on the next
                        // line; both land in the catch below.
                        FriendRequestsListModel result = JsonConvert.DeserializeObject<FriendRequestsListModel>(response.Content.ReadAsStringAsync().Result);
                        if (result.isSuccess)
                        {
                            UserDialogs.Instance.HideLoading();
                            // Alert is not awaited here; the follow-up work runs in OnAction when
                            // the user taps DONE.
                            var config = new AlertConfig
                            {
                                Title = "Message Sent",
                                Message = "Your message was sent.",
                                OkText = "DONE",
                                OnAction = () => {
                                    // Tells subscribers to reload the friends' message list so the
                                    // new message appears after this page closes.
                                    MessagingCenter.Send<string>("", "UpdateFriendsMessageList");
                                    if (Device.OS == TargetPlatform.iOS)
                                    {
                                        App.BackToTabPage = true;
                                    }
                                    // The pop is fire-and-forget inside the callback, so any
                                    // failure in it is not caught by the surrounding try.
                                    _navigation.PopModalAsync(true); }
                            };
                            // Returns before the user taps DONE, so the command handler finishes
                            // while the alert is still open.
                            UserDialogs.Instance.Alert(config);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            // The page stays open with all fields as typed, so the user can send
                            // again.
                            await UserDialogs.Instance.AlertAsync(result.error, "Login Error", "Okay");
                        }
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    // Offline: no request is made and the typed subject and message are kept.
                    await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                // Exceptions are shown through the main page's DisplayAlert rather than the dialog
                // library used for the other alerts.
                await Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }
    }
}
