// Stand-in for the Google Play services Maps binding: a map that keeps its markers and asks the info-window adapter when one is shown.
using System;
using System.Collections.Generic;
using Android.Gms.Maps.Model;
using Headless;

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public class MapView : Views.View
	{
		/// <summary>The map this view shows.</summary>
		public GoogleMap Map { get; } = new GoogleMap();

		public void GetMapAsync(IOnMapReadyCallback callback) => MainLoop.Post(() => callback.OnMapReady(Map));
	}

	public class GoogleMap
	{
		public interface IInfoWindowAdapter
		{
			Views.View GetInfoContents(Marker marker);
			Views.View GetInfoWindow(Marker marker);
		}

		public class MapClickEventArgs : EventArgs
		{
			public MapClickEventArgs(LatLng point) { Point = point; }

			public LatLng Point { get; }
		}

		public class InfoWindowClickEventArgs : EventArgs
		{
			public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }

			public Marker Marker { get; }
		}

		internal IInfoWindowAdapter Adapter { get; private set; }
		public List<Marker> Markers { get; } = new List<Marker>();

		public event EventHandler<MapClickEventArgs> MapClick;
		public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

		public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => Adapter = adapter;

		public Marker AddMarker(MarkerOptions options)
		{
			var marker = new Marker(this, options);
			Markers.Add(marker);
			return marker;
		}

		public void Clear() => Markers.Clear();

		/// <summary>A person taps the map where no marker is.</summary>
		public void Click(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

		/// <summary>A person taps a marker's info window.</summary>
		public void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng
	{
		public LatLng(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}

	public class BitmapDescriptor
	{
		internal BitmapDescriptor(int resourceId) { ResourceId = resourceId; }

		public int ResourceId { get; }
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
	}

	public class MarkerOptions
	{
		public LatLng Position { get; private set; }
		public string Title { get; private set; }
		public string Snippet { get; private set; }
		public BitmapDescriptor Icon { get; private set; }

		public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
		public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
		public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
	}

	public class Marker
	{
		readonly GoogleMap map;

		internal Marker(GoogleMap map, MarkerOptions options)
		{
			this.map = map;
			Position = options.Position;
			Title = options.Title;
			Snippet = options.Snippet;
			Icon = options.Icon;
		}

		public LatLng Position { get; }
		public string Title { get; }
		public string Snippet { get; }
		public BitmapDescriptor Icon { get; }
		public bool IsInfoWindowShown { get; private set; }
		/// <summary>The view the info-window adapter gave when the window was last shown.</summary>
		public Views.View InfoWindow { get; private set; }

		/// <summary>Shows the info window, as a tap on the marker does: the adapter's GetInfoWindow, else its GetInfoContents.</summary>
		public void ShowInfoWindow()
		{
			InfoWindow = map.Adapter?.GetInfoWindow(this) ?? map.Adapter?.GetInfoContents(this);
			IsInfoWindowShown = true;
		}

		public void HideInfoWindow() => IsInfoWindowShown = false;
	}
}
