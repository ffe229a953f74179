/*
 * Drives the news feed, the create-post page and the notifications tab through the Phone harness,
 * then checks both the rendered views and what phone.State holds on the server side. Tests seed
 * users, friendships, posts and comments directly, with Post or by editing phone.State, then
 * launch the app as one user and read rows back through Feed, which takes each row's fourth label
 * and second image. Compose and PostUpdate share one create-post path: launch as a new user, tap
 * the plus image, type, press Post Update and wait for the reloaded feed. Photo writes temporary
 * PNG files that the calling tests delete themselves.
 */
using System;
using System.IO;
using System.Linq;
using Api;
using Headless;
using Norrabex.Views;
using Norrabex.Views.SubViews;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace AppTests
{
	public class NewsFeedTests
	{
		/// <summary>
		/// The feed and the comments are separate ListViews on the same page, so a StyleId picks
		/// out the one wanted.
		/// </summary>
		static ListView List(Page page, string name) => Phone.Find<ListView>(page, l => l.StyleId == name);

		/// <summary>The feed rows as shown: the status label and the uploaded image of each.</summary>
		static (string Status, Image Image)[] Feed(Phone phone) => Phone.Rows(List(phone.Page<NewsFeedPage>(), "FeedListView"))
			.Select(c => (Phone.All<Label>(((ViewCell)c).View).ElementAt(3).Text, Phone.All<Image>(((ViewCell)c).View).ElementAt(1))).ToArray();

		/// <summary>
		/// Matches on the file of a FileImageSource only, so an image shown from a URI or with no
		/// source never matches.
		/// </summary>
		static Image Icon(Element root, string file) => Phone.Find<Image>(root, i => (i.Source as FileImageSource)?.File == file);

		/// <summary>
		/// Gives null for an image with no source or a non-file source, such as an uploaded picture
		/// shown by URI.
		/// </summary>
		static string File(Image image) => (image.Source as FileImageSource)?.File;

		/// <summary>
		/// Stores a post through the create_post action without the UI; image is Base64 data and
		/// video a URL, both empty by default, so a plain call makes a text post.
		/// </summary>
		static void Post(Phone phone, string id, string message, string image = "", string video = "") =>
			phone.Post("action", "create_post", "user_id", id, "message", message, "image", image, "video_url", video);

		/// <summary>The launched app with its create-post page open from the plus button.</summary>
		static CreatePostPage Compose(Phone phone, string photo = null)
		{
			// photo is handed to Launch as the file the gallery returns when a picture is chosen;
			// a newly created user means the feed starts empty.
			phone.Launch(phone.User("Rex"), photo: photo);
			phone.Tap(Phone.Find<Image>(phone.Page<NewsFeedPage>(), i => i.StyleId == "btnPlus"));
			return phone.Page<CreatePostPage>();
		}

		/// <summary>Posts the message, answers DONE, and waits until the feed shows the new post on top.</summary>
		static (string Status, Image Image) PostUpdate(Phone phone, CreatePostPage page, string message)
		{
			phone.Type(page, "Enter message...", message);
			phone.Press(page, "Post Update");
			phone.Shows("alert: Post Added: You posted a new update.");
			// The modal must be gone and the feed reloaded before reading it; a count of one
			// relies on this post being the only one stored, which holds when the test began with
			// Compose.
			phone.Until(() => phone.Screen.Modal == null && Feed(phone).Length == 1, "the feed with the new post");
			return Feed(phone)[0];
		}

		[Fact]
		public void TheFeedShowsOwnAndFriendsPostsNewestFirstInTheirThreeForms()
		{
			using var phone = new Phone();
			// Only rex and bella become friends, so max's post must stay out of rex's feed.
			string rex = phone.User("Rex"), bella = phone.User("Bella"), max = phone.User("Max");
			phone.Befriend(rex, bella);
			Post(phone, rex, "Walkies today");
			Post(phone, bella, "At the beach", image: Convert.ToBase64String(new byte[] { 1, 2, 3 }));
			Post(phone, max, "Not a friend");
			Post(phone, bella, "My trick", video: "https://videos.example/v/42");
			phone.Launch(rex);
			// Four posts are stored but three are expected, because the non-friend's post is
			// filtered out.
			phone.Until(() => Feed(phone).Length == 3, "three posts");

			var feed = Feed(phone);
			// Newest first. A video row's status is the message, two spaces, a [bpfb_video] marker
			// and the URL; an image row's status has a trailing space after the message.
			Assert.Equal(new[] { "My trick  [bpfb_video] https://videos.example/v/42", "At the beach ", "Walkies today" }, feed.Select(r => r.Status));
			// Only the image row reserves 200 units of height; the text and video rows keep their
			// image at height zero.
			Assert.Equal(new[] { 0.0, 200, 0 }, feed.Select(r => r.Image.HeightRequest));
			// Posts keeps insertion order, so index 1 is bella's image post, and its stored name
			// builds the expected upload URL.
			var upload = phone.State.Posts[1].Image;
			Assert.Equal(phone.Url + "/uploads/" + upload, ((UriImageSource)feed[1].Image.Source).Uri.ToString());
			// The video row's image carries no file image source.
			Assert.Null(File(feed[0].Image));
		}

		[Fact]
		public void LikeTogglesAPostBetweenLikeAndLiked()
		{
			using var phone = new Phone();
			var rex = phone.User("Rex");
			Post(phone, rex, "Walkies today");
			phone.Launch(rex);
			phone.Until(() => Feed(phone).Length == 1, "the post");
			// The row's view is kept so its icon can be looked up again by its new file after each
			// tap.
			var row = ((ViewCell)Phone.Rows(List(phone.Page<NewsFeedPage>(), "FeedListView"))[0]).View;

			// The tapped image is the row's third; after a tap its source must switch to the liked
			// icon.
			phone.Tap(Icon(row, "icon_like"));
			Assert.Equal("icon_liked", File(Phone.All<Image>(row).ElementAt(2)));
			phone.Tap(Icon(row, "icon_liked"));
			Assert.Equal("icon_like", File(Phone.All<Image>(row).ElementAt(2)));
		}

		[Fact]
		public void APostsCommentButtonShowsItsCommentsAndBackReturnsToTheFeedWithThemCleared()
		{
			using var phone = new Phone();
			string rex = phone.User("Rex"), bella = phone.User("Bella");
			Post(phone, rex, "Walkies today");
			Post(phone, rex, "Nobody answers this");
			// Posts[0] is the older post. Newest-first ordering puts it in the second row, so
			// rows[1] is the one with a comment. The state is locked while its comment list is
			// changed.
			lock (phone.State)
				phone.State.Posts[0].Comments.Add(new Comment { UserId = bella, Text = "Take me too!" });
			phone.Launch(rex);
			phone.Until(() => Feed(phone).Length == 2, "two posts");
			var page = phone.Page<NewsFeedPage>();
			var rows = Phone.Rows(List(page, "FeedListView")).Select(c => ((ViewCell)c).View).ToList();
			// The top row holds the post with no comments, and its fourth image has no file.
			Assert.True(string.IsNullOrEmpty(File(Phone.All<Image>(rows[0]).ElementAt(3))));

			phone.Tap(Icon(rows[1], "icon_comment"));
			var back = Icon(page, "icon_backarrow");
			// The page swaps its feed view for the comments view in place and shows a back arrow;
			// no new page is pushed.
			Assert.True(back.IsVisible && Phone.Find<CommentsView>(page).IsVisible && !Phone.Find<NewsFeedView>(page).IsVisible);
			// The first label on the page is the section title.
			Assert.Equal("Comments", Phone.Find<Label>(page).Text);
			var comments = Phone.Rows(List(page, "CommentsListView"));
			// Labels at every third index, 0 and 3, hold the commenter's name and the comment
			// text.
			Assert.Equal(new[] { "Bella", "Take me too!" }, Phone.All<Label>(((ViewCell)comments.Single()).View).Where((l, i) => i % 3 == 0).Select(l => l.Text));

			phone.Tap(back);
			Assert.True(!back.IsVisible && !Phone.Find<CommentsView>(page).IsVisible && Phone.Find<NewsFeedView>(page).IsVisible);
			Assert.Equal("Newsfeed", Phone.Find<Label>(page).Text);
			// Going back also empties the comments list, so the next post opened does not show old
			// comments.
			Assert.Empty(Phone.Rows(List(page, "CommentsListView")));
		}

		[Theory]
		[InlineData("")]
		[InlineData("Enter message...")]
		public void PostUpdateWithNoTextOrThePlaceholderAlertsAndSendsNothing(string text)
		{
			using var phone = new Phone();
			var page = Compose(phone);
			// Typing the placeholder itself counts as no content, the same as an empty string.
			phone.Type(page, "Enter message...", text);
			phone.Press(page, "Post Update");
			phone.Shows("alert: Alert: Please enter some content to post.");
			Assert.Empty(phone.State.Posts);
			// The same page instance is still on screen, so nothing was pushed or popped.
			Assert.Same(page, phone.Page<CreatePostPage>());
		}

		[Fact]
		public void ATextPostIsAddedAndDoneShowsItInTheReloadedFeed()
		{
			using var phone = new Phone();
			var page = Compose(phone);
			var row = PostUpdate(phone, page, "Off to the park");
			// A text-only status is the message alone, with no trailing space.
			Assert.Equal("Off to the park", row.Status);
			Assert.Equal("Off to the park", phone.State.Posts.Single().Message);
		}

		[Fact]
		public void APhotoFromTheGalleryIsUploadedAs500By500AndShownAsAnImageRow()
		{
			// The picture is 120 by 80 and not square, so an upload of 500 by 500 shows it was
			// resized to fixed dimensions.
			var photo = Photo(120, 80);
			// The finally block deletes the temp file even when an assertion fails.
			try
			{
				using var phone = new Phone();
				var page = Compose(phone, photo);
				phone.Tap(Icon(page, "icon_add_image"));
				// Picking an image reveals the preview grid, with the chosen picture set as its
				// source.
				Assert.True(Phone.Find<Grid>(page, g => g.StyleId == "stkImage").IsVisible);
				Assert.NotNull(Phone.Find<Image>(page, i => i.StyleId == "imgPost").Source);

				var row = PostUpdate(phone, page, "New collar");
				var upload = phone.State.Posts.Single().Image;
				// The bytes stored on the server must decode to exactly 500 by 500, whatever the
				// source size.
				using (var image = SKBitmap.Decode(phone.State.Uploads[upload]))
					Assert.Equal((500, 500), (image.Width, image.Height));
				// Like the seeded image post, the status ends with a space and the image reserves
				// 200 units.
				Assert.Equal(("New collar ", 200.0), (row.Status, row.Image.HeightRequest));
				Assert.Equal(phone.Url + "/uploads/" + upload, ((UriImageSource)row.Image.Source).Uri.ToString());
			}
			finally
			{
				System.IO.File.Delete(photo);
			}
		}

		[Fact]
		public void APastedVideoUrlIsPostedAndShownAsAVideoPost()
		{
			using var phone = new Phone();
			var page = Compose(phone);
			phone.Tap(Icon(page, "icon_add_video"));
			// The video button shows a URL box, which is found by its placeholder.
			phone.Type(page, "Paste video url here..", "https://videos.example/v/7");
			var row = PostUpdate(phone, page, "Watch this");
			Assert.Equal("Watch this  [bpfb_video] https://videos.example/v/7", row.Status);
			Assert.Equal("https://videos.example/v/7", phone.State.Posts.Single().Video);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void CancellingThePhotoOrTheVideoClearsIt(bool video)
		{
			// Both cases get a gallery photo, but only the image case picks it.
			var photo = Photo(20, 20);
			using var phone = new Phone();
			var page = Compose(phone, photo);
			phone.Tap(Icon(page, video ? "icon_add_video" : "icon_add_image"));
			if (video)
				phone.Type(page, "Paste video url here..", "https://videos.example/v/7");
			// Tapping the cancel grid for the chosen attachment brings back the stkSelect row of
			// pick buttons.
			phone.Tap(Phone.Find<Grid>(page, g => g.StyleId == (video ? "btnVideoCancle" : "btnImageCancle")));
			Assert.True(Phone.Find<StackLayout>(page, s => s.StyleId == "stkSelect").IsVisible);

			PostUpdate(phone, page, "Just words");
			System.IO.File.Delete(photo);
			var post = phone.State.Posts.Single();
			// After a cancel, the stored post has a null image and an empty video string, the same
			// as a plain text post.
			Assert.Equal((null, ""), (post.Image, post.Video));
		}

		[Fact]
		public void TheNotificationsTabListsTheUsersNotificationsAndRefreshesAfterAMinute()
		{
			using var phone = new Phone();
			string rex = phone.User("Rex"), bella = phone.User("Bella"), max = phone.User("Max");
			// The friend request is sent before launch, so the first load already holds one
			// notification.
			phone.Post("action", "add_friend", "user_id", bella, "friend_user_id", rex);
			phone.Launch(rex);
			var home = (TabbedPage)phone.Screen.MainPage;
			// Notifications is the third tab.
			phone.Do(() => home.CurrentPage = home.Children[2]);
			var list = Phone.Find<ListView>(phone.Page<NotificationsPage>());
			// Each notification row has a single label, and Shown reads those labels in list
			// order.
			string[] Shown() => Phone.Rows(list).Select(c => Phone.All<Label>(((ViewCell)c).View).Single().Text).ToArray();
			phone.Until(() => Shown().Length == 1, "the notification");
			Assert.Equal("Bella sent you a friend request", Shown()[0]);

			// A second request arrives after the list has loaded.
			phone.Post("action", "add_friend", "user_id", max, "friend_user_id", rex);
			phone.Idle();
			// Even after pending work settles, the list still shows one entry, because it is not
			// reloaded until the minute passes.
			Assert.Single(Shown());
			// Skipping a minute on the main loop fires the periodic refresh.
			MainLoop.Skip(TimeSpan.FromMinutes(1));
			phone.Until(() => Shown().Length == 2, "the refreshed list");
			// The newer request is listed first.
			Assert.Equal("Max sent you a friend request", Shown()[0]);

			// Offline, the minute passes without an alert and the list stays.
			Plugin.Connectivity.CrossConnectivity.Current.IsConnected = false;
			MainLoop.Skip(TimeSpan.FromMinutes(1));
			phone.Idle();
			// Both conditions are checked: the two rows stay, and no network-error alert was
			// logged.
			Assert.Equal((2, false), (Shown().Length, phone.Lines.Any(l => l.StartsWith("alert: Network Error!"))));
		}

		/// <summary>
		/// Writes a blank PNG of the given size to a uniquely named temp file and returns its path.
		/// </summary>
		static string Photo(int width, int height)
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			using (var bitmap = new SKBitmap(width, height))
			using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
				System.IO.File.WriteAllBytes(path, png.ToArray());
			return path;
		}
	}
}
