// Stand-in for Xamarin.Forms.Maps.Android: FormsMaps.Init and the map renderer that turns the element's pins into markers.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
	public static class FormsMaps
	{
		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle) { }
	}
}

namespace Xamarin.Forms.Maps.Android
{
	public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
	{
		protected GoogleMap NativeMap;

		protected override MapView CreateNativeControl() => new MapView();

		protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
				((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= PinsChanged;
			if (e.NewElement != null)
				((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += PinsChanged;
		}

		void IOnMapReadyCallback.OnMapReady(GoogleMap map)
		{
			NativeMap = map;
			OnMapReady(map);
		}

		protected virtual void OnMapReady(GoogleMap map) => AddPins(Element.Pins);

		protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions()
			.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);

		void PinsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (NativeMap == null)
				return;
			if (e.Action == NotifyCollectionChangedAction.Add)
				AddPins(e.NewItems.Cast<Pin>());
			else
			{
				NativeMap.Clear();
				AddPins(Element.Pins);
			}
		}

		void AddPins(IEnumerable<Pin> pins)
		{
			foreach (var pin in pins)
			{
				var options = CreateMarker(pin);
				if (options != null)
					NativeMap.AddMarker(options);
			}
		}
	}
}
