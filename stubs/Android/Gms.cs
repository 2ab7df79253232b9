// Part of the Android stand-in: Google Play services (availability and Google Maps) and Firebase, with the members the head calls.
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidStub;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Always Success in this stub, whereas Play services checks whether the device has a
        /// usable, current version installed.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        /// <summary>
        /// Only ServiceMissing counts as resolvable here; Play services also treats codes such as
        /// update-required or disabled as resolvable.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;
        /// <summary>
        /// Any non-zero code reads SERVICE_MISSING here, whereas Play services gives each code its
        /// own name.
        /// </summary>
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Android.Gms.Common.Apis
{
    public class ApiException : Exception { }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>The map view: it hands its map to the callback on the main thread, as Android does.</summary>
    public class MapView : Android.Views.View
    {
        readonly GoogleMap map = new GoogleMap();
        public MapView(Context context) { }
        public void GetMapAsync(IOnMapReadyCallback callback) => Phone.MainThread.Run(() => callback.OnMapReady(map));
    }

    public class GoogleMap
    {
        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public readonly List<Marker> Markers = new List<Marker>();
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
        /// <summary>Where the camera looks: centre and the half-span in degrees.</summary>
        public LatLng Target { get; private set; }
        public double LatitudeDegrees { get; private set; }
        public double LongitudeDegrees { get; private set; }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler CameraIdle;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            Markers.Add(marker);
            return marker;
        }

        public void Clear() => Markers.Clear();
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;

        public void MoveCamera(LatLng target, double latitudeDegrees, double longitudeDegrees)
        {
            Target = target;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
            Phone.MainThread.Run(() => CameraIdle?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>A tap on a marker, as the user makes it.</summary>
        public void ClickMarker(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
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
        internal LatLng Position;
        internal string Title, Snippet;
        internal BitmapDescriptor Icon;
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }
        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }
        /// <summary>Null: the map's default marker.</summary>
        public BitmapDescriptor Icon { get; private set; }
        public void SetIcon(BitmapDescriptor icon) => Icon = icon;
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>
        /// Settable here; in Firebase the token is read-only and comes from the service.
        /// </summary>
        public string Token { get; set; }
    }

    public abstract class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public class Notification
        {
            public string Title { get; set; }
            public string Body { get; set; }
        }

        readonly Notification notification;
        public RemoteMessage(Notification notification, IDictionary<string, string> data)
        {
            this.notification = notification;
            Data = data;
        }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notification;
    }

    public abstract class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}
