using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Api;
using Headless;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Xamarin.Forms;
using Xunit;

namespace AppTests
{
	/// <summary>A fresh API replacement on a free loopback port, and the app launched on the device against it.</summary>
	public sealed class Phone : IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		readonly WebApplication api;
		readonly string settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");

		public Phone()
		{
			api = ApiHost.Start();
			Url = ApiHost.BaseUrl(api);
			CrossSettings.FilePath = settingsFile;
			Acr.UserDialogs.UserDialogs.ConfirmAnswer = true;
		}

		public string Url { get; }
		public Store State => ApiHost.State(api);
		public Screen Screen { get; private set; }
		public IEnumerable<string> Lines => Screen.Lines.ToList();

		/// <summary>Starts the app from its launcher, as the person taps its icon.</summary>
		public Phone Launch(string userId = null, bool online = true, Plugin.Geolocator.Abstractions.Position location = null, string photo = null)
		{
			var settings = new Dictionary<string, string> { ["ApiUrl"] = Url + "/apis/", ["PlacesApiUrl"] = Url + "/maps/api/place/", ["Psy_UserId"] = userId ?? "" };
			Screen = Headless.Phone.Launch(settings, online, location, photo);
			return this;
		}

		/// <summary>A call of the test's own to the API, as another phone would make it.</summary>
		public JObject Post(params string[] fields)
		{
			var form = new List<KeyValuePair<string, string>>();
			for (var i = 0; i < fields.Length; i += 2)
				form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
			var reply = http.PostAsync(Url + "/apis/", new FormUrlEncodedContent(form)).Result;
			return JObject.Parse(reply.Content.ReadAsStringAsync().Result);
		}

		/// <summary>Registers a user on the API and returns its id.</summary>
		public string User(string name, string password = "secret1")
		{
			Post("action", "register", "dog_name", name, "dog_post_code", "2000", "username", name.ToLowerInvariant(),
				"email", name.ToLowerInvariant() + "@mail.example", "password", password);
			return (string)Post("action", "login", "email", name.ToLowerInvariant() + "@mail.example", "password", password)["userInfo"]["user_id"];
		}

		public void Befriend(string a, string b)
		{
			Post("action", "add_friend", "user_id", a, "friend_user_id", b);
			Post("action", "accept_friendship", "user_id", b, "friend_user_id", a);
		}

		/// <summary>Runs the phone until the condition holds; fails the test after the timeout.</summary>
		public void Until(Func<bool> done, string what, int seconds = 15) =>
			Assert.True(MainLoop.RunUntil(done, TimeSpan.FromSeconds(seconds)), "waited for " + what + "; the screen printed:\n" + string.Join("\n", Lines));

		public void Idle() => MainLoop.RunIdle(TimeSpan.FromSeconds(10));

		/// <summary>Does what a person does, on the phone's main thread, then lets the app settle.</summary>
		public void Do(Action action)
		{
			MainLoop.Post(action);
			Idle();
		}

		/// <summary>Waits until the screen printed a line that contains the text.</summary>
		public void Shows(string text, int seconds = 15) => Until(() => Lines.Any(l => l.Contains(text)), "'" + text + "'", seconds);

		public T Page<T>() where T : Page => Screen.Shown as T ?? throw new Xunit.Sdk.XunitException("the screen shows " + Screen.Shown?.GetType().Name);

		public static IEnumerable<T> All<T>(Element root) where T : Element
		{
			if (root is T t)
				yield return t;
			foreach (var child in ((IElementController)root).LogicalChildren)
				foreach (var found in All<T>(child))
					yield return found;
		}

		public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
			All<T>(root).First(e => match == null || match(e));

		public void Press(Element root, string text) => Do(() => Find<Button>(root, b => b.Text == text).SendClicked());

		public void Type(Element root, string placeholder, string text) => Do(() => Find<InputView>(root, e => e.Placeholder == placeholder).Text = text);

		/// <summary>Taps a view's first tap recognizer, as a finger on it.</summary>
		public void Tap(View view) => Do(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

		/// <summary>The cells of a list as its rows are shown.</summary>
		public static List<Cell> Rows(ListView list) => Enumerable.Range(0, list.TemplatedItems.Count).Select(i => list.TemplatedItems[i]).ToList();

		public void Dispose()
		{
			MainLoop.RunIdle(TimeSpan.FromSeconds(1));
			api.StopAsync().Wait();
			File.Delete(settingsFile);
		}
	}
}
