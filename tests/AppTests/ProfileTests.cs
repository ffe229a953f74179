/*
 * Exercises the Profile tab, the fifth child of the home page: loading the stored dog profile into
 * entries, pickers, switch and picture, the two-step form, saving, failed saves, photo upload, the
 * dog-lover switch and the mapping of ages. Each test seeds the server with profile_update or
 * dog_profile_pic actions, launches, and calls Open. Open waits until the view model's SelectedAge
 * is filled, which marks the end of loading. Entries and Pickers return controls in page order, as
 * their summaries list, so tests index them by position. Saved copies the stored fields under the
 * state lock so assertions read a stable snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norrabex.Helpers;
using Norrabex.UserControls;
using Norrabex.ViewModels;
using Norrabex.Views;
using Norrabex.Views.SubViews;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace AppTests
{
	public class ProfileTests
	{
		/// <summary>
		/// Seeded as dog_lover, this sentence turns the switch on; after a save the server's record
		/// reads yes.
		/// </summary>
		const string Lover = "I don’t have a dog but I am a dog lover and want to be part of Norrabex!";

		/// <summary>Opens the Profile tab (the fifth) and waits until its load has ended.</summary>
		static ProfilePage Open(Phone phone)
		{
			var home = (HomeTabbedPage)phone.Screen.MainPage;
			phone.Do(() => home.CurrentPage = home.Children[4]);
			var page = phone.Page<ProfilePage>();
			// SelectedAge stays empty until loading finishes, so it serves as the ready signal.
			phone.Until(() => !string.IsNullOrEmpty(Vm(page).SelectedAge), "the profile loaded");
			return page;
		}

		/// <summary>
		/// The page's binding context is the profile view model, and tests read its state directly.
		/// </summary>
		static ProfileViewModel Vm(Page page) => (ProfileViewModel)page.BindingContext;

		/// <summary>Name, postcode, biography, microchip, vet; vaccination, its date, treatment, its date, notes.</summary>
		static List<CustomEntry> Entries(Page page) => Phone.All<CustomEntry>(page).ToList();

		/// <summary>Breed, council, age, country.</summary>
		static List<BindablePicker> Pickers(Page page) => Phone.All<BindablePicker>(page).ToList();

		/// <summary>
		/// The title is the first label inside the HeaderUC control.
		/// </summary>
		static string Header(Page page) => Phone.Find<Label>(Phone.Find<HeaderUC>(page)).Text;

		static Image Picture(Page page) => Phone.Find<Image>(page, i => i.StyleId == "imgDogProfile");

		/// <summary>
		/// The lover switch is the first Switch on the page.
		/// </summary>
		static Switch LoverSwitch(Page page) => Phone.Find<Switch>(page);

		/// <summary>
		/// Each step's buttons sit in a container whose visibility marks the active step, so a
		/// visible parent means that step is showing.
		/// </summary>
		static bool Step(Page page, string button) => ((View)Phone.Find<Button>(page, b => b.Text == button).Parent).IsVisible;

		/// <summary>
		/// A new dictionary is built while the lock is held, so later server changes cannot alter
		/// what the test compares.
		/// </summary>
		static Dictionary<string, string> Saved(Phone phone, string id)
		{
			lock (phone.State)
				return new Dictionary<string, string>(phone.State.Find(id).Dog);
		}

		/// <summary>
		/// Fills the bitmap with a solid colour, encodes it as PNG into a unique temp file and
		/// returns the path.
		/// </summary>
		static string Png(int width, int height)
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			using (var bitmap = new SKBitmap(width, height))
			{
				bitmap.Erase(SKColors.SaddleBrown);
				using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
					File.WriteAllBytes(path, data.ToArray());
			}
			return path;
		}

		[Fact]
		public void TheTabLoadsThePickersAndTheSavedProfileIntoEveryField()
		{
			using var phone = new Phone();
			var id = phone.User("Rex");
			// The breed and council are picked by index, so the expected picker items come from
			// the same lists the server serves.
			var breed = phone.State.Breeds[1];
			var council = phone.State.Councils[2];
			// Every field is seeded; an empty dog_lover leaves the switch off and the fields
			// enabled.
			phone.Post("action", "profile_update", "user_id", id, "dog_name", "Rex", "dog_breed", breed, "dog_age", "3", "dog_council", council,
				"dog_country", "Australia", "dog_biography", "Loves the beach", "dog_microchip_number", "985", "dog_post_code", "2010",
				"dog_lover", "", "dog_notes", "Shy", "dog_treatment_date", "1/2/2026", "dog_treatments", "Flea",
				"dog_vaccination_date", "3/4/2026", "dog_vaccinations", "Parvo", "dog_vet_details", "Dr Vet");
			// The server's dog_photo value is the URL that the profile picture must then show.
			var photo = (string)phone.Post("action", "dog_profile_pic", "user_id", id, "dog_image", Convert.ToBase64String(File.ReadAllBytes(Png(8, 8))))["dog_photo"];
			// Launch returns the phone, so Open can be chained onto it.
			var page = Open(phone.Launch(id));

			Assert.Equal(phone.State.Breeds, Pickers(page)[0].Items);
			Assert.Equal(phone.State.Councils, Pickers(page)[1].Items);
			// A stored age of 3 appears as the picker item 3-4 years.
			Assert.Equal(new[] { breed, council, "3-4 years", "Australia" }, Pickers(page).Select(p => p.Items[p.SelectedIndex]));
			// The ten entries show the stored values in page order, which differs from the order
			// the fields were sent.
			Assert.Equal(new[] { "Rex", "2010", "Loves the beach", "985", "Dr Vet", "Parvo", "3/4/2026", "Flea", "1/2/2026", "Shy" }, Entries(page).Select(e => e.Text));
			Assert.False(LoverSwitch(page).IsToggled);
			Assert.All(Entries(page), e => Assert.True(e.IsEnabled));
			Assert.Equal(photo, ((UriImageSource)Picture(page).Source).Uri.ToString());

			var home = (HomeTabbedPage)phone.Screen.MainPage;
			// Back on the news feed, the create-post page greets the dog by its saved name.
			phone.Do(() => home.CurrentPage = home.Children[0]);
			phone.Tap(Phone.Find<Image>(home.CurrentPage, i => i.StyleId == "btnPlus"));
			Assert.Contains(Phone.All<Label>(phone.Page<CreatePostPage>()), l => l.Text == "What's making your tail wag, Rex?");
		}

		[Fact]
		public void NextStepShowsStepTwoAndBackReturnsToStepOne()
		{
			using var phone = new Phone();
			var page = Open(phone.Launch(phone.User("Rex")));
			// With no photo uploaded, the picture falls back to a bundled default file.
			Assert.Equal("default_dog.png", ((FileImageSource)Picture(page).Source).File);
			Assert.True(Step(page, "NEXT STEP"));
			Assert.False(Step(page, "SAVE PROFILE"));

			phone.Press(page, "NEXT STEP");
			Assert.False(Step(page, "NEXT STEP"));
			Assert.True(Step(page, "SAVE PROFILE"));
			// Moving to step two also changes the header title.
			Assert.Equal("My profile - Step 2", Header(page));

			phone.Press(page, "BACK");
			Assert.True(Step(page, "NEXT STEP"));
			Assert.False(Step(page, "SAVE PROFILE"));
		}

		[Fact]
		public void SaveProfileSendsEveryFieldAlertsAndShowsWhatTheServerHolds()
		{
			using var phone = new Phone();
			var id = phone.User("Rex");
			var page = Open(phone.Launch(id));
			var values = new[] { "Max", "3000", "Good boy", "123456", "Dr Paws", "Rabies", "5/6/2026", "Worming", "7/8/2026", "Likes cats" };
			var entries = Entries(page);
			var pickers = Pickers(page);
			// Fields and pickers are set inside Do, the way a user's edits would land, before the
			// form moves to step two.
			phone.Do(() =>
			{
				for (var i = 0; i < values.Length; i++)
					entries[i].Text = values[i];
				pickers[0].SelectedIndex = 2;
				pickers[1].SelectedIndex = 1;
				// Index 8 is the last age item; it saves as 7 and reloads as Over 7 years.
				pickers[2].SelectedIndex = 8;
				// The country is chosen by name rather than by position.
				pickers[3].SelectedIndex = pickers[3].Items.IndexOf("Australia");
			});
			phone.Press(page, "NEXT STEP");
			phone.Press(page, "SAVE PROFILE");
			phone.Shows("alert: Success: Profile saved successfully");
			// Psy_UserName changes to the new name once the profile reloads, which marks the save
			// as complete.
			phone.Until(() => Settings.Psy_UserName == "Max", "the profile reloaded");

			var saved = Saved(phone, id);
			// The keys read back differ from the seeding keys; for example, vet_details replaces
			// dog_vet_details and the dates are under vaccination_dates and treatment_dates.
			Assert.Equal(values, new[] { "dog_name", "dog_post_code", "dog_biography", "dog_microchip_number", "vet_details", "vaccinations",
				"vaccination_dates", "treatments", "treatment_dates", "notes" }.Select(k => saved[k]));
			// dog_lover is stored empty because the switch stayed off.
			Assert.Equal(new[] { phone.State.Breeds[2], phone.State.Councils[1], "7", "Australia", "" },
				new[] { "dog_breed", "dog_council", "dog_age", "dog_country", "dog_lover" }.Select(k => saved[k]));
			// After a save the form returns to step one, and its fields show the reloaded values.
			Assert.True(Step(page, "NEXT STEP"));
			Assert.Equal("My profile - Step 1", Header(page));
			Assert.Equal(values, Entries(page).Select(e => e.Text));
			Assert.Equal(new[] { phone.State.Breeds[2], phone.State.Councils[1], "Over 7 years", "Australia" }, pickers.Select(p => p.SelectedItem));
		}

		[Fact]
		public void AFailedSaveShowsTheServersErrorAndAFailedRequestItsException()
		{
			using var phone = new Phone();
			// User 999 was never created, so the server returns an error message, and the alert
			// shows it.
			var page = Open(phone.Launch("999"));
			phone.Press(page, "NEXT STEP");
			phone.Press(page, "SAVE PROFILE");
			phone.Shows("alert: Failure: Unknown user, please sign in again.");
			// A failed save also returns the form to step one.
			Assert.True(Step(page, "NEXT STEP"));

			// Pointing the API at a missing path makes the request itself fail; the alert then has
			// an Exception title, and only that prefix is checked.
			Settings.ApiUrl = phone.Url + "/gone/";
			phone.Press(page, "NEXT STEP");
			phone.Press(page, "SAVE PROFILE");
			phone.Shows("alert: Exception: ");
		}

		[Fact]
		public void AGalleryPhotoIsResizedShownAndUploadedOnSave()
		{
			using var phone = new Phone();
			var id = phone.User("Rex");
			// The gallery returns an 800 by 600 picture.
			var page = Open(phone.Launch(id, photo: Png(800, 600)));
			var image = Picture(page);

			phone.Tap(image);
			// Tapping the picture opens a popup, and its gallery button picks the photo.
			phone.Press(phone.Page<SelectPhotoPopupView>(), "Choose from gallery");
			phone.Until(() => phone.Screen.Popup == null, "the popup closed");
			// Until the profile is saved, the picture is shown from a local stream, not a URL.
			Assert.IsType<StreamImageSource>(image.Source);

			phone.Press(page, "NEXT STEP");
			phone.Press(page, "SAVE PROFILE");
			// After saving, the picture switches to the URL of the uploaded file.
			phone.Until(() => image.Source is UriImageSource, "the saved photo shown");
			string name;
			byte[] upload;
			// The photo name and its bytes are read under one lock, so they belong together.
			lock (phone.State)
				upload = phone.State.Uploads[name = phone.State.Find(id).Photo];
			Assert.Equal(phone.Url + "/uploads/" + name, ((UriImageSource)image.Source).Uri.ToString());
			using var resized = SKBitmap.Decode(upload);
			// Only a bound of 500 on each side is required; the upload does not have to be square.
			Assert.True(resized.Width <= 500 && resized.Height <= 500);
		}

		[Fact]
		public void TheDogLoverSwitchFlipsTheStateAndTheFields()
		{
			using var phone = new Phone();
			var page = Open(phone.Launch(phone.User("Rex")));
			// Turning the switch on sets DogLover and disables every entry and picker; turning it
			// off reverses both.
			phone.Do(() => LoverSwitch(page).IsToggled = true);
			Assert.True(Vm(page).DogLover);
			Assert.All(Entries(page).Cast<View>().Concat(Pickers(page)), v => Assert.False(v.IsEnabled));

			phone.Do(() => LoverSwitch(page).IsToggled = false);
			Assert.False(Vm(page).DogLover);
			Assert.All(Entries(page).Cast<View>().Concat(Pickers(page)), v => Assert.True(v.IsEnabled));
		}

		/// <summary>
		/// Stored -1 shows the placeholder item Age and saves back as 0; 0 shows 0-1 year, 4 shows
		/// 4-5 years and 7 shows Over 7 years, and each of these saves unchanged.
		/// </summary>
		[Theory]
		[InlineData("-1", "Age", "0")]
		[InlineData("0", "0-1 year", "0")]
		[InlineData("4", "4-5 years", "4")]
		[InlineData("7", "Over 7 years", "7")]
		public void TheAgePickerShowsTheStoredAgeAndSavesItBack(string stored, string shown, string saved)
		{
			using var phone = new Phone();
			var id = phone.User("Rex");
			// Only the name and age are seeded, so the other fields start empty.
			phone.Post("action", "profile_update", "user_id", id, "dog_name", "Rex", "dog_age", stored);
			var page = Open(phone.Launch(id));
			Assert.Equal(shown, Pickers(page)[2].SelectedItem);

			phone.Press(page, "NEXT STEP");
			phone.Press(page, "SAVE PROFILE");
			phone.Shows("alert: Success: Profile saved successfully");
			Assert.Equal(saved, Saved(phone, id)["dog_age"]);
		}

		/// <summary>
		/// The lover sentence turns the switch on and disables every field, while an empty value
		/// leaves them enabled. After a save, the view model holds the seeded text and the server
		/// stores yes or an empty value.
		/// </summary>
		[Theory]
		[InlineData(Lover, true)]
		[InlineData("", false)]
		public void ADogLoverHasTheSwitchOnAndNoFieldsAndSavesTheSentence(string sent, bool lover)
		{
			using var phone = new Phone();
			var id = phone.User("Rex");
			phone.Post("action", "profile_update", "user_id", id, "dog_name", "Rex", "dog_lover", sent);
			var page = Open(phone.Launch(id));
			Assert.Equal(lover, LoverSwitch(page).IsToggled);
			Assert.All(Entries(page).Cast<View>().Concat(Pickers(page)), v => Assert.Equal(!lover, v.IsEnabled));

			phone.Press(page, "NEXT STEP");
			phone.Press(page, "SAVE PROFILE");
			phone.Shows("alert: Success: Profile saved successfully");
			Assert.Equal(sent, Vm(page).DogLoverText);
			Assert.Equal(lover ? "yes" : "", Saved(phone, id)["dog_lover"]);
		}
	}
}
