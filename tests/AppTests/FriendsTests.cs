/*
 * Drives the Friends tab end to end through a Phone backed by an in-memory store: dog search and
 * friend requests, the friends list with unfriending, message threads with replies, and new
 * messages. Each case makes a fresh Phone, registers four dogs with Dogs and reaches its screen
 * through Open, Thread or Compose. Checks compare the rows' label texts, and they read the store
 * under its lock with Locked or query it with Post as another user.
 */
using System.Collections.Generic;
using System.Linq;
using Norrabex.UserControls;
using Norrabex.Views;
using Norrabex.Views.SubViews;
using Xamarin.Forms;
using Xunit;

namespace AppTests
{
	public class FriendsTests
	{
		const string Me = "Rex";

		/// <summary>Registers Rex, Bella, Max and Duke with their profiles (age is the stored dog_age) and returns their ids.</summary>
		static (string Me, string Bella, string Max, string Duke) Dogs(Phone phone)
		{
			// Every posted value is text, so the age goes out as its string form, for example "-1"
			// for Rex.
			string Dog(string name, string council, string breed, int age)
			{
				var id = phone.User(name);
				phone.Post("action", "profile_update", "user_id", id, "dog_name", name, "dog_council", council, "dog_breed", breed, "dog_age", age.ToString());
				return id;
			}
			// Tuple elements run left to right, so the dogs are made in the order Rex, Bella, Max,
			// Duke. Max and Duke share Stonebridge Council and Bella and Duke are Pugs, so a
			// council filter, a breed filter and both together each pick a different set in
			// SearchRules.
			return (Dog(Me, "Bayside Vale Council", "Beagle", -1), Dog("Bella", "Greenhill Shire", "Pug", 2), Dog("Max", "Stonebridge Council", "Beagle", 0), Dog("Duke", "Stonebridge Council", "Pug", 7));
		}

		/// <summary>Opens the Friends tab; with a toolbar item, waits for the page's own load of its list, taps it and waits for the reload.</summary>
		static (FriendsPage, ListView) Open(Phone phone, string user, string toolbar = null, string list = null, int rows = 0)
		{
			phone.Launch(user);
			var home = (HomeTabbedPage)phone.Screen.MainPage;
			phone.Do(() => home.CurrentPage = home.Children[3]);
			var page = phone.Page<FriendsPage>();
			if (toolbar == null)
				return (page, null);
			var view = List(page, list);
			// The page loads its list once on its own. Waiting for that load first makes the
			// ItemsSource captured next belong to it, so a late first load cannot pass the reload
			// check.
			Wait(phone, view, rows);
			var before = view.ItemsSource;
			// The toolbar item is the Grid whose tap recognizer carries its name, such as
			// FriendsView, as CommandParameter.
			phone.Tap(Phone.Find<Grid>(page, g => g.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => (string)t.CommandParameter == toolbar)));
			// A reload shows only as ItemsSource becoming a different object.
			phone.Until(() => view.ItemsSource != before, list + " to reload");
			return (page, view);
		}

		static ListView List(Element root, string name) => Phone.Find<ListView>(root, l => l.StyleId == name);

		/// <summary>
		/// Joins the texts of all Labels in the cell, as in Bella|Pug|2-3yrs|Greenhill Shire|0
		/// Friends. An empty or null text still adds its separator, which gives message rows their
		/// trailing |.
		/// </summary>
		static string Row(Cell cell) => string.Join("|", Phone.All<Label>(((ViewCell)cell).View).Select(l => l.Text));

		static List<string> Rows(ListView list) => Phone.Rows(list).Select(Row).ToList();

		static View Cell(ListView list, int row = 0) => ((ViewCell)list.TemplatedItems[row]).View;

		static void Wait(Phone phone, ListView list, int count) => phone.Until(() => Phone.Rows(list).Count == count, count + " rows in " + list.StyleId);

		/// <summary>
		/// An element is seen when it and each ancestor up to the nearest Page, or up to the root,
		/// are visible. Elements that are not VisualElements are passed over, and the Page's own
		/// IsVisible is not checked. Since &amp;&amp; binds tighter than ||, the visibility test
		/// and the recursion form one branch.
		/// </summary>
		static bool Seen(Element e) => e == null || e is Page || (!(e is VisualElement v) || v.IsVisible) && Seen(e.Parent);

		/// <summary>
		/// The readers passed in call ToList, so enumerating the store also finishes under its
		/// lock.
		/// </summary>
		static T Locked<T>(Phone phone, System.Func<Api.Store, T> read) { lock (phone.State) return read(phone.State); }

