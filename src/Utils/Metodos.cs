/*
 * Formats offer data for display, with each conversion written twice and with matching bodies:
 * once as a static method on Metodos and once as an IValueConverter class for bindings. The
 * conversions build a cached image source from a URL string, pick a filled or empty heart icon by
 * id membership, render meters as kilometers, and describe how long until an offer starts or ends.
 * The converter classes are one-way, and ConvertBack throws NotSupportedException. Inputs are cast
 * directly, so a value of the wrong type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Rentatia.Utils
{
    public static class Metodos
    {
        /// <summary>
        /// Parses the string as an absolute Uri, so a relative or malformed string throws
        /// UriFormatException; downloaded images stay cached for seven days.
        /// </summary>
        public static UriImageSource StringToUriConverter(object value, object parameter)
        {
            return new UriImageSource
            {
                Uri = new Uri((string)value),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(7, 0, 0, 0)
            };
        }

        /// <summary>
        /// The parameter dictionary's keys are the favorite ids; its values are not read.
        /// </summary>
        public static string FavoritoToStringConverter(object value, object parameter)
        {
            string response = string.Empty;

            if (((Dictionary<int, int>)parameter).ContainsKey((int)value))
            {
                response = "icon_heart_on.png";
            }
            else
            {
                response = "icon_heart_off2.png";
            }

            return response;
        }

        /// <summary>
        /// Value is in meters; zero or negative gives "0.00 KM", and 1500 gives "1.50 KM", with
        /// separators from the current culture.
        /// </summary>
        public static string MtsToKmConverter(object value, object parameter)
        {
            return (((double)value > 0) ? ((double)value / 1000) : 0).ToString("N2") + " KM";
        }

        /// <summary>
        /// Expects [FechaOferta, TiempoLimite]; before the start it counts down to the start
        /// ("Empieza en"), otherwise to the limit ("Acaba en").
        /// </summary>
        public static string DateTimeToString(object value, object parameter)
        {
            DateTime[] values = (DateTime[])value;
            DateTime FechaOferta = values[0];
            DateTime TiempoLimite = values[1];
            string response = string.Empty;
            if (FechaOferta < DateTime.Now)
            {
                var tiempo = TiempoLimite.Subtract(DateTime.Now);
                // Under a day shows truncated hours and minutes, e.g. 3h 7m 40s gives "03h 07m";
                // Abs prints a negative span without a sign.
                if (Math.Abs(tiempo.TotalHours) < 24)
                    response = $"Acaba en {Math.Abs(Math.Truncate(tiempo.TotalHours)).ToString("00")}h {Math.Abs(tiempo.Minutes).ToString("00")}m";
                else
                {
                    // For 1 day 5.5 hours left, TotalDays 1.23 truncates to 1 and the leftover
                    // TotalHours is 29.5 - 24 = 5.5, giving "01d 05h".
                    var totalDays = Math.Truncate(tiempo.TotalDays);
                    var totalHours = tiempo.TotalHours - (totalDays * 24);
                    response = $"Acaba en {Math.Abs(Math.Truncate(totalDays)).ToString("00")}d {Math.Abs(Math.Truncate(totalHours)).ToString("00")}h";
                }
            }
            else
            {
                var tiempo = FechaOferta.Subtract(DateTime.Now);
                if (Math.Abs(tiempo.TotalHours) < 24)
                    response = $"Empieza en {Math.Abs(Math.Truncate(tiempo.TotalHours)).ToString("00")}h {Math.Abs(tiempo.Minutes).ToString("00")}m";
                else
                {
                    var totalDays = Math.Truncate(tiempo.TotalDays);
                    var totalHours = tiempo.TotalHours - (Math.Truncate(totalDays) * 24);
                    response = $"Empieza en {Math.Abs(Math.Truncate(totalDays)).ToString("00")}d {Math.Abs(Math.Truncate(totalHours)).ToString("00")}h";
                }
            }

            return response;
        }
    }

    /// <summary>
    /// Binding form of Metodos.StringToUriConverter: parses an absolute Uri and caches the image
    /// for seven days.
    /// </summary>
    public class StringToUriConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new UriImageSource
            {
                Uri = new Uri((string)value),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(7, 0, 0, 0)
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Binding form of the heart-icon choice; the binding must pass the favorites dictionary as the
    /// converter parameter.
    /// </summary>
    public class FavoritoToStringConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string response = string.Empty;

            if (((Dictionary<int, int>)parameter).ContainsKey((int)value))
            {
                response = "icon_heart_on.png";
            }
            else
            {
                response = "icon_heart_off2.png";
            }

            return response;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Binding form of the meters-to-kilometers text; non-positive distances render as zero
    /// kilometers.
    /// </summary>
    public class MtsToKmConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (((double)value > 0) ? ((double)value / 1000) : 0).ToString("N2") + " KM";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Binding form of the countdown text; the bound value must be a two-element DateTime array
    /// ordered start, then limit.
    /// </summary>
    public class DateTimeToString : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime[] values = (DateTime[])value;
            DateTime FechaOferta = values[0];
            DateTime TiempoLimite = values[1];
            string response = string.Empty;
            if (FechaOferta < DateTime.Now)
            {
                var tiempo = TiempoLimite.Subtract(DateTime.Now);
                // Same hour/minute versus day/hour split as the static version, comparing both
                // dates against the local current time.
                if (Math.Abs(tiempo.TotalHours) < 24)
                    response = $"Acaba en {Math.Abs(Math.Truncate(tiempo.TotalHours)).ToString("00")}h {Math.Abs(tiempo.Minutes).ToString("00")}m";
                else
                {
                    var totalDays = Math.Truncate(tiempo.TotalDays);
                    var totalHours = tiempo.TotalHours - (totalDays * 24);
                    response = $"Acaba en {Math.Abs(Math.Truncate(totalDays)).ToString("00")}d {Math.Abs(Math.Truncate(totalHours)).ToString("00")}h";
                }
            }
            else
            {
                var tiempo = FechaOferta.Subtract(DateTime.Now);
                if (Math.Abs(tiempo.TotalHours) < 24)
                    response = $"Empieza en {Math.Abs(Math.Truncate(tiempo.TotalHours)).ToString("00")}h {Math.Abs(tiempo.Minutes).ToString("00")}m";
                else
                {
                    // Whole days are truncated and the remaining hours are what is left after
                    // removing them, e.g. 50 hours gives "02d 02h".
                    var totalDays = Math.Truncate(tiempo.TotalDays);
                    var totalHours = tiempo.TotalHours - (Math.Truncate(totalDays) * 24);
                    response = $"Empieza en {Math.Abs(Math.Truncate(totalDays)).ToString("00")}d {Math.Abs(Math.Truncate(totalHours)).ToString("00")}h";
                }
            }

            return response;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
