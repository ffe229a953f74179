/*
 * Opens on a sign-in or home page depending on whether a user id is stored. It listens for an
 * "UpdateDeviceToken" message that posts the static DeviceToken, the user id and the platform name
 * to the configured API URL. The post reads DeviceToken when the message arrives, so the token
 * should be set before the message is sent. The static fields hold values that other code reads
 * and sets across pages.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Xamarin.Forms;

using Norrabex.Models;
using Acr.UserDialogs;
using Norrabex.Views;
using System.Threading.Tasks;
using Plugin.Connectivity;

namespace Norrabex
{
	public partial class App : Application
	{
		public App()
		{
			this.InitializeApp();

			MessagingCenter.Subscribe<string>(this, "UpdateDeviceToken", (sender) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					try
					{
						// The connection check and the post run on a thread-pool task. Exceptions
						// from that task surface at this await and are shown by the catch below.
						await Task.Run(async () =>
						{
							// With no connection, nothing is sent and the user gets an alert
							// instead.
							if (CrossConnectivity.Current.IsConnected)
							{
								using (var client = new HttpClient())
								{
									var content = new FormUrlEncodedContent(new[]
									{
										new KeyValuePair<string, string>("action", "update_device_id"),
										new KeyValuePair<string, string>("userID", Helpers.Settings.Psy_UserId),
										new KeyValuePair<string, string>("DeviceId", App.DeviceToken),
										new KeyValuePair<string, string>("DeviceType", Device.OS.ToString())
									});
									var response = await client.PostAsync(Helpers.Settings.ApiUrl, content);
									// The response body is read by blocking on the task and parsed
									// as a LoginResponse.
									var isSuccess = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginResponse>(response.Content.ReadAsStringAsync().Result).isSuccess;

								}
							}
							else
							{
								await UserDialogs.Instance.AlertAsync("No Network Connection found, Please try again", "Network Error!", "Okay");
							}

						}).ConfigureAwait(false);
					}
					catch (Exception ex)
					{
						await UserDialogs.Instance.AlertAsync(ex.Message, "Exception", "Okay");
					}
				});
			});

			MessagingCenter.Subscribe<string>(this, "OpenNotification", (sender) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
				});
			});

		}

		protected override void OnStart()
		{
			// Handle when your app starts

		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps

		}

		protected override void OnResume()
		{
			// Handle when your app resumes

		}

		private void InitializeApp()
		{
			InitializeComponent();

			// An empty or whitespace-only stored user id counts as signed out.
			if (string.IsNullOrWhiteSpace(Helpers.Settings.Psy_UserId))
				this.MainPage = new SigninPage();
			else
			{
				this.MainPage = new HomeTabbedPage();
			}
		}
		public static string imgFilePath = string.Empty;
		public static string imgPostFilePath = string.Empty;
		public static string DeviceToken = "";
		protected internal static int doglovertoggled = 0;
		public static bool BackToTabPage = false;
	}
}