		static List<BindablePicker> Pickers(Phone phone, FriendsPage page)
		{
			var pickers = Phone.All<BindablePicker>(Phone.Find<SearchFriendsView>(page)).ToList();
			// Each list holds All first, so more than one item means the store's councils and
			// breeds have been added.
			phone.Until(() => pickers[0].Items.Count > 1 && pickers[1].Items.Count > 1, "the council and breed pickers");
			return pickers;
		}

		static void Pick(Phone phone, BindablePicker picker, string item) => phone.Do(() => picker.SelectedIndex = picker.Items.IndexOf(item));

		[Fact]
		public void ASearchByCouncilListsTheMatchingDogsAndAddFriendSendsTheRequest()
		{
			using var phone = new Phone();
			var (me, bella, _, _) = Dogs(phone);
			var (page, _) = Open(phone, me);
			var pickers = Pickers(phone, page);
			Assert.True(Seen(pickers[0]));
			// All comes first, then the store's councils or breeds in the store's order.
			Assert.Equal(new[] { "All" }.Concat(phone.State.Councils), pickers[0].Items);
			Assert.Equal(new[] { "All" }.Concat(phone.State.Breeds), pickers[1].Items);
			Pick(phone, pickers[0], "Greenhill Shire");
			phone.Press(page, "Search");
			var list = List(page, "SearchListView");
			Wait(phone, list, 1);
			// A row gives name, breed, age band, council and friend count; Bella's stored age 2
			// shows as 2-3yrs.
			Assert.Equal("Bella|Pug|2-3yrs|Greenhill Shire|0 Friends", Rows(list)[0]);

			phone.Press(Cell(list), "AddFriend");
			phone.Shows("alert: Friend Request Success: Friend request sent");
			// The request is read back as Bella: her one friend_request entry has Rex, the sender,
			// as friends_user_id.
			var requests = phone.Post("action", "friend_request", "user_id", bella)["friendrequest"];
			Assert.Equal(me, (string)requests.Single()["friends_user_id"]);
		}

		// The search rules: with no filter (nothing or "All" chosen) it alerts and sends nothing; a blank
		// name is sent empty; the age filter is the picker index (stored age + 1); filters combine.
		[Theory]
		[InlineData(null, null, null, "", "alert")]
		[InlineData("All", "All", "All", "", "alert")]
		[InlineData(null, null, null, "   ", "Bella,Duke,Max,Rex")]
		[InlineData("All", "Pug", null, "", "Bella,Duke")]
		[InlineData(null, null, "0-1 year", "", "Max")]
		[InlineData(null, null, "Over 7 years", "", "Duke")]
		[InlineData("Stonebridge Council", "Pug", null, "", "Duke")]
		[InlineData(null, null, null, "ma", "Max")]
		public void SearchRules(string council, string breed, string age, string name, string found)
		{
			using var phone = new Phone();
			var (page, _) = Open(phone, Dogs(phone).Me);
			var pickers = Pickers(phone, page);
			// Zip pairs the pickers with council, breed and age in that order. A null leaves its
			// picker alone, so the first case chooses nothing.
			foreach (var (picker, item) in pickers.Zip(new[] { council, breed, age }))
				if (item != null)
					Pick(phone, picker, item);
			// Three spaces with no picker chosen still run the search and find all four dogs, so
			// typed text alone gets past the no-filter alert.
			phone.Type(page, "Enter name", name);
			phone.Press(page, "Search");
			if (found == "alert")
			{
				phone.Shows("alert: Alert: Please select at least one of the Breeds, Councils or Age.");
				Assert.DoesNotContain("loading: Loading...", phone.Lines);
				return;
			}
			var list = List(page, "SearchListView");
			Wait(phone, list, found.Split(',').Length);
			// Only each row's first field, the name, is compared, and the names are sorted, so the
			// list's own order does not matter.
			Assert.Equal(found, string.Join(",", Rows(list).Select(r => r.Split('|')[0]).OrderBy(n => n)));
		}

