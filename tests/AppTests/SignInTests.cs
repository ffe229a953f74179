/*
 * Covers the sign-in and registration pages, their help links, logout, and sending the push token.
 * SignIn and Register fill the form by placeholder and press the button, leaving checks to each
 * test. Failures are judged by the alert line logged, the page still shown, and an unchanged user
 * store.
 */
using System.Linq;
using Norrabex;
using Norrabex.Helpers;
using Norrabex.Views;
using Xamarin.Forms;
using Xunit;

namespace AppTests
{
	public class SignInTests
	{
		/// <summary>
		/// The sign-in page must be showing, so the app has to be launched with no stored user.
		/// </summary>
		static void SignIn(Phone phone, string email, string password)
		{
			var page = phone.Page<SigninPage>();
			phone.Type(page, "Username or email", email);
			phone.Type(page, "Password", password);
			phone.Press(page, "LOGIN");
		}

		[Fact]
		public void SigningInStoresTheUserAndOpensTheHomePage()
		{
			using var phone = new Phone();
			var id = phone.User("Rex");
			phone.Launch();
			SignIn(phone, "rex@mail.example", "secret1");
			phone.Until(() => phone.Screen.Top is HomeTabbedPage, "the home page");
			Assert.Equal(id, Settings.Psy_UserId);
			// Each state of the loading indicator is logged as a line.
			Assert.Contains("loading: Authenticating...", phone.Lines);
		}

		/// <summary>
		/// Empty or malformed emails and a blank password fail validation before any request, while
		/// a wrong password reaches the server and is rejected there.
		/// </summary>
		[Theory]
		[InlineData("", "secret1", "alert: Validation Error: Please enter username or email")]
		[InlineData("rex.mail.example", "secret1", "alert: Validation Error: Please enter valid email address")]
		[InlineData("rex@mail.example", " ", "alert: Validation Error: Please enter password")]
		[InlineData("rex@mail.example", "wrong", "alert: Login Error: The password you entered is incorrect.")]
		public void ASignInThatFailsAlertsAndStaysOnTheSignInPage(string email, string password, string alert)
		{
			using var phone = new Phone();
			phone.User("Rex");
			phone.Launch();
			SignIn(phone, email, password);
			phone.Shows(alert);
			Assert.IsType<SigninPage>(phone.Screen.Shown);
			// Only the wrong-password case sends a request, so it alone logs the Authenticating
			// loader.
			Assert.Equal(password != "wrong", !phone.Lines.Contains("loading: Authenticating..."));
			// Psy_UserId may be null or empty, and both mean no user is signed in.
			Assert.Equal("", Settings.Psy_UserId ?? "");
		}

		/// <summary>
		/// Fields are typed in placeholder order and stop where the array ends, so a short array
		/// leaves the later fields blank.
		/// </summary>
		static void Register(Phone phone, params string[] fields)
		{
			phone.Press(phone.Page<SigninPage>(), "Register");
			var page = phone.Page<RegistrationPage>();
			var placeholders = new[] { "Dog's name", "Post code", "Username", "Email", "Password" };
			for (var i = 0; i < fields.Length; i++)
				phone.Type(page, placeholders[i], fields[i]);
			phone.Press(page, "REGISTER");
		}

		[Fact]
		public void RegisteringAlertsSuccessAndOpensTheSignInPage()
		{
			using var phone = new Phone().Launch();
			Register(phone, "Bella", "3000", "bella", "bella@mail.example", "pw123");
			phone.Shows("alert: Success: User Registered Successfully.");
			var lines = phone.Lines.ToList();
			// The line just before the success alert must be the loader being hidden.
			Assert.Equal("loading: hidden", lines[lines.IndexOf("alert: Success: User Registered Successfully.") - 1]);
			phone.Until(() => phone.Screen.Top is SigninPage, "the sign-in page");
			var user = phone.State.Users.Single();
			Assert.Equal(("bella", "bella@mail.example", "Bella", "3000"), (user.Username, user.Email, user["dog_name"], user["dog_post_code"]));
		}

