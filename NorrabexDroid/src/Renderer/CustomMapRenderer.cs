/*
 * Draws a custom map on Android. It picks an icon for each marker, builds the card shown when a
 * marker is tapped, and passes taps and map movement to the shared app through MessagingCenter
 * messages and static constants. When a CustomMap element is attached, the renderer keeps it and
 * asks for the native map. OnMapReady then hooks the click handlers and makes this class the info
 * window adapter, so the map calls GetInfoContents for each tapped marker. GetInfoContents finds
 * the marker's CustomPin by position, fills the card, records the selection and loads the dog
 * photo in the background into a cache kept across cards.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

using Android.Gms.Maps.Model;
using Norrabex.Interfaces;
using Xamarin.Forms.Maps;

using Android.Gms.Maps;
using Android.Content.Res;
using Android.Locations;
using Android.Views;
using Android.Widget;
using Resource = Norrabex.Droid.Resource;
using Android.Graphics;
using Android.OS;
using System.Net;
using System.Threading.Tasks;
using Norrabex.UserControls;

namespace Norrabex.Droid.Renderer
{
    /// <summary>
    /// Acts as renderer, info window adapter and map-ready callback all at once, so every native
    /// map callback comes back to this one instance and its shared fields.
    /// </summary>
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter, IClearMap,IOnMapReadyCallback
    {
        /// <summary>
        /// Native map handed over in OnMapReady; the same object is also copied to
        /// MainActivity.Gmap for use outside the renderer.
        /// </summary>
        GoogleMap Gmap;
        List<CustomPin> customPins;
        /// <summary>
        /// category, pinType and ItemId are overwritten from the pin whose card was built most
        /// recently, and GetInfoContents reads them straight after to decide what to publish.
        /// </summary>
        string category = string.Empty;
        string pinType = string.Empty;
        string ItemId = string.Empty;
        List<Marker> markerList = new List<Marker>();
        // Dog photos already downloaded, by address.
        Dictionary<string, Bitmap> dogImages = new Dictionary<string, Bitmap>();
        /// <summary>
        /// The attached element: CreateMarker reads its MapViewName and GetCustomPin searches its
        /// CustomPins, so both depend on OnElementChanged having run first.
        /// </summary>
        CustomMap map;
        /// <summary>
        /// Last known centre of the visible region, refreshed on every element property change.
        /// </summary>
        double lat;
        double Long;
       


     
        /// <summary>
        /// A tap on empty map space closes any open service details by sending
        /// "CloseServiceDetails" to subscribers.
        /// </summary>
        private async void Map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            
            MessagingCenter.Send<string>("", "CloseServiceDetails");
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unhooks the handlers from the map being replaced so a reused renderer does not
                // raise the clicks twice.
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
                NativeMap.MapClick -= Map_MapClick;
            }

            if (e.NewElement != null)
            {
                // The cast throws InvalidCastException if a plain Map rather than a CustomMap is
                // rendered here.
                map = (CustomMap)e.NewElement;
                customPins = map.CustomPins;
                // The native map arrives later through OnMapReady, so no click handlers or adapter
                // exist until that callback runs.
                Control.GetMapAsync(this);
            }

        }
        protected override void OnMapReady(GoogleMap map)
        {
             base.OnMapReady(map);
             Gmap =  map;
            // Static copy, so code outside the renderer can reach the same native map.
            MainActivity.Gmap = map;
         
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            if (map != null)
            {
                  map.MapClick += Map_MapClick;
            }
            // GetInfoWindow returns null, so the map keeps its default frame and places the view
            // from GetInfoContents inside it.
            NativeMap.SetInfoWindowAdapter(this);


        }

        /// <summary>
        /// Builds the marker from the pin's position, label and address, then chooses the icon from
        /// the element's MapViewName and, for service pins, from the pin's icon address.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin pin)
        {
            if (pin == null)
            {
                return null;
            }
            // Through dynamic, pintype and icons are looked up at run time; a pin lacking those
            // members throws a RuntimeBinderException when it reaches that branch.
            dynamic item = pin;
            var marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);

            if (map != null)
            {

              
                // On "FindMyFriendsView", a pin whose pintype is "servicetype" gets the drawable
                // whose address matches its icons value exactly and case-sensitively. Several
                // addresses share one drawable: two different Cafe addresses both map to Cafe. An
                // address not listed leaves the marker with the map's default icon.
                if (map.MapViewName == "FindMyFriendsView")
                {
                    if (item.pintype == "servicetype")
                    {
                        if (item.icons=="https://norrabex.com.au/wp-content/uploads/2018/01/Vet.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Vet));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/01/Groomer.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Groomers));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2017/11/Cafe.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Cafe));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/01/Cafe.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Cafe));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/01/Training.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Training));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/01/Dog-Park.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Dog_Park));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/02/Dog-Park.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.DogPark3));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/09/Dog-Park-1.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.DogPark3));
                        }
                          
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/04/Dog-Beach.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.DogBeach));
                        }
                        else if (item.icons== "https://norrabex.com.au/wp-content/uploads/2018/03/Accommodation.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Accomodation));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/03/Bar.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Bar));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/01/Daycare.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Daycare));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/08/Winery.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Winery));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2019/10/Danger-Transparent.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Danger));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/09/Hikes-and-Walks.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Hikeandwalks));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/05/Event.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Event));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2019/11/Tours.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Tour));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/09/Camping-A.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Camping));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/09/Dog-Rescue.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Dogrescue));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/06/Breeder.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Breeder));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/06/Pet-Shop.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Petshop));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/01/Pet-Shop.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Pet_shop));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/10/Dog-friendly-Rentals.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Dogfriendlyrental));
                        }
                        else if (item.icons == "https://norrabex.com.au/wp-content/uploads/2018/06/Online-Shop.png")
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Pet_shop));
                        }
                    }
                    else
                    {
                        // Any pin on this view that is not a service pin shows the
                        // current-location icon.
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.CurrentLoc));
                    }

                }
                else if (map.MapViewName == "CheckInView")
                {
                    // Every pin on the check-in view gets the same icon, whatever its type.
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.LocationCheckIn));
                }

                else
                {
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.CurrentLoc));
                }
            }
            else
            {
                // Before OnElementChanged has stored the element, every marker falls back to the
                // current-location icon.
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.CurrentLoc));
            }

            return marker;
        }



        /// <summary>
        /// Runs for every property change on the element, not only region changes, and copies the
        /// visible centre each time.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var model = (Map)sender;
            // VisibleRegion stays null until the map has reported a region, so the stored centre
            // keeps its previous value until then.
            if (model.VisibleRegion!=null)
            {
                lat = model.VisibleRegion.Center.Latitude;
                Long = model.VisibleRegion.Center.Longitude;

                // Published to static constants so other code can use the map's current centre.
                Norrabex.Helpers.Constants.CenterLattitude = lat;
                Norrabex.Helpers.Constants.CenterLongitude = Long;
            }
           
        }
        /// <summary>
        /// Called by the map each time a marker's card must be drawn, including the redraw after a
        /// photo download, so its side effects repeat on each call.
        /// </summary>
        public Android.Views.View GetInfoContents(Marker marker)
        {
            var inflater = Android.App.Application.Context.GetSystemService(Android.Content.Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            // Without a layout inflater it returns null, and the map then shows its default card
            // contents.
            if (inflater != null)
            {
                Android.Views.View view;


                var customPin = GetCustomPin(marker);
                if (customPin == null)
                {
                    // A marker whose position matches no CustomPin makes card building throw
                    // instead of showing a card.
                    throw new Exception("Custom pin not found");
                }
                category = customPin.placecategory;
                ItemId = customPin.ItemId;
                pinType = customPin.pintype;

                // Inflated without a parent; the map renders the view inside its own frame.
                view = inflater.Inflate(Resource.Layout.XamarinMapInfoWindow, null);
                view.SetBackgroundColor(Android.Graphics.Color.Transparent);
                var NameLayout = view.FindViewById<LinearLayout>(Resource.Id.textName);
                var infoTitle = view.FindViewById<TextView>(Resource.Id.InfoWindowTitle);

                var infoSubtitle = view.FindViewById<TextView>(Resource.Id.InfoWindowSubtitle);
                var ImagLogo = view.FindViewById<ImageView>(Resource.Id.InfoWindowImage);

                var DogName = view.FindViewById<TextView>(Resource.Id.Dogname);
                ImageView pawIcon = view.FindViewById<ImageView>(Resource.Id.PawImage);


                if (infoTitle != null)
                {
                    infoTitle.Text = marker.Title;
                }
                if (infoSubtitle != null)
                {
                    infoSubtitle.Text = marker.Snippet;
                    // When the pin has a website, the subtitle is hidden, the name row and paw
                    // icon are shown, and the website text is copied into CatagoryIcon.
                    if (customPin.Website != null)
                    {
                        NameLayout.Visibility = ViewStates.Visible;
                        infoSubtitle.Visibility = ViewStates.Gone;
                        pawIcon.Visibility = ViewStates.Visible;
                        infoSubtitle.Text= customPin.Website;
                        Helpers.Constants.CatagoryIcon = infoSubtitle.Text;
                       

                    }
                    else
                    {
                        NameLayout.Visibility = ViewStates.Gone;
                        pawIcon.Visibility = ViewStates.Gone;
                    }

                }
                // This runs after the website block, so its NameLayout setting wins. Example: a
                // pin with a website but no dog_name ends with NameLayout Gone, while the paw icon
                // stays visible.
                if (DogName!=null)
                {
                    if (customPin.dog_name!=null)
                    {
                        NameLayout.Visibility = ViewStates.Visible;
                        DogName.Text = customPin.dog_name;
                    }
                    else
                    {
                        NameLayout.Visibility = ViewStates.Gone;
                        
                    }
                }
                if(ImagLogo != null)
                {
                    if (customPin.dog_image != null)
                    {
                        // The photo is downloaded off the UI thread; once it is in, the card is
                        // shown again and takes it from dogImages. A failed download leaves the
                        // card without it.
                        if (dogImages.TryGetValue(customPin.dog_image, out Bitmap imageBitmap))
                        {
                            ImagLogo.SetImageBitmap(imageBitmap);
                        }
                        else
                        {
                            var url = customPin.dog_image;
                            // The continuation runs only if the download finished without an
                            // exception. It then moves back to the UI thread, because the cache
                            // and the marker are touched only there.
                            Task.Run(() => GetImageBitmapFromUrl(url)).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                            {
                                // A download that returns no bytes caches a null bitmap, so later
                                // cards for that address set no image and make no new request.
                                dogImages[url] = t.Result;
                                // Showing the window again makes the map call GetInfoContents once
                                // more; this time it finds the bitmap in dogImages.
                                if (marker.IsInfoWindowShown)
                                    marker.ShowInfoWindow();
                            }), TaskContinuationOptions.OnlyOnRanToCompletion);
                        }
                    }
                }
               
               

                // Every pin except the current-location one publishes its category and id and
                // sends "OpenServiceDetails". Because of the redraw after a photo download, this
                // can happen twice for one tap.
                if (pinType != "CurrentLocType")
                {
                   
                    Helpers.Constants.Selectedplacecategory = category;
                    Helpers.Constants.SelectedItemId = ItemId;
                    MessagingCenter.Send<string>("", "OpenServiceDetails");
                }



                return view;

            }
            return null;

        }
        /// <summary>
        /// Downloads synchronously and blocks the calling thread, so it is only called through
        /// Task.Run. A network error escapes as an exception, the task faults, and the continuation
        /// is skipped.
        /// </summary>
        private Bitmap GetImageBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;

            using (var webClient = new WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                // An empty or null response gives a null bitmap instead of a decode attempt.
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }
        /// <summary>
        /// Returning null keeps the default window frame, so only the contents are customised.
        /// </summary>
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Linear scan over map.CustomPins that returns the first pin whose Position equals the
        /// marker's latitude and longitude. Pins sharing a position therefore always resolve to the
        /// earliest one, and a position that does not match exactly finds nothing.
        /// </summary>
        CustomPin GetCustomPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);

            foreach (var pin in map.CustomPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }
       
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {

            base.OnLayout(changed, l, t, r, b);
        }

        /// <summary>
        /// A tap on the card hides it and closes the service details, the same message the
        /// empty-map tap sends.
        /// </summary>
        async void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {

            e.Marker.HideInfoWindow(); // do not remove this it is to hide information window
            MessagingCenter.Send<string>("", "CloseServiceDetails");
            return;


        }

        #region Custom Pins
        void IClearMap.ClearMap()
        {

        }

        void IClearMap.AddPins(List<CustomPin> pins)
        {

        }
        #endregion
    }

}
