/*
 * Backs the new-post screen: bound fields hold the message text, a picked photo and a video link,
 * and a form post sends them to the server. SelectPhotoAsync picks a photo, resizes it through the
 * platform media service, and stores it twice: as base64 text for upload and as an ImageSource for
 * preview. UpdatePostAsync, wired to UpdatePostCommand in the constructor, checks the text, fills
 * blank optional fields and posts everything with Settings values. After a successful post, the
 * DONE button of the alert broadcasts a feed refresh and closes this modal page, the same pop that
 * OnBackAsync does.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Norrabex.Common;
using Norrabex.Common.Command;
using Norrabex.Common.Interface;
using Norrabex.Helpers;
using Norrabex.Models;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    public class CreatePostViewModel : BaseViewModel
    {

        /// <summary>
        /// The navigation object is kept so that both the back action and the success alert can pop
        /// this modal page.
        /// </summary>
        public CreatePostViewModel(INavigation navigation)
        {
            _navigation = navigation;
            UpdatePostCommand = new DelegateCommand(UpdatePostAsync);
        }


        private INavigation _navigation;

        /// <summary>
        /// Built once when the view model is created, so it holds the user name in Settings at that
        /// moment; a later change to Settings does not update it.
        /// </summary>
        private string _PostHeader = "What's making your tail wag, " + Settings.Psy_UserName + "?";
        public string PostHeader
        {
            get { return _PostHeader; }
            set
            {
                _PostHeader = value;
                OnPropertyChanged("PostHeader");
            }
        }

        private string _username;
        public string UserName
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged("UserName");
            }
        }

        private string _userId;
        public string UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                OnPropertyChanged("UserId");
            }
        }

        private string _threadId;
        public string ThreadId
        {
            get { return _threadId; }
            set
            {
                _threadId = value;
                OnPropertyChanged("ThreadId");
            }
        }

        /// <summary>
        /// UpdatePostAsync sends this only when it is non-empty and not equal to the placeholder
        /// "Enter message...".
        /// </summary>
        private string _PostDescription;
        public string PostDescription
        {
            get { return _PostDescription; }
            set
            {
                _PostDescription = value;
                OnPropertyChanged("PostDescription");
            }
        }

        private string _post_videoUrl;
        public string post_videoUrl
        {
            get { return _post_videoUrl; }
            set
            {
                _post_videoUrl = value;
                OnPropertyChanged("post_videoUrl");
            }
        }

        /// <summary>
        /// Preview of the resized photo, set together with post_imageBase64 from the same bytes.
        /// </summary>
        private ImageSource _post_image;
        public ImageSource post_image
        {
            get { return _post_image; }
            set
            {
                _post_image = value;
                OnPropertyChanged("post_image");
            }
        }

        /// <summary>
        /// Sent as the image form field; UpdatePostAsync turns null into an empty string when no
        /// photo was picked.
        /// </summary>
        private string _post_imageBase64;
        public string post_imageBase64
        {
            get { return _post_imageBase64; }
            set
            {
                _post_imageBase64 = value;
                OnPropertyChanged("post_imageBase64");
            }
        }

        public DelegateCommand UpdatePostCommand { get; set; }
        public DelegateCommand SelectPhotoCommand { get; set; }

        /// <summary>
        /// Being async void, any error from the pop is not returned to the caller.
        /// </summary>
        public async void OnBackAsync(object obj)
        {
            await _navigation.PopModalAsync();
        }

        /// <summary>
        /// Any failure while picking or resizing is shown in an alert, leaving the earlier photo
        /// fields untouched.
        /// </summary>
        public async Task SelectPhotoAsync()
        {
            try
            {
                // On devices without photo picking the method returns with no alert and no change.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    return;
                }

                // PickPhotoAsync gives null when the user cancels, handled next; the using
                // disposes the media file when the method ends.
                using var file = await CrossMedia.Current.PickPhotoAsync();

                if (file == null)
                    return;

                // The path is stored on App before any resizing, so it is set even if a later step
                // throws into the catch.
                App.imgFilePath = file.Path;

                using var ImageStream = file.GetStream();

                byte[] ImageByteData;

                // Every platform resizes to the post image size in Constants, 500 by 500.
                if (Device.OS == TargetPlatform.Android)
                {
                    // Both branches do the same work: read the file's bytes by path through the
                    // platform media service, then resize those bytes.
                    var mediaService = DependencyService.Get<IMediaService>();
                    var imageBytes = await DependencyService.Get<IMediaService>().GetMediaInBytes(file.Path);

                    ImageByteData = await mediaService.ResizeImage(imageBytes, Constants.PostImageWidth, Constants.PostImageHeight);
                }
                else
                {
                    var mediaService = DependencyService.Get<IMediaService>();
                    var imageBytes = await DependencyService.Get<IMediaService>().GetMediaInBytes(file.Path);

                    ImageByteData = await mediaService.ResizeImage(imageBytes, Constants.PostImageWidth, Constants.PostImageHeight);
                }

                // The lambda makes a new MemoryStream over the same bytes each time the image is
                // loaded, so the preview can be read more than once.
                post_imageBase64 = Convert.ToBase64String(ImageByteData);
                post_image = ImageSource.FromStream(() => { return new MemoryStream(ImageByteData); });

            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Since this is async void, nothing outside sees its errors, so every exit path hides the
        /// loading dialog itself before alerting or returning.
        /// </summary>
        public async void UpdatePostAsync(object obj)
        {
            UserDialogs.Instance.ShowLoading();

            if (string.IsNullOrEmpty(PostDescription))
            {
                UserDialogs.Instance.Alert("Please enter some content to post.", "Alert", "Ok");
                UserDialogs.Instance.HideLoading();
                return;
            }

            // Text equal to the placeholder counts as no content and is rejected like a blank
            // message.
            if (PostDescription == "Enter message...")
            {
                UserDialogs.Instance.Alert("Please enter some content to post.", "Alert", "Ok");
                UserDialogs.Instance.HideLoading();
                return;
            }

            // Null optional fields become empty strings so each form key gets a value.
            if (string.IsNullOrEmpty(post_videoUrl))
            {
                post_videoUrl = string.Empty;
            }

            if (string.IsNullOrEmpty(post_imageBase64))
            {
                post_imageBase64 = string.Empty;
            }

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        // The user id comes from Settings, not from the UserId property; the
                        // action key "create_post" tells the server which operation to run.
                        var values = new System.Collections.Generic.Dictionary<string, string>();
                        values.Add("action", "create_post");
                        values.Add("user_id", Settings.Psy_UserId);
                        values.Add("message", PostDescription);
                        values.Add("video_url", post_videoUrl);
                        values.Add("image", post_imageBase64);

                        var content = new FormUrlEncodedImageContent(values);
                        client.DefaultRequestHeaders.Range = new RangeHeaderValue(0, 1500000);
                        var response = await client.PostAsync(Settings.ApiUrl, content);

                        var data = response.Content.ReadAsStringAsync().Result;
                        // A reply that is not JSON throws, and an empty body gives null so the
                        // next line throws; both end in the catch below with an Exception alert.
                        LoginResponse postResponse = JsonConvert.DeserializeObject<LoginResponse>(data);

                        if (postResponse.isSuccess == true)
                        {
                            UserDialogs.Instance.HideLoading();

                            // The page closes only when the user taps DONE: the callback sends
                            // "UpdateNewsFeeds" with an empty string sender so feed subscribers
                            // can reload, sets App.BackToTabPage on iOS, then pops the modal with
                            // animation.
                            var alertConfig = new AlertConfig
                            {
                                Title = "Post Added",
                                Message = "You posted a new update.",
                                OkText = "DONE",
                                OnAction = () =>
                                {
                                    MessagingCenter.Send("", "UpdateNewsFeeds");

                                    if (Device.OS == TargetPlatform.iOS)
                                    {
                                        App.BackToTabPage = true;
                                    }

                                    _navigation.PopModalAsync(true);
                                }
                            };

                            UserDialogs.Instance.Alert(alertConfig);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            // The server's error text is shown under the title "Login Error".
                            await UserDialogs.Instance.AlertAsync(postResponse.error, "Login Error", "Okay");
                        }
                    }
                }
                else
                {
                    // Without a connection nothing is sent, and the fields keep their values for
                    // another try.
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exception", ex.Message, "OK");
            }
        }
    }
}
