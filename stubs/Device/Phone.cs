// The device: sets its state, starts the app's launcher activity and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Settings;

namespace Headless
{
	public static class Phone
	{
		/// <summary>Sets the device state, writes the settings into the store, starts the MainLauncher activity and runs until the app is shown.</summary>
		public static Screen Launch(IDictionary<string, string> settings = null, bool online = true, Position location = null, string photo = null)
		{
			CrossConnectivity.Current.IsConnected = online;
			CrossGeolocator.Location = location;
			CrossMedia.GalleryPhoto = photo;
			foreach (var setting in settings ?? new Dictionary<string, string>())
				CrossSettings.Current.AddOrUpdateValue(setting.Key, setting.Value);
			var launcher = typeof(Norrabex.Droid.MainActivity).Assembly.GetTypes()
				.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			var before = Screen.Current;
			MainLoop.Post(() => Activity.Start(launcher));
			MainLoop.RunUntil(() => Screen.Current != before && Screen.Current.App != null, TimeSpan.FromSeconds(30));
			MainLoop.RunIdle(TimeSpan.FromSeconds(10));
			return Screen.Current;
		}

		static void Main(string[] args)
		{
			var settings = new Dictionary<string, string>();
			var online = true;
			Position location = null;
			string photo = null;
			for (var i = 0; i < args.Length; i++)
				switch (args[i])
				{
					case "--offline": online = false; break;
					case "--location":
						var ll = args[++i].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
						location = new Position(ll[0], ll[1]);
						break;
					case "--photo": photo = args[++i]; break;
					case "--setting":
						var kv = args[++i].Split('=', 2);
						settings[kv[0]] = kv[1];
						break;
					default: throw new ArgumentException("usage: Device [--offline] [--location lat,lng] [--photo path] [--setting Key=Value]...");
				}
			var closed = false;
			new Thread(() =>
			{
				while (Console.In.Read() >= 0) { }
				closed = true;
				MainLoop.Post(() => { });
			}) { IsBackground = true }.Start();
			Screen.Printed += Console.WriteLine;
			Launch(settings, online, location, photo);
			MainLoop.RunUntil(() => closed, TimeSpan.FromDays(3650));
		}
	}
}
