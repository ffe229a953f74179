/*
 * A Xamarin.Forms map driven by two bindable properties. Assigning ItemSource copies the list into
 * CustomPins and replaces every pin on the map, and assigning MapRegion moves the view to that
 * span. MapViewName and CustomPins are plain properties for the platform renderer to read.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Norrabex.UserControls
{
    /// <summary>
    /// A map whose pins and region come from bindings.
    /// </summary>
    public class CustomMap : Map
    {
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(nameof(ItemSource), typeof(List<CustomPin>), typeof(CustomMap), null, propertyChanged: OnItemSourceChanged);

        public static readonly BindableProperty MapRegionProperty =
            BindableProperty.Create(nameof(MapRegion), typeof(MapSpan), typeof(CustomMap), null, propertyChanged: OnMapRegionChanged);

        List<CustomPin> _customPins = new List<CustomPin>();

        public List<CustomPin> ItemSource
        {
            get { return (List<CustomPin>)GetValue(ItemSourceProperty); }
            set { SetValue(ItemSourceProperty, value); }
        }

        public MapSpan MapRegion
        {
            get { return (MapSpan)GetValue(MapRegionProperty); }
            set { SetValue(MapRegionProperty, value); }
        }

        /// <summary>
        /// Which screen the map is on; the renderer picks its marker icons by it.
        /// </summary>
        public string MapViewName { get; set; }

        public List<CustomPin> CustomPins
        {
            get { return _customPins; }
            // Never null: assigning null stores an empty list.
            set { _customPins = value ?? new List<CustomPin>(); }
        }

        static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (CustomMap)bindable;
            // The list is copied, so adding to the bound list later changes neither CustomPins nor
            // the map. Reassigning the same instance does not run this method, because the
            // bindable property sees no change, so a refresh needs a new list. A null value clears
            // all pins.
            map.CustomPins = new List<CustomPin>((List<CustomPin>)newValue ?? new List<CustomPin>());
            map.Pins.Clear();
            foreach (var pin in map.CustomPins)
                map.Pins.Add(pin);
        }

        static void OnMapRegionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value leaves the map where it is.
            if (newValue is MapSpan span)
                ((CustomMap)bindable).MoveToRegion(span);
        }
    }
}