		/// <summary>
		/// Each case fills fields up to the one that fails. The last two cases pass local checks
		/// and are refused by the server for an email or username already in use.
		/// </summary>
		[Theory]
		[InlineData("alert: Validation Error: Please Enter Your Dog's Name.", "")]
		[InlineData("alert: Validation Error: Please Enter Your Post Code", "Bella", "")]
		[InlineData("alert: Validation Error: Please Enter Username", "Bella", "3000", " ")]
		[InlineData("alert: Validation Error: Please Enter Email Addess", "Bella", "3000", "bella", "")]
		[InlineData("alert: Validation Error: Please Enter Valid Email Addess", "Bella", "3000", "bella", "bella@")]
		[InlineData("alert: Validation Error: Please Enter Password", "Bella", "3000", "bella", "bella@mail.example", "")]
		[InlineData("alert: Error: This email is already registered.", "Bella", "3000", "bella", "rex@mail.example", "pw")]
		[InlineData("alert: Error: This username is already taken.", "Bella", "3000", "rex", "bella@mail.example", "pw")]
		public void ARegistrationThatFailsAlertsAndKeepsTheForm(string alert, params string[] fields)
		{
			using var phone = new Phone();
			phone.User("Rex");
			phone.Launch();
			Register(phone, fields);
			phone.Shows(alert);
			Assert.IsType<RegistrationPage>(phone.Screen.Shown);
			// Only the user created before launch is stored.
			Assert.Single(phone.State.Users);
		}

		[Theory]
		[InlineData("Need help?", "url: https://dogapp.example/apphelp")]
		[InlineData("Forgot password?", "url: https://dogapp.example/wp-login.php?action=lostpassword")]
		public void TheHelpLinksOpenTheirPages(string link, string line)
		{
			using var phone = new Phone().Launch();
			phone.Press(phone.Page<SigninPage>(), link);
			// A help link opens an external page, logged as a url line.
			phone.Shows(line);
		}

		[Fact]
		public void LogoutClearsTheUserAndShowsTheSignInPage()
		{
			using var phone = new Phone();
			phone.Launch(phone.User("Rex"));
			var home = (TabbedPage)phone.Screen.MainPage;
			phone.Do(() => home.CurrentPage = home.Children[4]);
			// LOGOUT is on the Profile tab, the fifth child.
			phone.Press(phone.Page<ProfilePage>(), "LOGOUT");
			Assert.IsType<SigninPage>(phone.Screen.MainPage);
			Assert.Equal("", Settings.Psy_UserId);
			// Ignoring loader lines, the last event logged is the sign-in page being shown.
			Assert.Equal("page: SigninPage", phone.Lines.Last(l => !l.StartsWith("loading:")));
		}

		[Fact]
		public void ThePushTokenIsSentForTheStoredUserAndWithSignInAndRegistration()
		{
			using var phone = new Phone();
			var id = phone.User("Rex");
			phone.Launch(id);
			// Launching with a stored user sends the token; it is 32 lowercase hex characters and
			// is stored with the type Android.
			phone.Until(() => phone.State.Find(id).DeviceId == App.DeviceToken, "the token on the server");
			Assert.Matches("^[0-9a-f]{32}$", App.DeviceToken);
			Assert.Equal("Android", phone.State.Find(id).DeviceType);

			phone.Launch();
			// A fresh launch makes a new token, which the server lacks until sign-in sends it.
			phone.Until(() => App.DeviceToken != phone.State.Find(id).DeviceId, "a new token");
			SignIn(phone, "rex@mail.example", "secret1");
			phone.Until(() => phone.Screen.Top is HomeTabbedPage, "the home page");
			Assert.Equal(App.DeviceToken, phone.State.Find(id).DeviceId);
			phone.Launch();
			Register(phone, "Bella", "3000", "bella", "bella@mail.example", "pw123");
			phone.Shows("alert: Success: User Registered Successfully.");
			// Registration sends the current token for the new user as well.
			Assert.Equal(App.DeviceToken, phone.State.Users.Last().DeviceId);
		}
	}
}
