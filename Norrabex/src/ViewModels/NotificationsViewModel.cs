/*
 * Fetches the user's notifications from the same API with the "notification" action and exposes
 * them as a bound list. The constructor loads them once through OnPagePreparing, then a one-minute
 * timer reloads them while the phone is online. Each reply item is copied field by field into a
 * NotificationInfo. An unsuccessful reply yields an empty list with no alert, unlike the news
 * feed.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Norrabex.Common.Command;
using Norrabex.Helpers;
using Norrabex.Models;
using Norrabex.UserControls;
using Norrabex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    public class NotificationsViewModel : BaseViewModel
    {
        INavigation _navigation;

        /// <summary>
        /// Replaced with a new collection on each load; the setter raises the change the page binds
        /// to.
        /// </summary>
        private ObservableCollection<NotificationInfo> _getNotificationsList = new ObservableCollection<NotificationInfo>();
        public NotificationsViewModel(INavigation navigation)
        {
            _navigation = navigation;
            Header = "Notifications";
            // Async void, so the constructor returns before the notifications arrive, and the list
            // starts empty.
            OnPagePreparing();
            OnNavigationCommand = new DelegateCommand(OnNavigationAsync);
            // Refreshes GetNotificationsList each minute while the phone is online, so being
            // offline neither alerts nor empties the list; the timer keeps running because it
            // returns true. Any exception is still shown in an alert.
            Device.StartTimer(TimeSpan.FromMinutes(1),() => {
                if (CrossConnectivity.Current.IsConnected)
                    OnPagePreparing();
                return true;
            });
        }

        public DelegateCommand OnNavigationCommand
        {
            get; set;
        }

        public ObservableCollection<NotificationInfo> GetNotificationsList
        {
            get
            {
                return _getNotificationsList;
            }
            set
            {
                _getNotificationsList = value;
                OnPropertyChanged("GetNotificationsList");
            }
        }

        /// <summary>
        /// Each call assigns its own new collection. If a timer load overlaps a slower earlier one,
        /// whichever finishes last sets the list.
        /// </summary>
        public async void OnPagePreparing()
        {
            GetNotificationsList = await GetNotifications();
        }

        private async Task<ObservableCollection<NotificationInfo>> GetNotifications()
        {
            ObservableCollection<NotificationInfo> notificationsList = new ObservableCollection<NotificationInfo>();
            try
            {
                // The offline alert can still appear from the constructor's first load, because
                // only the timer checks connectivity before calling.
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        var values = new FormUrlEncodedContent(new[]
                         {
                        new KeyValuePair<string, string>("action", "notification"),
                        new KeyValuePair<string, string>("user_id", Helpers.Settings.Psy_UserId)
                        });

                        // Sends a form-encoded POST with action=notification and the stored user
                        // id.
                        var response = await client.PostAsync(Helpers.Settings.ApiUrl, values);

                        var json = response.Content.ReadAsStringAsync().Result;

                        var notificationsResponse = JsonConvert.DeserializeObject<NotificationsModel>(json);

                        // When isSuccess is not true, the empty list is returned silently, which
                        // clears the list on screen.
                        if(notificationsResponse.isSuccess == true)
                        {
                            foreach(var item in notificationsResponse.notifications)
                            {
                                // Fields such as is_new and href are copied unchanged from the
                                // reply.
                                notificationsList.Add(new NotificationInfo
                                {
                                    id = item.id,
                                    user_id=item.user_id,
                                    item_id = item.item_id,
                                    secondary_item_id = item.secondary_item_id,
                                    component_name = item.component_name,
                                    component_action = item.component_action,
                                    date_notified = item.date_notified,
                                    is_new = item.is_new,
                                    content = item.content,
                                    href = item.href
                                }
                                    );

                            }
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
                // As in the news feed, failures are surfaced as an alert showing the raw
                // exception message.
                await Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
            // Returns the filled list, or an empty one after the offline, unsuccessful or
            // exception paths.
            return notificationsList;
        }


        private async void OnNavigationAsync(object obj)
        {
        }
    }
}
