/*
 * Checks which first page the launcher picks, with and without a stored user, and what the custom
 * Android renderers do to entries and editors.
 */
using System.Linq;
using Android.Graphics;
using Norrabex.UserControls;
using Norrabex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace AppTests
{
	public class StartTests
	{
		[Fact]
		public void WithNoUserStoredTheLauncherShowsTheSignInPage()
		{
			using var phone = new Phone().Launch();
			Assert.IsType<SigninPage>(phone.Screen.Shown);
			// The sign-in page is the first event logged.
			Assert.Equal("page: SigninPage", phone.Lines.First());
		}

		[Fact]
		public void WithAUserStoredTheLauncherShowsTheHomePageWithItsFiveTabs()
		{
			using var phone = new Phone();
			var id = phone.User("Rex");
			phone.Launch(id);
			var home = Assert.IsType<HomeTabbedPage>(phone.Screen.MainPage);
			// Tab titles in order; other tests index these tabs, with Profile as the fifth.
			Assert.Equal(new[] { "Newsfeed", "Map", "Notifications", "Friends", "Profile" }, home.Children.Select(p => p.Title));
			Assert.Contains("tab: Newsfeed", phone.Lines);
		}

		[Fact]
		public void TheRenderersGiveAnEditorItsPlaceholderAsHintAndAnEntryItsTint()
		{
			using var phone = new Phone();
			phone.Launch(phone.User("Rex"));
			var entry = Phone.Find<CustomEntry>(phone.Screen.MainPage);
			var entryControl = phone.Screen.Renderer<EntryRenderer>(entry).Control;
			// The entry's background gets a SrcIn colour filter whose ARGB value is 0.
			Assert.Equal(PorterDuff.Mode.SrcIn, entryControl.Background.FilterMode);
			Assert.Equal(0, entryControl.Background.FilterColor.Value.ToArgb());

			phone.Tap(Phone.Find<Image>(phone.Screen.MainPage, i => i.StyleId == "btnPlus"));
			var editor = Phone.Find<CustomEditor>(phone.Page<CreatePostPage>());
			var editorControl = phone.Screen.Renderer<EditorRenderer>(editor).Control;
			// The editor's placeholder becomes the native hint, and its background is removed.
			Assert.Equal("Enter message...", editorControl.Hint);
			Assert.Null(editorControl.Background);
		}
	}
}
