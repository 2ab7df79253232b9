/*
 * Keeps three values in the platform settings store through CrossSettings.Current, each under a
 * fixed key. Every getter reads the store afresh, and every setter adds or overwrites the value.
 */
using System;
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Rentatia
{
    public static class Settings
    {
        private static ISettings AppSettings => CrossSettings.Current;
        private const string guidKey = "guidKey";
        private const string usuarioidKey = "usuarioidKey";
        private const string gpsKey = "gpsKey";

        public static string Guid
        {
            get { return AppSettings.GetValueOrDefault(guidKey, string.Empty); }
            set { AppSettings.AddOrUpdateValue(guidKey, value); }
        }

        public static int UsuarioId
        {
            // -1 stands for "no value stored yet", so any code that reads this must treat -1 as
            // unset rather than as a real user id.
            get { return AppSettings.GetValueOrDefault(usuarioidKey, -1); }
            set { AppSettings.AddOrUpdateValue(usuarioidKey, value); }
        }


        public static int Gps
        {
            get { return AppSettings.GetValueOrDefault(gpsKey, -1); }
            set { AppSettings.AddOrUpdateValue(gpsKey, value); }
        }

    }
}
