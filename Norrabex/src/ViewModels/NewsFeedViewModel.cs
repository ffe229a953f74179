/*
 * Loads the user's news feed from the API and switches one page between the feed list and the
 * comments of a single post. The constructor fetches the feed at once through OnPagePreparing, and
 * fetches it again each time a string message named "UpdateNewsFeeds" arrives through
 * MessagingCenter, on the main thread. GetNewsFeedList posts the "newsfeed" action with the stored
 * user id, deserializes the reply and turns each raw post into a ShowFeed, splitting the text from
 * a trailing URL and copying its comments. The comment command fills GetCommentsList from the
 * tapped post and flips the visibility flags. Only the back command clears that list, so it has to
 * run between two comment views.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Norrabex.Common.Command;
using Norrabex.Helpers;
using Norrabex.Models;
using Norrabex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Norrabex.ViewModels
{
    public class NewsFeedViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only to push CreatePostPage modally.
        /// </summary>
        private INavigation _navigation;

        private bool _isBackArrowVisible;

        /// <summary>
        /// IsCommentsVisible and IsNewsFeedVisible are always set as an opposite pair, so exactly
        /// one of the two views is shown.
        /// </summary>
        private bool _IsCommentsVisible;

        private bool _IsNewsFeedVisible;

        private string _Title;

        /// <summary>
        /// Each fetch replaces this collection with a new one instead of editing it in place, so
        /// the page sees new data through the property change raised by the setter.
        /// </summary>
        private ObservableCollection<ShowFeed> _showNewsFeedList = new ObservableCollection<ShowFeed>();

        /// <summary>
        /// Holds the comments of one post at a time while the comments view is shown.
        /// </summary>
        private ObservableCollection<comments> _getCommentsList = new ObservableCollection<comments>();

        public NewsFeedViewModel(INavigation navigation)
        {
            _navigation = navigation;
            Header = "Newsfeed";
            // Start in the feed view, with the comments view and the back arrow hidden.
            IsBackArrowVisible = IsCommentsVisible = false;
            IsNewsFeedVisible = true;
            Title = "Newsfeed";
            // OnPagePreparing is async void, so the constructor returns before the feed arrives.
            // Until then the bound list is the empty collection from the field initializer.
            OnPagePreparing();
            OnCommentCommand = new DelegateCommand(OnCommentImageAsync);
            OnAddCommand = new DelegateCommand(OnAddImageAsync);
            OnLikeCommand = new DelegateCommand(OnLikeImageAsync);
            OnNavigationCommand = new DelegateCommand(OnNavigationBackAsync);
            OnCreatePostCommand = new DelegateCommand(OnCreatePostAsync);
            // The string payload is ignored: any such message triggers a full reload. The
            // assignment is marshalled to the main thread because ShowNewsFeedList is bound to the
            // UI.
            MessagingCenter.Subscribe<string>(this, "UpdateNewsFeeds", (sender) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        ShowNewsFeedList = await GetNewsFeedList();
                    }
                    catch (Exception ex)
                    {
                        
                    }
                });
            });

            Device.StartTimer(TimeSpan.FromMinutes(1), () =>
            {
                return true;
            });
        }

        /// <summary>
        /// In this class the feed reloads only at construction and on the UpdateNewsFeeds message,
        /// so a new post appears only after one of those happens.
        /// </summary>
        private void OnCreatePostAsync(object obj)
        {
            _navigation.PushModalAsync(new CreatePostPage());
        }
        /// <summary>
        /// Clearing the list here keeps the next post's comments from being appended to this post's
        /// comments, because OnCommentImageAsync only adds.
        /// </summary>
        private void OnNavigationBackAsync(object obj)
        {
            try
            {
                GetCommentsList.Clear();
                IsCommentsVisible = IsBackArrowVisible = false;
                IsNewsFeedVisible = true;
                Title = "Newsfeed";
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Flips the like state of the tapped post in the list and swaps its icon. No request is
        /// sent, so the change is local and is lost on the next fetch. Example: a post with feed_id
        /// 3 and isLiked false becomes isLiked true with LikeImage "icon_liked".
        /// </summary>
        private void OnLikeImageAsync(object obj)
        {
            var clickedItem = obj as ShowFeed;
           
            try
            {
                // feed_id values run 1..n within one fetch, so the lookup matches one item.
                // Because isLiked and LikeImage raise change notifications, the visible row
                // updates without the list being replaced.
                ShowNewsFeedList.Where(a => a.feed_id == clickedItem.feed_id).SingleOrDefault().isLiked = !clickedItem.isLiked;

                if (clickedItem.isLiked)
                {
                    ShowNewsFeedList.Where(a => a.feed_id == clickedItem.feed_id).SingleOrDefault().LikeImage = "icon_liked"; // icon_liked
                }
                else
                {
                    ShowNewsFeedList.Where(a => a.feed_id == clickedItem.feed_id).SingleOrDefault().LikeImage = "icon_like"; // icon_like
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        private void OnAddImageAsync(object obj)
        {
            try
            {
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Switches to the comments view and appends the tapped post's comments to GetCommentsList.
        /// </summary>
        private void OnCommentImageAsync(object obj)
        {

            try
            {
                IsCommentsVisible = IsBackArrowVisible = true;
                IsNewsFeedVisible = false;
                Title = "Comments";
                // The command parameter is the bound ShowFeed of the tapped row.
                var feed = obj as ShowFeed;
                // GetNewsFeedList always gives each post a non-null list, possibly empty, so a
                // post without comments just shows an empty comments view.
                if (feed.comment.Count > 0)
                {
                    foreach (var item in feed.comment)
                    {
                        GetCommentsList.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        public DelegateCommand OnCommentCommand
        {
            get; set;
        }

        public DelegateCommand OnAddCommand
        {
            get; set;
        }
        public DelegateCommand OnLikeCommand
        {
            get; set;
        }

        public DelegateCommand OnNavigationCommand
        {
            get; set;
        }

        public DelegateCommand OnCreatePostCommand
        {
            get; set;
        }


        /// <summary>
        /// The setter raises a change because fetches assign a new collection object rather than
        /// editing the current one.
        /// </summary>
        public ObservableCollection<ShowFeed> ShowNewsFeedList
        {
            get
            {
                return _showNewsFeedList;
            }
            set
            {
                _showNewsFeedList = value;
                OnPropertyChanged("ShowNewsFeedList");
            }
        }
        public ObservableCollection<comments> GetCommentsList
        {
            get
            {
                return _getCommentsList;
            }
            set
            {
                _getCommentsList = value;
                OnPropertyChanged("GetCommentsList");
            }
        }


        public bool IsBackArrowVisible
        {
            get
            {
                return _isBackArrowVisible;
            }
            set
            {
                _isBackArrowVisible = value;
                OnPropertyChanged("IsBackArrowVisible");
            }
        }
        public bool IsCommentsVisible
        {
            get
            {
                return _IsCommentsVisible;
            }
            set
            {
                _IsCommentsVisible = value;
                OnPropertyChanged("IsCommentsVisible");
            }
        }
        public bool IsNewsFeedVisible
        {
            get
            {
                return _IsNewsFeedVisible;
            }
            set
            {
                _IsNewsFeedVisible = value;
                OnPropertyChanged("IsNewsFeedVisible");
            }
        }
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }
        /// <summary>
        /// Public so the page can ask for a reload. GetNewsFeedList catches its own exceptions and
        /// always returns a collection, so this assignment always gets a list.
        /// </summary>
        public async void OnPagePreparing()
        {
            ShowNewsFeedList = await GetNewsFeedList();
        }

        /// <summary>
        /// Returns an empty collection rather than null on no connection, a failed response or any
        /// exception (shown in an alert), so callers can always assign the result to a bound
        /// property.
        /// </summary>
        private async Task<ObservableCollection<ShowFeed>> GetNewsFeedList()
        {
            ObservableCollection<ShowFeed> newsFeedList = new ObservableCollection<ShowFeed>();
            try
            {
                // When offline, an alert is shown and the empty list is returned, which clears the
                // feed on screen.
                if (CrossConnectivity.Current.IsConnected)
                {
                    using (var client = new HttpClient())
                    {
                        var values = new FormUrlEncodedContent(new[]
                         {
                        new KeyValuePair<string, string>("action", "newsfeed"),
                        new KeyValuePair<string, string>("user_id", Norrabex.Helpers.Settings.Psy_UserId)
                        });

                        // Sends a form-encoded POST with action=newsfeed and the stored user id.
                        var response = await client.PostAsync(Helpers.Settings.ApiUrl, values);

                        var json = response.Content.ReadAsStringAsync().Result;

                        var newsFeedResponse = JsonConvert.DeserializeObject<NewsFeedResponse>(json);

                        // On an unsuccessful reply, the server's error text is shown under the
                        // title "Login Error" and the returned list stays empty.
                        if (newsFeedResponse.isSuccess == true)
                        {

                            // feed_id comes from this counter, so ids are 1, 2, 3… in reply order.
                            // They are only meaningful within one fetch and restart at 1 on each
                            // reload.
                            var i = 0;
                            foreach (var item in newsFeedResponse.newsfeed)
                            {
                                var postContent = item.post_content;

                                // The last "http" in the post marks where its trailing URL starts.
                                // The branches below use this index to split the status text from
                                // the media link.
                                var lastUrlIndex = postContent.LastIndexOf("http");

                                string status = string.Empty;
                                string image = string.Empty;
                                var imageHeight = 0;

                                // Text with no URL becomes the whole status, and Height stays 0.
                                if (lastUrlIndex == -1)
                                {
                                    // no urls
                                    status = postContent;
                                    image = null;
                                }
                                else if (postContent.Contains("[bpfb_video]"))
                                {
                                    var videoTagIndex = postContent.LastIndexOf("[bpfb_video]");
                                    status = postContent.Substring(0, videoTagIndex) + " [bpfb_video] " + postContent.Substring(lastUrlIndex, postContent.Length - lastUrlIndex);
                                    image = null;
                                }
                                else
                                {
                                    // Otherwise the text before the last URL is the status and the
                                    // rest, up to the end, is used as the image source.
                                    status = postContent.Substring(0, lastUrlIndex);
                                    image = postContent.Substring(lastUrlIndex, postContent.Length - lastUrlIndex);
                                    while(image.Length > 5)
                                    {
                                        int nextUrlIndex = image.Substring(5).LastIndexOf("http");
                                        if (nextUrlIndex == -1)
                                        {
                                            break;
                                        }
                                        image = image.Substring(nextUrlIndex + 5, image.Length - nextUrlIndex - 5);
                                    }
                                    // Every post with an image gets the same fixed height of 200.
                                    imageHeight = 200;
                                }
                                // Always a new list, even when the reply has no comments, so later
                                // code can read Count without a null check.
                                var commentsList = new List<comments>();
                                if (item.comment != null && item.comment.Count > 0)
                                {
                                    foreach (var commentItem in item.comment)
                                    {
                                        comments commentObj = new comments
                                        {
                                            comment = commentItem.comment,
                                            dog_image = commentItem.dog_image,
                                            dog_name = commentItem.dog_name,
                                            comment_date = commentItem.comment_date,
                                            dog_breed = commentItem.dog_breed
                                        };
                                        commentsList.Add(commentObj);
                                    }
                                }
                                // The comment icon is shown only for posts that have comments;
                                // otherwise an empty string is assigned.
                                var commentImage = "icon_comment";
                                if (commentsList.Count() == 0)
                                {
                                    commentImage = string.Empty;
                                }
                                var feedObj = new ShowFeed()
                                {
                                    ProfileImage = item.dog_image,
                                    ProfileName = item.dog_name,
                                    SubProfileName = item.dog_breed,
                                    Status = status,
                                    UploadedImage = image,
                                    Time = item.date,
                                    Height = imageHeight,
                                    LikeImage = "icon_like",
                                    CommentImage = commentImage,
                                    comment = commentsList,
                                    feed_id = ++i
                                };
                                // isLiked is not set in the initializer, so it is false here and
                                // every fetched post starts with "icon_like".
                                if (feedObj.isLiked)
                                {
                                    feedObj.LikeImage = "icon_liked"; // icon_liked
                                }
                                else
                                {
                                    feedObj.LikeImage = "icon_like"; // icon_like
                                }
                                newsFeedList.Add(feedObj);

                            }


                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(newsFeedResponse.error, "Login Error", "Okay");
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
            return newsFeedList;
        }

    }
    /// <summary>
    /// Bound item for one feed row. Only LikeImage and isLiked raise change notifications, so the
    /// like toggle is the only change that updates a row already on screen; the other properties
    /// are set once when the row is built.
    /// </summary>
    public class ShowFeed : BaseModel
    {
        public ImageSource ProfileImage
        {
            get; set;
        }
        public string ProfileName
        {
            get; set;
        }
        public string SubProfileName
        {
            get; set;
        }
        public string Time
        {
            get; set;
        }
        public string Status
        {
            get; set;
        }
        public ImageSource UploadedImage
        {
            get; set;
        }
        public string PlaceName
        {
            get; set;
        }
        private ImageSource _LikeImage;
        public ImageSource LikeImage
        {
            get
            {
                return _LikeImage;
            }
            set
            {
                _LikeImage = value;
                OnPropertyChanged("LikeImage");
            }
        }
        public ImageSource CommentImage
        {
            get; set;
        }
        public ImageSource AddImage
        {
            get; set;
        }
        public int Height
        {
            get; set;
        }
        private bool _isLiked;
        public bool isLiked
        {
            get
            {
                return _isLiked;
            }
            set
            {
                _isLiked = value;
                OnPropertyChanged("isLiked");
            }
        }
        public List<comments> comment
        {
            get; set;
        }

        /// <summary>
        /// 1-based position of the post within the fetch that built it; OnLikeImageAsync uses it to
        /// find the row.
        /// </summary>
        public int feed_id
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Plain data for one comment, copied field by field from the reply. It raises no change
    /// notifications.
    /// </summary>
    public class comments
    {
        public string dog_name
        {
            get; set;
        }
        public string dog_image
        {
            get; set;
        }
        public string comment
        {
            get; set;
        }
        public string comment_date
        {
            get; set;
        }
        public string dog_breed
        {
            get; set;
        }
    }
}
