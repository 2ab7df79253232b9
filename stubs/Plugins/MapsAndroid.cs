// Stand-in for Xamarin.Forms.Maps on Android: FormsMaps.Init and the MapRenderer that shows a Map through Google Maps.
using System.Collections.Specialized;
using System.ComponentModel;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Map), typeof(Xamarin.Forms.Maps.Android.MapRenderer))]

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Only sets the flag, ignoring both arguments; the Xamarin.Forms.Maps Init also
        /// initializes Google Maps with the activity.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>
    /// Hands the Map to a MapView; once Google Maps is ready it draws the Map's pins, moves the camera to the
    /// Map's region when laid out, and tells the Map its visible region whenever the camera stops.
    /// </summary>
    public class MapRenderer : IVisualElementRenderer, IOnMapReadyCallback
    {
        bool laidOut;
        int left, top, right, bottom;

        public MapRenderer(global::Android.Content.Context context) { Context = context; }

        protected global::Android.Content.Context Context { get; }
        protected MapView Control { get; private set; }
        protected Map Element { get; private set; }
        public GoogleMap GoogleMap { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
                old.Pins.CollectionChanged -= OnPinsChanged;
            }
            Element = (Map)element;
            if (Control == null) Control = new MapView(Context);
            Element.PropertyChanged += OnElementPropertyChanged;
            Element.Pins.CollectionChanged += OnPinsChanged;
            OnElementChanged(new ElementChangedEventArgs<Map>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            if (e.NewElement != null) Control.GetMapAsync(new MapReady(this));
        }

        /// <summary>The base's own request for the map, so a subclass that asks again with itself as the callback is called once.</summary>
        class MapReady : IOnMapReadyCallback
        {
            readonly MapRenderer renderer;
            public MapReady(MapRenderer renderer) { this.renderer = renderer; }
            public void OnMapReady(GoogleMap googleMap) => renderer.Ready(googleMap);
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) => Ready(googleMap);

        void Ready(GoogleMap googleMap)
        {
            if (GoogleMap == googleMap) return;
            GoogleMap = googleMap;
            googleMap.CameraIdle += (s, e) => Element?.SetVisibleRegion(new MapSpan(
                new Position(googleMap.Target.Latitude, googleMap.Target.Longitude), googleMap.LatitudeDegrees, googleMap.LongitudeDegrees));
            AddPins();
            if (laidOut) MoveCamera();
        }

        /// <summary>
        /// Empty in this stub, so changes to the map type, user location, zoom and scroll settings
        /// never reach the GoogleMap, unlike Xamarin.Forms.Maps.
        /// </summary>
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = !laidOut || l != left || t != top || r != right || b != bottom;
            left = l; top = t; right = r; bottom = b;
            laidOut = true;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (changed) MoveCamera();
        }

        void MoveCamera()
        {
            var region = Element?.LastMoveToRegion ?? Element?.VisibleRegion;
            if (GoogleMap == null || region == null) return;
            GoogleMap.MoveCamera(new LatLng(region.Center.Latitude, region.Center.Longitude), region.LatitudeDegrees, region.LongitudeDegrees);
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e) => AddPins();

        /// <summary>
        /// Only adds markers, skipping a pin whose position and title match an existing marker;
        /// Xamarin.Forms.Maps adds one marker per pin and removes the markers of removed pins.
        /// </summary>
        void AddPins()
        {
            if (GoogleMap == null) return;
            foreach (var pin in Element.Pins)
            {
                if (GoogleMap.Markers.Exists(m => m.Position.Latitude == pin.Position.Latitude && m.Position.Longitude == pin.Position.Longitude && m.Title == pin.Label))
                    continue;
                GoogleMap.AddMarker(new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address));
            }
        }
    }
}
