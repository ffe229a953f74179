/*
 * Drives the map tab through a Phone backed by an in-memory store, reading markers off the Android
 * map renderer. The tab is a CheckInPage holding a map of places and friends, a check-in view with
 * its own map, and a friends list. Each case gets its own Phone and a process time zone in which
 * local time is near noon, and Dispose puts TZ back. OpenMap launches a user, opens the tab and
 * waits for markers. Places rewrites the store's place list from its first place, and CheckIn
 * posts a friend's check-in in UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Android.Gms.Maps.Model;
using Android.Widget;
using Norrabex.UserControls;
using Norrabex.Views;
using Norrabex.Views.Components;
using Norrabex.Views.SubViews;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xunit;
using D = Norrabex.Droid.Resource.Drawable;
using R = Norrabex.Droid.Resource.Id;

namespace AppTests
{
	public class MapTests : IDisposable
	{
		/// <summary>
		/// This is TZ as it stood when the class loaded, null if it was unset, and Dispose restores
		/// it after every case.
		/// </summary>
		static readonly string zone = Environment.GetEnvironmentVariable("TZ");
		readonly Phone phone = new Phone();
		CheckInPage page;

		static string Today => DateTime.Today.ToString("dd/MM/yyyy");

		// The phone's clock reads about noon in a zone away from UTC, so "later today" and "30 minutes ago" stay today.
		public MapTests() => Zone($"Etc/GMT{DateTime.UtcNow.Hour - 12:+0;-0;+0}");

		public void Dispose()
		{
			phone.Dispose();
			Zone(zone);
		}

		/// <summary>
		/// Clearing TimeZoneInfo's cache makes local time follow the new TZ. For example, at 03:xx
		/// UTC the constructor passes Etc/GMT-9, which the tz naming takes as UTC+9, so local time
		/// is 12:xx; at 20:xx UTC it passes Etc/GMT+8, that is UTC-8, so local time is again 12:xx.
		/// </summary>
		static void Zone(string tz)
		{
			Environment.SetEnvironmentVariable("TZ", tz);
			TimeZoneInfo.ClearCachedData();
		}

		void OpenMap(string user, bool located = true)
		{
			// This sets the phone's position, or with located false leaves it with no known
			// position.
			phone.Launch(user, location: located ? new Plugin.Geolocator.Abstractions.Position(-33.87, 151.2) : null);
			var home = (HomeTabbedPage)phone.Screen.MainPage;
			phone.Do(() => home.CurrentPage = home.Children[1]);
			page = phone.Page<CheckInPage>();
			// Any marker on the check-in view's map is taken as the sign that the places have
			// loaded.
			phone.Until(() => Markers<CheckInView>().Count > 0, "the places on the map");
			phone.Idle();
		}

		/// <summary>
		/// The given local time goes out as UTC text in yyyy-MM-dd HH:mm:ss form. The place and its
		/// coordinates are always Riverbend Off-Leash Park's.
		/// </summary>
		void CheckIn(string user, DateTime local) =>
			phone.Post("action", "checkin", "user_id", user, "latitude", "-33.8731", "longitude", "151.2065",
				"checkin_datetime", local.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"), "checkin_location", "Riverbend Off-Leash Park");

		/// <summary>
		/// Each view on the page holds its own CustomMap, so T picks which map's markers are read.
		/// </summary>
		Android.Gms.Maps.GoogleMap Map<T>() where T : View => phone.Screen.Renderer<MapRenderer>(Phone.Find<CustomMap>(Phone.Find<T>(page))).Control.Map;

		List<Marker> Markers<T>() where T : View => Map<T>().Markers;

		/// <summary>
		/// Where several markers share a title, the last one is taken.
		/// </summary>
		Marker At(string title) => Markers<FindMyFriendsView>().Last(m => m.Title == title);

		void Tool(string tag) => phone.Tap(Phone.Find<Grid>(Phone.Find<TopToolbarIconView>(page, t => t.Tag == tag)));

		/// <summary>
		/// Returns the visibility of each Image in a toolbar item. The selected item shows its
		/// first image and hides its second, so on the map view FindMyFriendsView reads true,false
		/// and the other two read false,true.
		/// </summary>
		bool[] Icons(string tag) => Phone.All<Image>(Phone.Find<TopToolbarIconView>(page, t => t.Tag == tag)).Select(i => i.IsVisible).ToArray();

		/// <summary>
		/// Gives the names of the visible sub-views, those in CheckInView's namespace, joined with
		/// commas, so a single name means exactly one is showing. The friends list's type is
		/// FriendsListView, while its toolbar tag is FriendListView.
		/// </summary>
		string Showing => string.Join(",", Phone.All<ContentView>(page).Where(v => v.IsVisible && v.GetType().Namespace == typeof(CheckInView).Namespace).Select(v => v.GetType().Name));

		/// <summary>
		/// Only visible labels are read, and their text can be empty or null.
		/// </summary>
		static List<string> Texts(Element e) => Phone.All<Label>(e).Where(l => l.IsVisible).Select(l => l.Text).ToList();

		List<List<string>> Rows => Phone.Rows(Phone.Find<ListView>(Phone.Find<FriendsListView>(page))).Select(c => Texts(((ViewCell)c).View)).ToList();

		Grid Card => Phone.Find<Grid>(page, g => g.StyleId == "PopUpDialogLayout");

		/// <summary>
		/// This finds the first Grid with any gesture recognizer; on the card, that is the website
		/// link.
		/// </summary>
		static Grid Tappable(Element e) => Phone.Find<Grid>(e, g => g.GestureRecognizers.Count > 0);

		static IEnumerable<Image> Images(Element e, string file) => Phone.All<Image>(e).Where(i => i.Source is FileImageSource f && f.File == file);

		static int Stars(Grid card, string file) => Images(card, file).Count(i => i.IsVisible);

		/// <summary>
		/// The category colour is the background of the Grid that holds the card's first label,
		/// which is the category.
		/// </summary>
		static Color Colour(Grid card) => ((Grid)Phone.Find<Label>(card).Parent).BackgroundColor;

		/// <summary>Searches the check-in view for the text and chooses the first place found, after the change given.</summary>
		CheckInView Choose(string text, Action change = null)
		{
			Tool("CheckInView");
			var view = Phone.Find<CheckInView>(page);
			phone.Type(view, "Search for a place or an address", text);
			var list = Phone.Find<CustomListView>(view);
			phone.Until(() => Phone.Rows(list).Count == 1, "the place found");
			// The change runs after the search has found the place but before the place is chosen.
			change?.Invoke();
			phone.Do(() => list.NotifyRowTapped(0, list.TemplatedItems[0]));
			return view;
		}

		bool Crashed => phone.Lines.Any(l => l.StartsWith("crash:"));

		void Places(Func<JsonNode, int, JsonNode> change, int count = 1)
		{
			lock (phone.State)
			{
				// The first place serves as the template. Each of the count copies is a deep
				// clone, because a JsonNode that already has a parent cannot be added to another
				// array. With count 1 the list becomes that one changed place, so only Riverbend
				// Off-Leash Park is left.
				var place = JsonNode.Parse(phone.State.ServicesJson)[0];
				phone.State.ServicesJson = new JsonArray(Enumerable.Range(0, count).Select(i => change(place.DeepClone(), i)).ToArray()).ToJsonString();
			}
		}

		[Fact]
		public void TheMapShowsEachPlaceEachFriendCheckedInTodayAndWhereThePhoneIs()
		{
			string rex = phone.User("Rex"), bella = phone.User("Bella");
			phone.Befriend(rex, bella);
			CheckIn(bella, DateTime.Today.AddHours(15));
			// A 4 by 4 PNG, encoded as base64, becomes Bella's stored photo.
			using (var png = new SkiaSharp.SKBitmap(4, 4).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
				lock (phone.State)
					phone.State.Find(bella).Photo = phone.State.Save(Convert.ToBase64String(png.ToArray()));
			OpenMap(rex);

			var friend = $"CheckIn Time : {Today} 03:00 PM";
			// Bella's check-in comes first, titled with its time and using the current-location
			// icon. The four places follow with their category icons, and the phone's own position
			// comes last.
			Assert.Equal(new (string, int?)[] { (friend, D.CurrentLoc), ("Riverbend Off-Leash Park", D.Dog_Park), ("The Wagging Tail Cafe", D.Cafe),
				("Greenhill Vet Clinic", D.Vet), ("Sandy Paws Beach", D.DogBeach), ("Current Position", D.CurrentLoc) },
				Markers<FindMyFriendsView>().Select(m => (m.Title, m.Icon?.ResourceId)));
			Assert.Equal((-33.87, 151.2), (At("Current Position").Position.Latitude, At("Current Position").Position.Longitude));

			// The card opens while the photo is still on its way, and shows it once it is in.
			using (var answer = new ManualResetEventSlim())
			using (var busy = new ManualResetEventSlim())
			{
				// This thread holds the store's lock until answered, for at most 5 seconds, so the
				// photo cannot arrive while the card opens. Waiting on busy makes sure the lock is
				// held before the card is shown.
				var server = new Thread(() => { lock (phone.State) { busy.Set(); answer.Wait(5000); } });
				server.Start();
				busy.Wait();
				phone.Do(() => At(friend).ShowInfoWindow());
				Assert.Equal(("Bella", null), (At(friend).InfoWindow.FindViewById<TextView>(R.Dogname).Text, At(friend).InfoWindow.FindViewById<ImageView>(R.InfoWindowImage).Bitmap));
				answer.Set();
				server.Join();
			}
			// The photo arrives once the lock is released.
			phone.Until(() => At(friend).InfoWindow.FindViewById<ImageView>(R.InfoWindowImage).Bitmap != null, "the dog's photo on the card");
		}

		[Fact]
		public void TappingAPlaceOpensItsCardWhichOffersItsWebsiteAndTappingElsewhereHidesIt()
		{
			OpenMap(phone.User("Rex"));
			phone.Do(() => At("The Wagging Tail Cafe").ShowInfoWindow());
			Assert.Equal("The Wagging Tail Cafe", At("The Wagging Tail Cafe").InfoWindow.FindViewById<TextView>(R.InfoWindowTitle).Text);
			Assert.True(Card.IsVisible);
			// The card lists category, name, review count, the distance from the phone (with two
			// spaces before "from"), and then the place's features.
			Assert.Equal(new[] { "Cafe", "The Wagging Tail Cafe", "8 Reviews", "0.87kms  from you", "Small dogs welcome", "Water bowls", "Dog treats", "Covered outdoor area" }, Texts(Card));
			Assert.Equal((Color.FromHex("#ffe6ed"), 3), (Colour(Card), Stars(Card, "rat1.png")));

			// The first tap asks Show me more? and opens the website. After the answer is set to
			// no, a second tap opens nothing, which leaves a single url line.
			phone.Tap(Tappable(Card));
			phone.Shows("url: https://places.example/wagging-tail-cafe");
			Assert.Contains("confirm: : Show me more?", phone.Lines);
			Acr.UserDialogs.UserDialogs.ConfirmAnswer = false;
			phone.Tap(Tappable(Card));
			Assert.Single(phone.Lines, l => l.StartsWith("url:"));

			// A click on the map away from any marker hides the card, and so does a tap on the
			// page.
			phone.Do(() => Map<FindMyFriendsView>().Click(new LatLng(-33.86, 151.2)));
			Assert.False(Card.IsVisible);
			phone.Do(() => At("Greenhill Vet Clinic").ShowInfoWindow());
			Assert.Equal("Vet", Texts(Card)[0]);
			phone.Tap(Tappable(page));
			Assert.False(Card.IsVisible);
		}

		[Fact]
		public void TheToolbarReachesTheCheckInViewAndTheFriendsListAndBackToTheMap()
		{
			OpenMap(phone.User("Rex"));
			Assert.Equal("FindMyFriendsView", Showing);
			Assert.Equal(new[] { true, false, false, true, false, true }, Icons("FindMyFriendsView").Concat(Icons("CheckInView")).Concat(Icons("FriendListView")));
			// The selected item's label is #FF17AFC8, and the others are #FF949292.
			Assert.Equal(new[] { "#FF17AFC8", "#FF949292" }, new[] { "FindMyFriendsView", "CheckInView" }.Select(t => Phone.Find<Label>(Phone.Find<TopToolbarIconView>(page, v => v.Tag == t)).TextColor.ToHex()));
			Tool("CheckInView");
			Assert.Equal("CheckInView", Showing);
			Assert.Equal(new[] { false, true, true, false }, Icons("FindMyFriendsView").Concat(Icons("CheckInView")));
			Tool("FriendListView");
			Assert.Equal("FriendsListView", Showing);
			Tool("FindMyFriendsView");
			Assert.Equal("FindMyFriendsView", Showing);
		}

		[Fact]
		public void CheckingInAtAPlaceFoundBySearchPostsItInUtcAndShowsItToFriends()
		{
			string rex = phone.User("Rex"), bella = phone.User("Bella"), max = phone.User("Max");
			phone.Befriend(rex, bella);
			phone.Befriend(rex, max);
			OpenMap(rex);
			Tool("CheckInView");
			var view = Phone.Find<CheckInView>(page);

			phone.Type(view, "Search for a place or an address", "Green");
			var list = Phone.Find<CustomListView>(view);
			phone.Until(() => Phone.Rows(list).Count == 1, "the place found");
			var library = new[] { "Greenhill Library", "Greenhill Library, 8 Hill Avenue, Greenhill" };
			// The result row shows the place's name and its full address.
			Assert.Equal(library, Texts(((ViewCell)Phone.Rows(list)[0]).View));
			phone.Do(() => list.NotifyRowTapped(0, list.TemplatedItems[0]));
			var map = Phone.Find<CustomMap>(view);
			phone.Until(() => map.Pins.Count == 1, "the place's pin");
			Assert.Equal(library, new[] { "lblPlace", "lblAddress" }.Select(n => Phone.Find<Label>(view, l => l.StyleId == n).Text));
			var marker = Assert.Single(Markers<CheckInView>());
			Assert.Equal((-33.8801, 151.2133, D.LocationCheckIn), (marker.Position.Latitude, marker.Position.Longitude, marker.Icon.ResourceId));
			Assert.Equal(new Xamarin.Forms.Maps.Position(-33.8801, 151.2133), map.VisibleRegion.Center);

			// Max checks in at Riverbend five minutes ago. After Rex's check-in, the reloaded map
			// shows Max's marker, and the wait below uses it to tell that the reload happened.
			CheckIn(max, DateTime.Now.AddMinutes(-5));
			phone.Do(() =>
			{
				Phone.Find<DatePicker>(view).Date = DateTime.Today;
				Phone.Find<TimePicker>(view).Time = new TimeSpan(15, 30, 0);
			});
			phone.Press(view, "CHECK IN");
			phone.Shows("alert: Checkin Success.: You are successfully checked in.");
			lock (phone.State)
			{
				var c = Assert.Single(phone.State.CheckIns, x => x.UserId == rex);
				// Today 15:30 local is stored converted to UTC, together with the chosen place's
				// name and coordinates.
				Assert.Equal((DateTime.Today.AddHours(15.5).ToUniversalTime(), "Greenhill Library", -33.8801, 151.2133), (c.Time, c.Location, c.Latitude, c.Longitude));
			}
			var markers = Markers<FindMyFriendsView>();
			phone.Until(() => markers.Any(m => m.Snippet.EndsWith("Riverbend Off-Leash Park")) && markers.Any(m => m.Title == "Current Position"), "the map reloaded");
			// The six markers are the four places, Max's check-in and the phone's position, so
			// Rex's own check-in has none; the map view is showing again.
			Assert.Equal((6, "FindMyFriendsView"), (markers.Count, Showing));

			// The same Phone is launched again as Bella, who sees Rex's check-in.
			OpenMap(bella);
			var pin = At($"CheckIn Time : {Today} 03:30 PM");
			Assert.Equal(("CheckIn Address : Greenhill Library", -33.8801, 151.2133), (pin.Snippet, pin.Position.Latitude, pin.Position.Longitude));
			Tool("FriendListView");
			// Empty labels are dropped before the texts are compared.
			Assert.Equal(new[] { "Rex", "Now", "Greenhill Library", $"{Today} 03:30 PM", "2" }, Rows.Single().Where(t => t != ""));
		}

		[Fact]
		public void TheFriendsListShowsFriendsCheckedInWithTimeAndPlaceAndTheBackArrowReturnsToTheMap()
		{
			string rex = phone.User("Rex"), bella = phone.User("Bella");
			phone.Befriend(rex, bella);
			CheckIn(bella, DateTime.Today.AddHours(15));
			OpenMap(rex);
			// The back arrow is hidden on the map and shows only with the friends list.
			var back = Images(page, "icon_backarrow").Single();
			Assert.False(back.IsVisible);

			Tool("FriendListView");
			Assert.Equal("FriendsListView", Showing);
			Assert.Equal(new[] { "Bella", "Now", "", "", "Riverbend Off-Leash Park", $"{Today} 03:00 PM", "1" }, Rows.Single());
			Assert.True(back.IsVisible);
			phone.Tap(back);
			Assert.Equal(("FindMyFriendsView", false), (Showing, back.IsVisible));
		}

		[Fact]
		public void AFriendShowsFromHalfAnHourBeforeTheirCheckInTimeOnwardsThatDayAndOnLaterDays()
		{
			var rex = phone.User("Rex");
			// Local time is near noon, so each check-in stays on its intended day. Ada, 29 minutes
			// ago, shows; Bo, 31 minutes ago, does not. Cy at 23:00 today and Di at 09:00 tomorrow
			// show, and Ed at 23:59 yesterday does not.
			var cases = new (string Name, DateTime At)[]
			{
				("Ada", DateTime.Now.AddMinutes(-29)), ("Bo", DateTime.Now.AddMinutes(-31)), ("Cy", DateTime.Today.AddHours(23)),
				("Di", DateTime.Today.AddDays(1).AddHours(9)), ("Ed", DateTime.Today.AddMinutes(-1)),
			};
			foreach (var (name, at) in cases)
			{
				var id = phone.User(name);
				phone.Befriend(rex, id);
				CheckIn(id, at);
			}
			OpenMap(rex);
			Tool("FriendListView");
			Assert.Equal(new[] { "Ada", "Cy", "Di" }, Rows.Select(r => r[0]));
			// Di's row shows tomorrow's date before the time.
			Assert.Equal($"{DateTime.Today.AddDays(1):dd/MM/yyyy} 09:00 AM", Rows[2][5]);
		}

		/// <summary>
		/// Each place sits on the phone's longitude, so its distance comes from latitude alone, and
		/// the last place sits on the phone's exact position, giving 0kms. Ratings lose their
		/// fraction: 3.8 shows 3 filled stars and 2 empty ones, and 0.5 shows none filled.
		/// </summary>
		[Theory]
		[InlineData("816", "0", "-33.8655", "#000000", 0, "0.5kms  from you")]
		[InlineData("535", "3.8", "-33.852", "#faad39", 3, "2kms  from you")]
		[InlineData("84", "5", "-33.7558", "#de1d1d", 5, "12kms  from you")]
		[InlineData("232", "0.5", "-33.87", "#18e9f0", 0, "0kms  from you")]
		public void TheCardShowsTheCategoryColourWholeStarsAndTheDistance(string category, string rating, string latitude, string colour, int stars, string distance)
		{
			Places((p, i) =>
			{
				(p["placecategory"], p["overall_rating"], p["latitude"], p["longitude"]) = (category, rating, latitude, "151.2");
				return p;
			});
			OpenMap(phone.User("Rex"));
			phone.Do(() => At("Riverbend Off-Leash Park").ShowInfoWindow());
			Assert.Equal((Color.FromHex(colour), stars, 5 - stars, distance), (Colour(Card), Stars(Card, "rat1.png"), Stars(Card, "rat2.png"), Texts(Card)[3]));
		}

		[Fact]
		public void WithNoKnownLocationAndNoWebsiteThePlaceCardOpensWithoutDistanceAndOffersNothing()
		{
			Places((p, i) =>
			{
				p["website"] = "";
				return p;
			});
			OpenMap(phone.User("Rex"), located: false);
			phone.Do(() => At("Riverbend Off-Leash Park").ShowInfoWindow());
			Assert.True(Card.IsVisible);
			Assert.Equal(new[] { "Dog Park", "Riverbend Off-Leash Park", "12 Reviews" }, Texts(Card).Take(3));
			// Without a phone position the card has no distance line.
			Assert.DoesNotContain(Texts(Card), t => t != null && t.Contains("kms"));
			// The link still asks Show me more?, but with no website no url opens and nothing
			// crashes.
			phone.Tap(Tappable(Card));
			Assert.Contains("confirm: : Show me more?", phone.Lines);
			Assert.False(Crashed || phone.Lines.Any(l => l.StartsWith("url:")));
		}

		[Fact]
		public void APlaceWhoseDetailsFailCanBeChosenAndCheckingInThereReportsTheFailure()
		{
			var rex = phone.User("Rex");
			OpenMap(rex);
			// The store's third place is removed between finding Greenhill Library and choosing
			// it.
			var view = Choose("Green", () => { lock (phone.State) phone.State.Places.RemoveAt(2); });
			Assert.Equal("Greenhill Library", Phone.Find<Label>(view, l => l.StyleId == "lblPlace").Text);
			phone.Press(view, "CHECK IN");
			phone.Shows("alert: Checkin Failed: Checkin Failed, Please try again.");
			Assert.False(Crashed);
			Assert.Empty(phone.State.CheckIns);
		}

		[Fact]
		public void APlaceListThatFailsToLoadIsReportedAndTheLoadingMessageGoes()
		{
			// The place list is not valid JSON.
			phone.State.ServicesJson = "{";
			phone.Launch(phone.User("Rex"));
			var home = (HomeTabbedPage)phone.Screen.MainPage;
			phone.Do(() => home.CurrentPage = home.Children[1]);
			// The exception alert must come at or after the loading: hidden line, so the loading
			// message has gone by the time the failure is shown.
			phone.Until(() => phone.Lines.SkipWhile(l => l != "loading: hidden").Any(l => l.StartsWith("alert: Exception: ")), "the loading message gone and the failure shown");
		}

		[Fact]
		public void OnAPhoneInAnotherCultureFriendsAndPlacesShowWhereTheyAreAndACheckInSendsItsPlaceAndTime()
		{
			string rex = phone.User("Rex"), bella = phone.User("Bella");
			phone.Befriend(rex, bella);
			CheckIn(bella, DateTime.Today.AddHours(15));
			var culture = CultureInfo.CurrentCulture;
			// ar-SA's default calendar is not Gregorian, so dates formatted or parsed with the
			// current culture differ from invariant ones.
			CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
			try
			{
				OpenMap(rex);
				var markers = Markers<FindMyFriendsView>();
				var friend = markers.Single(m => m.Snippet == "CheckIn Address : Riverbend Off-Leash Park");
				Assert.Equal((-33.8731, 151.2065), (friend.Position.Latitude, friend.Position.Longitude));
				Assert.Equal((-33.8688, 151.2093), (At("The Wagging Tail Cafe").Position.Latitude, At("The Wagging Tail Cafe").Position.Longitude));

				var view = Choose("Green");
				phone.Do(() =>
				{
					Phone.Find<DatePicker>(view).Date = DateTime.Today;
					Phone.Find<TimePicker>(view).Time = new TimeSpan(15, 30, 0);
				});
				phone.Press(view, "CHECK IN");
				phone.Shows("alert: Checkin Success.: You are successfully checked in.");
				var c = phone.State.CheckIns.Single(x => x.UserId == rex);
				// The stored time still equals today 15:30 local converted to UTC.
				Assert.Equal((DateTime.Today.AddHours(15.5).ToUniversalTime(), -33.8801, 151.2133), (c.Time, c.Latitude, c.Longitude));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void MarkerIconsFollowThePlaceIconOnTheMapViewAndArePlainCheckInPinsOnTheCheckInView()
		{
			// Each entry pairs a place's icon URL with the drawable its marker should use.
			// Park.png has none, so that marker's icon is null.
			var icons = new (string Url, int? Drawable)[]
			{
				("2018/01/Vet.png", D.Vet), ("2017/11/Cafe.png", D.Cafe), ("2018/01/Cafe.png", D.Cafe), ("2018/01/Dog-Park.png", D.Dog_Park),
				("2018/09/Dog-Park-1.png", D.DogPark3), ("2018/06/Pet-Shop.png", D.Petshop), ("2018/01/Pet-Shop.png", D.Pet_shop),
				("2018/06/Online-Shop.png", D.Pet_shop), ("2019/10/Danger-Transparent.png", D.Danger), ("2018/01/Park.png", null),
			};
			// The places are named P0 to P9, each 0.01 degrees further south than the last, with
			// the latitude written as invariant text so the decimal point holds.
			Places((p, i) =>
			{
				(p["post_title"], p["latitude"], p["icons"]) = ("P" + i, (-33.8 - i / 100.0).ToString(CultureInfo.InvariantCulture), "https://norrabex.com.au/wp-content/uploads/" + icons[i].Url);
				return p;
			}, icons.Length);
			string rex = phone.User("Rex"), bella = phone.User("Bella");
			phone.Befriend(rex, bella);
			// Bella checks in now, so her marker, with the current-location icon, leads the
			// expected list.
			CheckIn(bella, DateTime.Now);
			OpenMap(rex);

			var expected = icons.Select(c => c.Drawable).Prepend(D.CurrentLoc).Append(D.CurrentLoc);
			Assert.Equal(expected, Markers<FindMyFriendsView>().Select(m => m.Icon?.ResourceId));
			// The check-in view shows as many markers, but all of them use the check-in pin icon.
			Assert.Equal(expected.Select(_ => (int?)D.LocationCheckIn), Markers<CheckInView>().Select(m => m.Icon?.ResourceId));
		}
	}
}
