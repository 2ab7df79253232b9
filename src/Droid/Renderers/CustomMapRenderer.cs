/*
 * Android renderer for CustomMap that draws Google Map markers from the element's pins and
 * switches marker icons between normal and active states on taps. OnElementChanged copies the
 * pins, the multiplePin counts and the read-only flag, then requests the map. OnMapReady passes
 * the map to the base renderer, stores it, and, unless read-only, attaches the click handlers and
 * the info window adapter. The first VisibleRegion change after that draws the markers, and a
 * layout size change allows one redraw. Markers are matched back to pins by coordinates, and
 * prevMarker tracks the active marker while LocationPage shows or hides its bottom panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Java.Lang;
using Rentatia;
using Rentatia.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Platform.Android;
using System.Reflection;
using Android.Runtime;
using Android.App;
using Android.Graphics.Drawables;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace Rentatia.Droid.Renderers
{
    /// <summary>
    /// Acts as its own map-ready callback and info window adapter, so Control.GetMapAsync(this)
    /// delivers the map to OnMapReady below.
    /// </summary>
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter, IOnMapReadyCallback
    {
        /// <summary>
        /// Null until OnMapReady runs; the unsubscribe and draw steps check it before use.
        /// </summary>
        private GoogleMap map;
        /// <summary>
        /// Replaced by an empty list when the element has none, so the loops over it never see
        /// null.
        /// </summary>
        private List<CustomPin> customPins;
        /// <summary>
        /// Maps a restaurant Id to a count; counts 2 to 5 pick the numbered pin icons, and any
        /// other count sets no icon, so the marker keeps the map's default one.
        /// </summary>
        private Dictionary<int, int> multiplePin;
        /// <summary>
        /// Set after drawing so later VisibleRegion changes don't redraw; OnLayout clears it on a
        /// size change.
        /// </summary>
        private bool isDrawn;
        private bool isReadonly;
        /// <summary>
        /// The marker now showing its active icon, or null; its normal icon is restored on the next
        /// tap.
        /// </summary>
        private Marker prevMarker;

        public CustomMapRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Finds MapRenderer's non-public OnMapReady by reflection and invokes it, so the base
        /// renderer still receives the map even though this class takes the callback itself.
        /// </summary>
        void InvokeOnMapReadyBaseClassHack(GoogleMap googleMap)
        {
            // look for a method called OnMapReady from our parent base class
            // We get MapRenderer from Xamarin.Forms.Maps.Android
            // unfortunitely, OnMapReady is marked as "protected" so I don't have direct 
            // access to it.  The only way is to use reflection to find the method.
            MethodInfo methodInfo = null;
            // DeclaredOnly limits the search to members declared on MapRenderer itself, excluding
            // its bases and this subclass.
            var methods = typeof(MapRenderer).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (var method in methods)
            {
                if (!method.IsFinal)
                    // ignore methods that can be overridden
                    continue;
                if (!method.IsPrivate)
                    // allow calls to the "explicitly implemented" method
                    continue;
                if (string.Equals(method.Name, "OnMapReady", StringComparison.Ordinal))
                {
                    methodInfo = method;
                    break;
                }
                // An explicit interface implementation is named with its interface prefix, so an
                // ordinal suffix match finds it.
                if (method.Name.EndsWith(".OnMapReady", StringComparison.Ordinal))
                {
                    methodInfo = method;
                    break;
                }
            }
            // If no match is found, the base call is skipped without any error.
            if (methodInfo != null)
            {
                // call MapRenderer.OnMapReady
                methodInfo.Invoke(this, new object[] { googleMap });
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            // Map is null if OnMapReady never ran, and then no handlers are attached to detach.
            if (e.OldElement != null && map != null)
            {
                // Unsubscribe
                map.InfoWindowClick -= OnInfoWindowClick;
                map.MarkerClick -= Map_MarkerClick;
            }

            if (e.NewElement != null)
            {
                var customMap = (CustomMap)e.NewElement;
                // Read here, before OnMapReady, which uses it to decide whether to attach the tap
                // handlers.
                isReadonly = customMap.Readonly;
                customPins = customMap.CustomPins;
                multiplePin = customMap.MultiplePin;

                if (customPins == null)
                {
                    customPins = new List<CustomPin>();

                }
                // Completes asynchronously by calling OnMapReady on this renderer.
                Control.GetMapAsync(this);

            }
        }
        /// <summary>
        /// Passes the map to the base renderer first, then keeps it; in read-only mode no click
        /// handlers or adapter are set.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            InvokeOnMapReadyBaseClassHack(googleMap);
            map = googleMap;
            if (!isReadonly)
            {
                map.InfoWindowClick += OnInfoWindowClick;
                map.MarkerClick += Map_MarkerClick;
                map.SetInfoWindowAdapter(this);
            }
        }

        /// <summary>
        /// Draws the markers on the first VisibleRegion change once the map exists, then sets
        /// isDrawn so later changes only reach the base handler.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("VisibleRegion") && !isDrawn && map != null)
            {

                // Removes existing markers before the current pin list is drawn again.
                map.Clear();
                // Restaurant Ids already drawn: if pins A and B both have a first offer from
                // restaurant 7, only A, the first in list order, gets a marker.
                List<int> repetidos = new List<int>();
                foreach (var customPin in customPins)
                {
                    var marker = new MarkerOptions();
                    marker.SetPosition(new LatLng(customPin.Pin.Position.Latitude, customPin.Pin.Position.Longitude));
                    marker.SetTitle(customPin.Pin.Label);
                    marker.SetSnippet(customPin.Pin.Address);
                    // Offer pins are keyed by the first offer's restaurant Id, which requires
                    // Ofertas to have at least one item.
                    if(customPin.Ofertas != null)
                    {
                        if(!repetidos.Contains(customPin.Ofertas[0].RestauranteOferta.Id))
                        {
                            if (multiplePin.ContainsKey(customPin.Ofertas[0].RestauranteOferta.Id))
                            {
                                // For example, a count of 3 for restaurant 7 gives pin_2_normal;
                                // the same count-to-number rule is used when restoring and
                                // activating icons.
                                switch (multiplePin[customPin.Ofertas[0].RestauranteOferta.Id])
                                {
                                    case 2:
                                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_1_normal));                                        
                                        break;
                                    case 3:
                                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_2_normal));
                                        break;
                                    case 4:
                                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_3_normal));
                                        break;
                                    case 5:
                                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_4_normal));
                                        break;
                                }

                            }
                            else
                            {
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_restaurantes_normal));
                            }
                            map.AddMarker(marker);
                            repetidos.Add(customPin.Ofertas[0].RestauranteOferta.Id);
                        }
                        
                    }
                    else
                    {
                        // Pins without offers use PinIcon to choose between the restaurant and
                        // miscellaneous icons and are never deduplicated.
                        if (!customPin.PinIcon)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_restaurantes_normal));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_miscelanea));
                        }
                        map.AddMarker(marker);
                    }                   
                }
                isDrawn = true;
            }
            // The base handler runs for every property change, whether or not markers were drawn.
            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Restores the previously active marker's normal icon, then activates the tapped marker;
        /// tapping the active marker again leaves it normal and clears prevMarker.
        /// </summary>
        void Map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {

            CustomPin customPin = GetCustomPin(e.Marker);

            try{
                if (customPin == null)
                {
                    // Control goes to the catch, which calls SetPinIcon with a null pin, and that
                    // call does nothing.
                    throw new System.Exception("Custom pin not found");
                }

                if(prevMarker != null)
                {
                    // Reuses customPin for the previous marker's pin; the tapped marker's pin is
                    // looked up again below.
                    customPin = GetCustomPin(prevMarker);
                    // Only offer pins are restored, using the same count-to-icon rule as drawing.
                    if(customPin.Ofertas != null)
                    {
                        if(!multiplePin.ContainsKey(customPin.Ofertas[0].RestauranteOferta.Id))
                        {
                            prevMarker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_restaurantes_normal));                                
                        }
                        else
                        {
                            switch (multiplePin[customPin.Ofertas[0].RestauranteOferta.Id])
                            {
                                case 2:
                                    prevMarker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_1_normal));
                                    break;
                                case 3:
                                    prevMarker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_2_normal));
                                    break;
                                case 4:
                                    prevMarker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_3_normal));
                                    break;
                                case 5:
                                    prevMarker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_4_normal));
                                    break;
                            }
                            
                        }
                    
                    }
                    // The bottom panel is hidden whenever a previous marker existed, even if its
                    // pin had no offers.
                    LocationPage.locationPageInstance.HideBottomPin();
                }
                
                // A different marker becomes active, while the same marker just clears prevMarker,
                // since its normal icon was set above.
                if(!e.Marker.Equals(prevMarker)){

                    customPin = GetCustomPin(e.Marker);
                    SetPinIcon(e, customPin);
                }
                else{
                    prevMarker = null;
                }
                
            }catch(System.Exception ex){
                // Any exception, including one from the previous marker's lookup, is logged, and
                // the tapped marker is still activated.
                System.Console.WriteLine(ex.Message);
                SetPinIcon(e, GetCustomPin(e.Marker));
            }
        }

        /// <summary>
        /// For offer pins, sets the active icon, records the marker as prevMarker and shows the
        /// bottom panel; for pins without offers or a null pin nothing changes, not even
        /// prevMarker.
        /// </summary>
        void SetPinIcon(GoogleMap.MarkerClickEventArgs e, CustomPin customPin)
        {
            if (customPin?.Ofertas != null)
            {
                if (!multiplePin.ContainsKey(customPin.Ofertas[0].RestauranteOferta.Id))
                {
                    e.Marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_restaurantes_active));
                }
                else
                {
                    switch (multiplePin[customPin.Ofertas[0].RestauranteOferta.Id])
                    {
                        case 2:
                            e.Marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_1_active));
                            break;
                        case 3:
                            e.Marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_2_active));
                            break;
                        case 4:
                            e.Marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_3_active));
                            break;
                        case 5:
                            e.Marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_4_active));
                            break;
                    }
                }

                prevMarker = e.Marker;
                LocationPage.locationPageInstance.ShowBottomPin(customPin);
            }
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // A size change clears isDrawn so the next VisibleRegion change redraws every marker.
            base.OnLayout(changed, l, t, r, b);
            if (changed)
            {
                isDrawn = false;
            }
        }
        /// <summary>
        /// Opens the pin's Url with a view intent; NewTask is required on Android because the
        /// activity starts from the application context rather than an activity.
        /// </summary>
        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            if (customPin == null)
            {
                throw new System.Exception("Custom pin not found");
            }

            if (!string.IsNullOrWhiteSpace(customPin.Url))
            {
                var url = Android.Net.Uri.Parse(customPin.Url);
                var intent = new Intent(Intent.ActionView, url);
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
        }
        /// <summary>
        /// Shows the bottom panel and sets the plain restaurant active icon whatever the pin's
        /// count, then returns null so the map falls back to its default info window.
        /// </summary>
        public Android.Views.View GetInfoContents(Marker marker) 
        {
            var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            if (inflater != null)
            {
                CustomPin customPin = GetCustomPin(marker);
                if (customPin == null)
                {
                    throw new System.Exception("Custom pin not found");
                }
                          
                LocationPage.locationPageInstance.ShowBottomPin(customPin);
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_restaurantes_active));
                return null;
            }

            return null;
        }
        /// <summary>
        /// Returning null makes the map ask GetInfoContents for the window contents.
        /// </summary>
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Returns the first pin whose position exactly equals the marker's latitude and longitude,
        /// or null; two pins at the same spot always resolve to the earlier one.
        /// </summary>
        CustomPin GetCustomPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in customPins)
            {
                if (pin.Pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        } 
    }    
}