		[Fact]
		public void RequestsListTheIncomingOnesAcceptBefriendsAndRejectDrops()
		{
			using var phone = new Phone();
			var (me, bella, max, _) = Dogs(phone);
			// Bella and then Max ask Rex, which gives the two incoming rows that Open waits for.
			phone.Post("action", "add_friend", "user_id", bella, "friend_user_id", me);
			phone.Post("action", "add_friend", "user_id", max, "friend_user_id", me);
			var (_, list) = Open(phone, me, "FriendRequestsView", "FriendRequestsListView", 2);
			Assert.True(Seen(list));
			Assert.Equal("Bella|2-3 yrs|Council:|Greenhill Shire|Breed:|Pug|0 Friends", Rows(list)[0]);

			// Accepting the first row, Bella's, leaves Max's request and stores Rex and Bella as
			// friends.
			phone.Press(Cell(list), "Accept");
			phone.Shows("alert: Friend Request Accepted Success: Friend request accepted");
			Wait(phone, list, 1);
			Assert.StartsWith("Max|", Rows(list)[0]);
			Assert.NotNull(Locked(phone, s => s.Friendship(me, bella)));

			// Rejecting Max stores no friendship and leaves no request of any kind in the store.
			phone.Press(Cell(list), "Reject");
			phone.Shows("alert: Reject friend request: Friend Request Rejected");
			Wait(phone, list, 0);
			Assert.Null(Locked(phone, s => s.Friendship(me, max)));
			Assert.Empty(Locked(phone, s => s.Requests.ToList()));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void FriendsListTheFriendsWithCountsAndUnfriendRemovesOnlyWhenConfirmed(bool confirm)
		{
			using var phone = new Phone();
			var (me, bella, max, _) = Dogs(phone);
			// Bella is friends with Rex and Max, so her row shows 2 Friends. Max is not Rex's
			// friend and gets no row.
			phone.Befriend(me, bella);
			phone.Befriend(bella, max);
			var (_, list) = Open(phone, me, "FriendsView", "MyFriendsListView", 1);
			Assert.True(Seen(list));
			Assert.Equal("Bella|2-3 yrs|2 Friends|Greenhill Shire|Pug", Rows(list)[0]);

			// The static answer is set before the press so that it decides the confirm dialog.
			Acr.UserDialogs.UserDialogs.ConfirmAnswer = confirm;
			phone.Press(Cell(list), "Unfriend");
			phone.Shows("confirm: Friend Remove: Are you sure to remove friend");
			if (confirm)
			{
				phone.Shows("alert: Friend Remove Success: Friend removed");
				Wait(phone, list, 0);
			}
			// The friendship and the row both go only when the removal is confirmed.
			Assert.Equal(confirm, Locked(phone, s => s.Friendship(me, bella)) == null);
			Assert.Equal(confirm ? 0 : 1, Phone.Rows(list).Count);
		}

		/// <summary>Bella writes to Rex; Rex opens the Messages tab and the thread.</summary>
		static (Phone, string Me, string Bella, MessageDetailAndReplyView) Thread()
		{
			// The Phone is left undisposed here; each caller takes it over with a using
			// declaration.
			var phone = new Phone();
			var (me, bella, max, _) = Dogs(phone);
			// An empty thread_id starts a new thread. Bella's message to Max must not show for
			// Rex, which the single expected row checks.
			phone.Post("action", "send_message", "sender_id", bella, "thread_id", "", "to", me, "subject", "Walk", "content", "Park at six?");
			phone.Post("action", "send_message", "sender_id", bella, "thread_id", "", "to", max, "subject", "Vet", "content", "Tomorrow");
			var (_, list) = Open(phone, me, "FriendsMessagesView", "FriendMessageListView");
			Assert.True(Seen(list));
			Assert.Equal(new[] { "From:|Bella|Subject:|Walk|Message:|Park at six?|" }, Rows(list));
			// Raises the row tap for the first cell as a user's tap would, which opens the
			// thread's page.
			phone.Do(() => list.NotifyRowTapped(0, list.TemplatedItems[0]));
			return (phone, me, bella, phone.Page<MessageDetailAndReplyView>());
		}

		static Label Text(Page page, string text) => Phone.Find<Label>(page, l => l.Text == text);

		[Fact]
		public void AThreadOpensAndSendPostsTheReplyInTheSameThreadToTheOtherUser()
		{
			var (phone, me, bella, detail) = Thread();
			using var _ = phone;
			Assert.True(Seen(Text(detail, "Park at six?")));

			phone.Press(detail, "REPLY");
			Assert.True(Seen(Phone.Find<CustomEditor>(detail)));
			Assert.True(Seen(Text(detail, "Reply to Message")));
			phone.Type(detail, "Enter your message...", "See you there");
			phone.Press(detail, "SEND");
			phone.Shows("alert: Message Sent.: Your reply is on it's way.");
			phone.Until(() => phone.Screen.Modal == null, "the message page to close");

			// The reply is checked from Bella's side. Her one room titled Walk now ends with the
			// reply sent by Rex, so the reply joined the existing thread instead of starting
			// another.
			var room = phone.Post("action", "all_message_rooms", "user_id", bella)["service"].Single(r => (string)r["subject"] == "Walk");
			Assert.Equal(("Walk", "See you there", me), ((string)room["subject"], (string)room["message"], (string)room["sender_id"]));
		}

		/// <summary>
		/// The last case types the placeholder text itself, which gets a different alert from empty
		/// or blank input.
		/// </summary>
		[Theory]
		[InlineData("", "Please enter your message.")]
		[InlineData("   ", "Please enter your message.")]
		[InlineData("Enter your message...", "Please enter Message.")]
		public void AnEmptyOrPlaceholderReplyAlertsAndSendsNothing(string reply, string alert)
		{
			var (phone, _, _, detail) = Thread();
			using var __ = phone;
			phone.Press(detail, "REPLY");
			phone.Type(detail, "Enter your message...", reply);
			phone.Press(detail, "SEND");
			phone.Shows("alert: Alert: " + alert);
			Assert.Same(detail, phone.Screen.Modal);
			Assert.Single(Locked(phone, s => s.Threads.Single(t => t.Subject == "Walk").Messages.ToList()));
		}

		[Fact]
		public void CancelLeavesReplyModeAndDropsTheDraftThenBackClosesThePage()
		{
			var (phone, _, _, detail) = Thread();
			using var __ = phone;
			phone.Press(detail, "REPLY");
			phone.Type(detail, "Enter your message...", "Draft");
			phone.Tap(Text(detail, "Cancel"));
			Assert.True(Seen(Text(detail, "Park at six?")));
			Assert.False(Seen(Phone.Find<CustomEditor>(detail)));
			// The hidden editor is still in the tree, so its empty text shows that the draft was
			// dropped.
			Assert.Equal("", Phone.Find<CustomEditor>(detail).Text);
			Assert.Contains(Phone.All<Button>(detail), b => b.Text == "REPLY");

			phone.Tap(Text(detail, "Back"));
			Assert.Null(phone.Screen.Modal);
			phone.Page<FriendsPage>();
		}

		/// <summary>Opens the compose page from the Messages tab; with pick, chooses Bella in the recipient picker.</summary>
		static (FriendsPage, CreateNewMessageView) Compose(Phone phone, bool pick)
		{
			var (page, _) = Open(phone, Dogs(phone).Me, "FriendsMessagesView", "FriendMessageListView");
			phone.Press(page, "Create Message");
			var compose = phone.Page<CreateNewMessageView>();
			if (pick)
			{
				// Tapping the recipient row, the parent of lblDogName, opens the dog picker as a
				// popup.
				var to = Phone.Find<Label>(compose, l => l.StyleId == "lblDogName");
				phone.Tap((View)to.Parent);
				var list = List(phone.Page<SelectDogPickerView>(), "DogPickerList");
				Wait(phone, list, 3);
				// Every dog but Rex is listed, sorted by name rather than in the order the dogs
				// were made.
				Assert.Equal(new[] { "Bella", "Duke", "Max" }, Rows(list));
				phone.Do(() => list.NotifyRowTapped(0, list.TemplatedItems[0]));
				phone.Until(() => phone.Screen.Popup == null, "the picker to close");
				Assert.Equal("Bella", to.Text);
			}
			return (page, compose);
		}

		[Fact]
		public void ANewMessageToAPickedDogMakesAThreadTheRecipientSeesAndDoneRefreshesTheList()
		{
			using var phone = new Phone();
			var (page, compose) = Compose(phone, true);
			var messages = List(page, "FriendMessageListView");
			Assert.Empty(Phone.Rows(messages));
			phone.Type(compose, "Enter Subject", "Walk");
			phone.Type(compose, "Enter your message...", "Park at six?");
			phone.Press(compose, "SEND");
			phone.Shows("alert: Message Sent: Your message was sent.");
			phone.Until(() => phone.Screen.Modal == null, "the compose page to close");
			Wait(phone, messages, 1);
			Assert.Equal("From:|Bella|Subject:|Walk|Message:|Park at six?|", Rows(messages)[0]);

			// Compose does not return the dogs' ids, so Bella's id is looked up by name.
			var bella = Locked(phone, s => s.Users.Single(u => u.Name == "Bella").Id);
			var room = phone.Post("action", "all_message_rooms", "user_id", bella)["service"].Single();
			Assert.Equal(("Walk", "Park at six?", Me), ((string)room["subject"], (string)room["message"], (string)room["dogname"]));
		}

		[Theory]
		[InlineData(false, "Walk", "Hi", "Please select your friend's name.")]
		[InlineData(true, "", "Hi", "Please enter subject.")]
		[InlineData(true, "Walk", "", "Please enter Message.")]
		[InlineData(true, "Walk", "Enter your message...", "Please enter Message.")]
		public void TheNewMessageChecksAlertAndSendNothing(bool pick, string subject, string message, string alert)
		{
			using var phone = new Phone();
			var (_, compose) = Compose(phone, pick);
			phone.Type(compose, "Enter Subject", subject);
			phone.Type(compose, "Enter your message...", message);
			phone.Press(compose, "SEND");
			phone.Shows("alert: Alert: " + alert);
			Assert.Same(compose, phone.Screen.Modal);
			Assert.Empty(Locked(phone, s => s.Threads.ToList()));
		}
	}
}
