// Part of the Android stand-in: Xamarin.Forms on Android (Forms.Init, FormsAppCompatActivity and the platform
// services that run Forms on the phone's main thread), with the members the head calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using AndroidStub;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>What the phone calls on a renderer registered with ExportRenderer.</summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
        void Layout(int l, int t, int r, int b);
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        /// <summary>Shows the app and shows its alerts and action sheets as the phone's dialogs.</summary>
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Phone.MainThread, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Phone.MainThread, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Phone.MainThread, Page.AlertSignalName, (page, a) =>
                Phone.ShowDialog(a.Title, a.Message, a.Accept == null ? new[] { a.Cancel } : new[] { a.Accept, a.Cancel },
                    answer => a.SetResult(a.Accept != null && answer == a.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Phone.MainThread, Page.ActionSheetSignalName, (page, a) =>
                Phone.ShowDialog(a.Title, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(),
                    answer => a.SetResult(answer)));
            application.SendStart();
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed screen of 1080x1920 pixels at scale 3 (360x640 units); on a device these come
        /// from its display metrics and change with rotation.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Phone.MainThread.IsCurrent;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, whereas Forms on Android reads night mode from the current
        /// configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.MainThread.Run(action);
        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        /// <summary>
        /// Nothing is measured: width is the constraint capped at 100 and height is always 20, so a
        /// 300-wide constraint gives 100x20. Android measures the native view instead.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Min(widthConstraint, 100), 20));

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return await client.GetStreamAsync(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
        public void OpenUriAction(Uri uri) => Phone.ShowSystemScreen("Browser: " + uri);
        public void QuitApplication() => Phone.CurrentActivity?.Finish();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.MainThread.Run(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }
    }

    /// <summary>The app's own storage (Forms caches images there): a folder in the app's data folder.</summary>
    class AppStore : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Phone.DataDir, "files", path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class PhoneTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() => timer = new Timer(_ => Phone.MainThread.Run(() => SendSignals()), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }
}
