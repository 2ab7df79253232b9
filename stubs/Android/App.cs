// Part of the Android stand-in: Android.App, Android.Content and their neighbours, with the members the head calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using AndroidStub;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Context BaseContext => this;
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        internal void Create() => OnCreate(null);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public void Finish()
        {
            IsFinishing = true;
            if (Phone.CurrentActivity == this) Phone.CurrentActivity = null;
        }
    }

    public class Service : Context { }

    public static class Application
    {
        public static Context Context { get; } = new Context();
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728 }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }
        public PendingIntentFlags Flags { get; private set; }
        (int, Type, string) key;

        /// <summary>
        /// As on Android: while one is pending for the same request code and intent (extras aside), that one is
        /// handed back, with the new intent's extras only under UpdateCurrent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Android matches pending intents on action, data, type, component and categories.
            // This key holds only request code, component and action, so intents that differ only
            // in data or type share one PendingIntent here.
            var key = (requestCode, intent.Component, intent.Action);
            lock (Phone.PendingIntents)
            {
                if (!Phone.PendingIntents.TryGetValue(key, out var pending))
                    Phone.PendingIntents[key] = pending = new PendingIntent { Intent = intent, Flags = flags, key = key };
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                    pending.Intent = intent;
                return pending;
            }
        }

        /// <summary>Starts the activity it holds, as tapping its notification does; a OneShot one is then gone.</summary>
        public void Send()
        {
            if ((Flags & PendingIntentFlags.OneShot) != 0)
                lock (Phone.PendingIntents) Phone.PendingIntents.Remove(key);
            Phone.StartActivity(Intent);
        }
    }

    public class Notification
    {
        internal SystemNotification Content;

        public class Builder
        {
            readonly SystemNotification n = new SystemNotification();
            public Builder(Context context) { }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// Ignored here. On Android, auto-cancel removes the notification when it is tapped; in
            /// this stub it stays in Phone.Notifications after Send.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) { return this; }
            /// <summary>
            /// Ignored here: the sound is neither kept nor played, unlike Android's builder, which
            /// stores it on the notification.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) { return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Notification Build() => new Notification { Content = n };
        }
    }

    public class NotificationManager
    {
        public static NotificationManager FromContext(Context context) => new NotificationManager();
        public void Notify(int id, Notification notification)
        {
            lock (Phone.Notifications) Phone.Notifications[id] = notification.Content;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string LayoutInflaterService = "layout_inflater";

        public object GetSystemService(string name)
            => name == LayoutInflaterService ? new Android.Views.LayoutInflater() : null;

        public void StartActivity(Intent intent)
        {
            if (intent.Component != null) Phone.StartActivity(intent);
            else Phone.ShowSystemScreen(intent.Describe());
        }
    }

    [Flags]
    public enum ActivityFlags { NewTask = 268435456, ClearTop = 67108864 }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri data) { Action = action; Data = data; }
        public Intent(Context context, Type type) { Component = type; }

        public Type Component { get; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras => extras.Count == 0 ? null : new Bundle(extras);

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.Net.Uri value) { extras[name] = value; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser.extras["android.intent.extra.INTENT"] = target;
            chooser.extras["android.intent.extra.TITLE"] = title;
            return chooser;
        }

        internal string Describe()
        {
            if (extras.TryGetValue("android.intent.extra.INTENT", out var target))
                return "Share sheet: " + extras["android.intent.extra.TITLE"] + " " + ((Intent)target).Describe();
            var text = Action == ActionView ? "Browser: " + Data : Action + (Type != null ? " " + Type : "");
            foreach (var extra in extras) text += " " + extra.Value;
            return text;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values;
        public Bundle() { values = new Dictionary<string, object>(); }
        internal Bundle(Dictionary<string, object> values) { this.values = new Dictionary<string, object>(values); }
        public ICollection<string> KeySet() => values.Keys;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public override string ToString() => text;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string format, params object[] args) => Write("D", tag, format, args);
        public static int Info(string tag, string format, params object[] args) => Write("I", tag, format, args);
        static int Write(string level, string tag, string format, object[] args)
        {
            // Writes to standard error and returns 0, whereas Android's log calls write to logcat
            // and return the number of bytes written.
            Console.Error.WriteLine(level + "/" + tag + ": " + (args.Length > 0 ? string.Format(format, args) : format));
            return 0;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public class Toast
    {
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast();
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2 }
    public static class RingtoneManager
    {
        /// <summary>
        /// The same notification-sound URI comes back for every type; Android gives the ringtone
        /// setting's URI for Ringtone instead.
        /// </summary>
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Views
{
    public class View { }
    public class LayoutInflater { }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }
}

namespace Java.Lang
{
    public class Object { }
}
