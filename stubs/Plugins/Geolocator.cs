// Stand-in for the Xam.Plugin.Geolocator package (Plugin.Geolocator): answered from the phone's location fix.
using System;
using System.Threading;
using System.Threading.Tasks;
using AndroidStub;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(string message) : base(message) { }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        internal const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";

        /// <summary>Accuracy wanted, in metres; the fix reports it as its accuracy.</summary>
        public double DesiredAccuracy { get; set; } = 100;

        /// <summary>The phone has a GPS.</summary>
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => Phone.LocationOn;

        /// <summary>The phone's current fix; fails when location is off, the permission is missing or the token is cancelled.</summary>
        public Task<Abstractions.Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (token?.IsCancellationRequested == true)
                return Task.FromCanceled<Abstractions.Position>(token.Value);
            if (!Phone.Granted.Contains(FineLocation))
                return Task.FromException<Abstractions.Position>(new UnauthorizedAccessException("Location permission is not granted"));
            if (!Phone.LocationOn)
                return Task.FromException<Abstractions.Position>(new GeolocationException("Location is turned off"));
            return Task.FromResult(new Abstractions.Position
            {
                Timestamp = DateTimeOffset.Now, Latitude = Phone.Latitude, Longitude = Phone.Longitude, Accuracy = DesiredAccuracy,
            });
        }
    }
}
