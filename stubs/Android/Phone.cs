// Part of the Android stand-in: the device itself, which the phone program (stubs/Device) drives and shows.
// It runs the app's main thread and holds what the system shows over the app: permission prompts and
// dialogs, the loading text, popups, notifications and system screens (dialer, browser, share sheet).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidStub
{
    public class Dialog
    {
        public string Title, Message;
        public string[] Buttons;
        public Action<string> Answer;
    }

    public class SystemNotification
    {
        public int SmallIcon;
        public string Title, Text;
        public PendingIntent ContentIntent;
    }

    /// <summary>The app's main thread: a queue of work run one item at a time, with its own synchronization context.</summary>
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int busy;

        public MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;
        public bool Idle => queue.Count == 0 && Volatile.Read(ref busy) == 0;

        public override void Post(SendOrPostCallback d, object state) => Run(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Run(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }
        public override SynchronizationContext CreateCopy() => this;

        public void Run(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(action);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("main thread: " + e); Phone.Crash(); }
                finally { Interlocked.Decrement(ref busy); }
            }
        }
    }

    public static class Phone
    {
        public static string DataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "phone-data");
        public static bool LocationOn;
        public static double Latitude, Longitude;
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<string> SystemScreens = new List<string>();
        public static readonly List<Xamarin.Forms.Page> Popups = new List<Xamarin.Forms.Page>();
        public static readonly Dictionary<int, SystemNotification> Notifications = new Dictionary<int, SystemNotification>();
        public static readonly Dictionary<(int, Type, string), PendingIntent> PendingIntents = new Dictionary<(int, Type, string), PendingIntent>();
        public static string LoadingText;
        public static Activity CurrentActivity;
        public static MainThread MainThread = new MainThread();

        public static void ShowDialog(string title, string message, string[] buttons, Action<string> answer)
        {
            lock (Dialogs) Dialogs.Add(new Dialog { Title = title, Message = message, Buttons = buttons, Answer = answer });
        }

        /// <summary>As Android does when the app leaves an exception uncaught on its main thread: the app stops and the system says so.</summary>
        public static void Crash()
        {
            CurrentActivity = null;
            LoadingText = null;
            lock (Popups) Popups.Clear();
            lock (Dialogs) Dialogs.Clear();
            ShowDialog(null, "Rentatia has stopped", new[] { "Close app" }, _ => { });
        }

        /// <summary>Shows a system screen over the app (dialer, browser, share sheet) until back is pressed.</summary>
        public static void ShowSystemScreen(string text)
        {
            lock (SystemScreens) SystemScreens.Add(text);
        }

        /// <summary>As ActivityCompat.RequestPermissions: the system prompt, whose answer goes to the activity.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            ShowDialog(null, "Allow Rentatia to access this device's location?", new[] { "Allow", "Deny" }, answer =>
            {
                var results = new Permission[permissions.Length];
                for (int i = 0; i < permissions.Length; i++)
                {
                    if (answer == "Allow") Granted.Add(permissions[i]);
                    results[i] = answer == "Allow" ? Permission.Granted : Permission.Denied;
                }
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        /// <summary>As Android starts an activity: creates it on the main thread and runs its OnCreate.</summary>
        public static void StartActivity(Intent intent)
        {
            MainThread.Run(() =>
            {
                var activity = (Activity)System.Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                CurrentActivity = activity;
                activity.Create();
            });
        }
    }
}
