// Stand-in for the Xamarin.Forms.Maps package (not served here): the map element, pins and map geometry.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms.Maps
{
	public enum MapType { Street, Satellite, Hybrid }

	public enum PinType { Generic, Place }

	public struct Position
	{
		/// <summary>
		/// This stub stores both coordinates as given, while Xamarin.Forms.Maps clamps latitude to
		/// -90..90 and longitude to -180..180.
		/// </summary>
		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }

		public static bool operator ==(Position a, Position b) => a.Latitude == b.Latitude && a.Longitude == b.Longitude;
		public static bool operator !=(Position a, Position b) => !(a == b);
		public override bool Equals(object obj) => obj is Position p && p == this;
		public override int GetHashCode() => Latitude.GetHashCode() ^ Longitude.GetHashCode();
	}

	public struct Distance
	{
		const double MetersPerMile = 1609.344;

		public Distance(double meters) { Meters = meters; }

		public double Meters { get; }
		public double Kilometers => Meters / 1000;

		public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
	}

	public sealed class MapSpan
	{
		const double EarthRadiusKm = 6371;

		/// <summary>
		/// Here the spans are stored as given, while Xamarin.Forms.Maps limits them to at most 90
		/// degrees of latitude and 180 of longitude.
		/// </summary>
		public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = latitudeDegrees;
			LongitudeDegrees = longitudeDegrees;
		}

		public Position Center { get; }
		public double LatitudeDegrees { get; }
		public double LongitudeDegrees { get; }

		public static MapSpan FromCenterAndRadius(Position center, Distance radius)
		{
			double latDegrees = 2 * radius.Kilometers / EarthRadiusKm * 180 / Math.PI;
			double lonDegrees = latDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
			return new MapSpan(center, latDegrees, lonDegrees);
		}
	}

	public class Pin : Element
	{
		public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
		public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
		public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin));
		public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin));

		public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
		public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
		public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
		public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
	}

	public class Map : View
	{
		public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
		public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
		public static readonly BindableProperty HasScrollEnabledProperty = BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);
		public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

		MapSpan visibleRegion;

		public Map() => Pins.CollectionChanged += (s, e) =>
		{
			if (e.NewItems != null && e.NewItems.Cast<Pin>().Any(pin => pin.Label == null))
				throw new ArgumentException("Pin must have a Label to be added to a map");
		};

		public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
		public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
		public bool HasScrollEnabled { get => (bool)GetValue(HasScrollEnabledProperty); set => SetValue(HasScrollEnabledProperty, value); }
		public bool HasZoomEnabled { get => (bool)GetValue(HasZoomEnabledProperty); set => SetValue(HasZoomEnabledProperty, value); }

		public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

		public MapSpan VisibleRegion => visibleRegion;

		/// <summary>
		/// In this stub the visible region changes at once; in Xamarin.Forms.Maps this call only
		/// sends the span to the platform renderer, which sets VisibleRegion once the map has
		/// moved.
		/// </summary>
		public void MoveToRegion(MapSpan mapSpan)
		{
			SetVisibleRegion(mapSpan ?? throw new ArgumentNullException(nameof(mapSpan)));
		}

		public void SetVisibleRegion(MapSpan value)
		{
			if (visibleRegion == value)
				return;
			OnPropertyChanging(nameof(VisibleRegion));
			visibleRegion = value;
			OnPropertyChanged(nameof(VisibleRegion));
		}
	}
}
