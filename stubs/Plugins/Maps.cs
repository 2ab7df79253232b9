// Stand-in for the Xamarin.Forms.Maps package: the Map view and its value types, written from this app's callers.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    /// <summary>A point on the globe; latitude is clamped to ±90 degrees.</summary>
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90), 90);
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => Latitude.GetHashCode() * 397 ^ Longitude.GetHashCode();
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
        public override string ToString() => FormattableString.Invariant($"{Latitude:0.######},{Longitude:0.######}");
    }

    public struct Distance
    {
        Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    /// <summary>A region of the map: a centre and the degrees of latitude and longitude it spans.</summary>
    public sealed class MapSpan
    {
        const double KmPerDegree = 111.32; // along a meridian, and along the equator

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Abs(latitudeDegrees), 90);
            LongitudeDegrees = Math.Min(Math.Abs(longitudeDegrees), 180);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>Half the shorter side of the region.</summary>
        public Distance Radius => Distance.FromKilometers(Math.Min(LatitudeDegrees * KmPerDegree,
            LongitudeDegrees * KmPerDegree * Math.Cos(Center.Latitude * Math.PI / 180)) / 2);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Kilometers / KmPerDegree;
            double cos = Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, latitudeDegrees, latitudeDegrees / cos);
        }

        public override string ToString() =>
            FormattableString.Invariant($"{Center} ±{LatitudeDegrees:0.#####}°x{LongitudeDegrees:0.#####}°");
    }

    public class Pin
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
        public PinType Type { get; set; }
    }

    /// <summary>A map view. A renderer draws its Pins and follows VisibleRegion (PropertyChanged "VisibleRegion").</summary>
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        MapSpan visibleRegion;

        public Map() { }

        public Map(MapSpan region) { LastMoveToRegion = region; }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region asked for last (the constructor's or MoveToRegion's); null if none.</summary>
        public MapSpan LastMoveToRegion { get; private set; }

        /// <summary>The region the map shows: null until the map has shown one.</summary>
        public MapSpan VisibleRegion => visibleRegion;

        /// <summary>Moves the map to the region at once (no animation here), so it becomes the visible region.</summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            LastMoveToRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            SetVisibleRegion(mapSpan);
        }

        /// <summary>Called when the map has moved (by the renderer, or by MoveToRegion).</summary>
        public void SetVisibleRegion(MapSpan value)
        {
            visibleRegion = value ?? throw new ArgumentNullException(nameof(value));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
