// Stand-in for Xam.Plugin.Geolocator and the Geolocation part of Xamarin.Essentials (served only as a reference
// build that throws): the device's last known location, settable by the device.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
	public class Position
	{
		public Position() { }

		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public interface IGeolocator
	{
		double DesiredAccuracy { get; set; }
		Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
		Task<Position> GetLastKnownLocationAsync();
	}
}

namespace Plugin.Geolocator
{
	using Plugin.Geolocator.Abstractions;

	public static class CrossGeolocator
	{
		/// <summary>The device's location; null while it has none.</summary>
		public static Position Location { get; set; }

		public static IGeolocator Current { get; } = new DeviceGeolocator();

		class DeviceGeolocator : IGeolocator
		{
			public double DesiredAccuracy { get; set; } = 100;

			/// <summary>
			/// Unlike the plugin, which asks the platform's location service for a fresh fix, this
			/// hands back the last known location, and with none set it fails at once with
			/// TimeoutException whatever timeout is passed.
			/// </summary>
			public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) =>
				Location == null ? Task.FromException<Position>(new TimeoutException("No location fix")) : GetLastKnownLocationAsync();

			public Task<Position> GetLastKnownLocationAsync() =>
				Task.FromResult(Location == null ? null : new Position(Location.Latitude, Location.Longitude));
		}
	}
}

namespace Xamarin.Essentials
{
	using Plugin.Geolocator;

	public class Location
	{
		public Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public static class Geolocation
	{
		public static Task<Location> GetLastKnownLocationAsync()
		{
			var position = CrossGeolocator.Location;
			return Task.FromResult(position == null ? null : new Location(position.Latitude, position.Longitude));
		}
	}
}
