/*
 * Launcher activity shown with the splash theme. It sets the geolocator's desired accuracy and
 * then starts MainActivity.
 */
using System;
using Android.App;
using Android.Content;
using Plugin.Geolocator;
using Android.OS;

namespace Norrabex.Droid
{

	/// <summary>
	/// NoHistory keeps this activity out of the back stack.
	/// </summary>
	[Activity(Label = "Norrabex", Icon = "@drawable/launcher_logo",
			  Theme = "@style/splashscreen", MainLauncher=true,NoHistory = true)]


	public class SplashActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Any failure while setting up the geolocator is ignored, so MainActivity still
			// starts.
			try
			{
				var locator = CrossGeolocator.Current;
				locator.DesiredAccuracy = 50;
			}
			catch (Exception)
			{
			}

			var intent = new Intent(this, typeof(MainActivity));
			StartActivity(intent);
		}

	}
}
