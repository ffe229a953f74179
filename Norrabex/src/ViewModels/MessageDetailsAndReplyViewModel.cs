/*
 * Shows one received message and can switch in place to a reply editor that posts the reply to the
 * API. GetMessage fills the read-only bindings from a service record, and its sender_id and
 * thread_id are later sent as the "to" and "thread_id" fields. OnReplyToMessageAsync and
 * OnBackAsync flip the same set of visibility and label properties, and IsBackVisible is the flag
 * each of them reads to pick its branch. The send path runs inside an async void command handler,
 * so it catches its own exceptions and shows them in an alert.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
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
    /// View model for one message; the same page toggles between reading mode and reply mode, keyed
    /// by IsBackVisible.
    /// </summary>
    public class MessageDetailsAndReplyViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigation stack supplied by the page; used only to pop this modal page, either on Back
        /// in reading mode or after a successful send.
        /// </summary>
        INavigation _navigation;
        /// <summary>
        /// Defaults to false, so on open only the reading panel is visible; OnReplyToMessageAsync
        /// sets it true and OnBackAsync sets it false again.
        /// </summary>
        bool _isReplyMessageVisible;

        /// <summary>
        /// Filled by GetMessage; _touserId and _threadId are not shown as text but go straight into
        /// the send_message request.
        /// </summary>
        string _username, _touserId, _threadId, _subject, _message;

        /// <summary>
        /// These defaults are the reading-mode texts; OnBackAsync restores the same values when
        /// leaving reply mode.
        /// </summary>
        string _pageheader = "Message";
        string _backText = "Back";
        /// <summary>
        /// True means reading mode and false means reply mode; both command handlers branch on it,
        /// so it must change together with the other mode fields they set.
        /// </summary>
        bool _isBackVisible = true;
        bool _isReadMessageVisible = true;
        string _replyHeader = "From";
        /// <summary>
        /// Starts empty so a send fails the first check until the user types; OnBackAsync resets it
        /// to empty as well.
        /// </summary>
        string _replyMessage = string.Empty;
        string _replyButtonText = "REPLY";


        /// <summary>
        /// GetMessage has to be called after construction to give the reply its recipient and
        /// thread; until then ToUserId and ThreadId are null.
        /// </summary>
        public MessageDetailsAndReplyViewModel(INavigation navigation)
        {
            this._navigation = navigation;
            ReplyToMessageCommand = new DelegateCommand(OnReplyToMessageAsync);
            BackCommand = new DelegateCommand(OnBackAsync);
        }

        public DelegateCommand OnNavigationCommand { get; set; }
        public DelegateCommand ReplyToMessageCommand { get; set; }

        public DelegateCommand BackCommand { get; set; }
        public string PageHeader
        {
            get { return _pageheader; }
            set
            {
                _pageheader = value;
                OnPropertyChanged("PageHeader");
            }
        }
        public string BackText
        {
            get { return _backText; }
            set
            {
                _backText = value;
                OnPropertyChanged("BackText");
            }
        }
        /// <summary>
        /// Setting this raises a change notification, so controls bound to it switch as soon as
        /// either command handler runs.
        /// </summary>
        public bool IsBackVisible
        {
            get { return _isBackVisible; }
            set
            {
                _isBackVisible = value;
                OnPropertyChanged("IsBackVisible");
            }
        }
        public bool IsReadMessageVisible
        {
            get { return _isReadMessageVisible; }
            set
            {
                _isReadMessageVisible = value;
                OnPropertyChanged("IsReadMessageVisible");
            }
        }
        public bool IsReplyMessageVisible
        {
            get { return _isReplyMessageVisible; }
            set
            {
                _isReplyMessageVisible = value;
                OnPropertyChanged("IsReplyMessageVisible");
            }
        }

        public string ReplyHeader
        {
            get { return _replyHeader; }
            set
            {
                _replyHeader = value;
                OnPropertyChanged("ReplyHeader");
            }
        }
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
        public string ThreadId
        {
            get { return _threadId; }
            set
            {
                _threadId = value;
                OnPropertyChanged("ThreadId");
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
        /// Reply text typed by the user; it is checked for empty, whitespace-only and placeholder
        /// text before any request is made.
        /// </summary>
        public string ReplyMessage
        {
            get { return _replyMessage; }
            set
            {
                _replyMessage = value;
                OnPropertyChanged("ReplyMessage");
            }
        }
        public string ReplyButtonText
        {
            get { return _replyButtonText; }
            set
            {
                _replyButtonText = value;
                OnPropertyChanged("ReplyButtonText");
            }
        }

        /// <summary>
        /// Copies the shown message into the bindings; sender_id becomes the reply recipient and
        /// thread_id keeps the reply in the same conversation.
        /// </summary>
        public void GetMessage(service messagedetails)
        {
            // The dog name stays the same in both modes; only ReplyHeader changes from "From" to
            // "To" around it.
            UserName = messagedetails.dogname;
            ToUserId = messagedetails.sender_id;
            Subject = messagedetails.subject;
            Message = messagedetails.message;
            ThreadId = messagedetails.thread_id;
        }

        /// <summary>
        /// In reply mode Back acts as Cancel: it returns to reading mode and discards the typed
        /// reply instead of closing the page.
        /// </summary>
        public async void OnBackAsync(object obj)
        {
            if (IsBackVisible)
            {
                if (Device.OS == TargetPlatform.iOS)
                {
                    // Set before popping so the iOS page under this modal can tell it should
                    // return to the tab page.
                    App.BackToTabPage = true;
                }
                await _navigation.PopModalAsync();
            }
            else
            {
                // Restores each field changed on entering reply mode to the same value as its
                // initializer, and also clears ReplyMessage, so a second Reply press starts with
                // an empty editor.
                IsBackVisible = true;
                IsReadMessageVisible = true;
                IsReplyMessageVisible = false;

                PageHeader = "Message";
                BackText = "Back";
                ReplyButtonText = "REPLY";
                ReplyHeader = "From";
                ReplyMessage = string.Empty;
            }
        }
        /// <summary>
        /// The first press switches to reply mode; a press while in reply mode sends the reply.
        /// </summary>
        public async void OnReplyToMessageAsync(object obj)
        {
            if (IsBackVisible)
            {
                // These seven assignments mirror the else branch of OnBackAsync; a new mode field
                // has to be set in both places.
                IsBackVisible = false;
                IsReadMessageVisible = false;
                IsReplyMessageVisible = true;

                PageHeader = "Reply to Message";
                BackText = "Cancel";
                ReplyButtonText = "SEND";
                ReplyHeader = "To";
            }
            else
            {
                // Three rejections: empty, whitespace only, or still equal to the placeholder text
                // the editor shows when untouched.
                if (String.IsNullOrEmpty(ReplyMessage))
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Please enter your message.", "Alert", "Ok");
                    return;
                }

                // Catches text made only of spaces or line breaks, for example "   ", which passes
                // the previous null-or-empty check.
                if (String.IsNullOrWhiteSpace(ReplyMessage))
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Please enter your message.", "Alert", "Ok");
                    return;
                }

                if (ReplyMessage == "Enter your message...")
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert("Please enter Message.", "Alert", "Ok");
                    return;
                }
                try
                {
                    // Shown only after all three checks pass; every exit path below hides it
                    // before showing an alert.
                    UserDialogs.Instance.ShowLoading("sending message...");
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        using (var client = new HttpClient())
                        {
                            // The reply is addressed to the original sender within the same
                            // thread, and subject is sent empty, unlike a new message.
                            var request = new FormUrlEncodedContent(new[]
                                                {
                                        new KeyValuePair<string, string>("action", "send_message"),
                                        new KeyValuePair<string, string>("sender_id", Settings.Psy_UserId),
                                        new KeyValuePair<string, string>("thread_id", ThreadId),
                                        new KeyValuePair<string, string>("to", ToUserId),
                                        new KeyValuePair<string, string>("subject", ""),
                                        new KeyValuePair<string, string>("content", ReplyMessage)
                                                });
                            // PostAsync buffers the whole response body by default, so reading it
                            // with .Result on the next line does not wait on the network again.
                            var response = await client.PostAsync(Settings.ApiUrl, request);
                            // The response is read into FriendRequestsListModel only for its
                            // isSuccess and error fields.
                            FriendRequestsListModel result = JsonConvert.DeserializeObject<FriendRequestsListModel>(response.Content.ReadAsStringAsync().Result);
                            // A body that deserializes to null makes this line throw a
                            // NullReferenceException, which lands in the catch below and shows the
                            // exception text.
                            if (result.isSuccess)
                            {
                                UserDialogs.Instance.HideLoading();
                                await UserDialogs.Instance.AlertAsync("Your reply is on it's way.", "Message Sent.", "DONE");
                                if (Device.OS == TargetPlatform.iOS)
                                {
                                    // Same iOS flag as in OnBackAsync, set before the pop so it is
                                    // already true when the page underneath reappears.
                                    App.BackToTabPage = true;
                                }
                                // The page closes only after the user dismisses the success alert,
                                // because that alert is awaited.
                                await _navigation.PopModalAsync(true); 
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                // The page stays in reply mode with the typed text kept, so the
                                // user can press SEND again.
                                await UserDialogs.Instance.AlertAsync(result.error, "Login Error", "Okay");
                            }
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        // Offline: no request is made and the reply text and reply mode are kept.
                        await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    // Exceptions are shown through the main page's DisplayAlert rather than the
                    // dialog library used for the other alerts.
                    await Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
                }
            }
        }
    }
}
