// The phone: a stand-in Android device. It reads typed commands, one a line, does the host's part (starts
// activities and services, runs the app's main thread, creates renderers, sends Appearing and Disappearing),
// and shows the screen as text, each thing that can be touched numbered.
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using AndroidStub;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xamarin.RangeSlider.Forms;

namespace PhoneStub
{
    public class Handset
    {
        const string LocationPermission = "android.permission.ACCESS_FINE_LOCATION";
        readonly List<Action<string>> touchables = new List<Action<string>>();
        readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        Page shownPage;
        static int httpInFlight;
        static DateTime lastResponse;
        static readonly object listenerLock = new object();
        static bool listening;

        public Handset(string dataDir)
        {
            Phone.DataDir = dataDir;
            System.IO.Directory.CreateDirectory(dataDir);
            Phone.Granted.Clear();
            lock (Phone.Dialogs) Phone.Dialogs.Clear();
            lock (Phone.SystemScreens) Phone.SystemScreens.Clear();
            lock (Phone.Popups) Phone.Popups.Clear();
            lock (Phone.Notifications) Phone.Notifications.Clear();
            lock (Phone.PendingIntents) Phone.PendingIntents.Clear();
            Phone.LoadingText = null;
            Phone.CurrentActivity = null;
            Phone.LocationOn = false;
            lock (listenerLock)
            {
                if (!listening) new HttpRequests();
                listening = true;
            }
        }

        /// <summary>Counts the app's requests from their start until their whole reply is read, just before the app gets it.</summary>
        sealed class HttpRequests : EventListener
        {
            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart") Interlocked.Increment(ref httpInFlight);
                else if (e.EventName == "RequestStop") { lastResponse = DateTime.UtcNow; Interlocked.Decrement(ref httpInFlight); }
            }
        }

        /// <summary>Runs one command, lets the app settle and returns what the command prints.</summary>
        public string Run(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0];
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            string output = "";
            switch (verb)
            {
                case "": return "";
                case "gps":
                    if (rest == "off") Phone.LocationOn = false;
                    else
                    {
                        var ll = rest.Split(' ');
                        Phone.Latitude = double.Parse(ll[0], CultureInfo.InvariantCulture);
                        Phone.Longitude = double.Parse(ll[1], CultureInfo.InvariantCulture);
                        Phone.LocationOn = true;
                    }
                    break;
                case "grant":
                    if (rest == "location") Phone.Granted.Add(LocationPermission);
                    break;
                case "start":
                    var type = FindType(rest);
                    if (type == null) return "no such activity: " + rest;
                    Phone.StartActivity(new Intent(Phone.CurrentActivity, type));
                    break;
                case "screen":
                    Settle();
                    return Screen();
                case "tap":
                case "select":
                case "toggle":
                case "swipe":
                case "marker":
                case "slide":
                case "type":
                case "enter":
                    var args = rest.Split(new[] { ' ' }, 2);
                    if (!int.TryParse(args[0], out var n) || n < 1 || n > touchables.Count) return "no such thing: " + args[0];
                    var act = touchables[n - 1];
                    OnMain(() => act(verb + " " + (args.Length > 1 ? args[1] : "")));
                    break;
                case "answer":
                    Dialog dialog;
                    lock (Phone.Dialogs) dialog = Phone.Dialogs.LastOrDefault();
                    if (dialog == null || !dialog.Buttons.Contains(rest)) return "no dialog with " + rest;
                    lock (Phone.Dialogs) Phone.Dialogs.Remove(dialog);
                    OnMain(() => dialog.Answer(rest));
                    break;
                case "back":
                    Back();
                    break;
                case "token":
                    Firebase.Iid.FirebaseInstanceId.Instance.Token = rest;
                    var iid = ServiceOf<Firebase.Iid.FirebaseInstanceIdService>();
                    OnMain(() => iid.OnTokenRefresh());
                    break;
                case "push":
                    var fields = rest.Split('|');
                    var data = fields.Skip(2).Where(f => f.Contains("=")).ToDictionary(f => f.Split('=')[0], f => f.Substring(f.IndexOf('=') + 1));
                    var message = new Firebase.Messaging.RemoteMessage(
                        new Firebase.Messaging.RemoteMessage.Notification { Title = fields[0], Body = fields.Length > 1 ? fields[1] : "" }, data);
                    var fcm = ServiceOf<Firebase.Messaging.FirebaseMessagingService>();
                    OnMain(() => fcm.OnMessageReceived(message));
                    break;
                case "open":
                    SystemNotification newest;
                    lock (Phone.Notifications)
                    {
                        var last = Phone.Notifications.LastOrDefault();
                        newest = last.Value;
                        if (newest != null) Phone.Notifications.Remove(last.Key);
                    }
                    if (newest == null) return "no notification";
                    newest.ContentIntent?.Send();
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    return "";
                default:
                    return "unknown command: " + verb;
            }
            Settle();
            return output;
        }

        /// <summary>
        /// Each call creates a new instance of the first concrete subclass found, and no OnCreate
        /// is called. Android creates a service once, calls its OnCreate, and reuses that instance
        /// while the service runs.
        /// </summary>
        static T ServiceOf<T>() where T : Android.App.Service
        {
            // Android starts the app's process for a service too, before any activity has run.
            try { System.Reflection.Assembly.Load("Rentatia.Droid"); } catch { }
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                .First(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
            // The service is created with its parameterless constructor and gets no Android
            // context.
            return (T)Activator.CreateInstance(type);
        }

        static Type FindType(string name)
        {
            try { System.Reflection.Assembly.Load("Rentatia.Droid"); } catch { }
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }

        static IEnumerable<Type> SafeTypes(System.Reflection.Assembly a)
        {
            try { return a.GetTypes(); } catch { return Enumerable.Empty<Type>(); }
        }

        static void OnMain(Action action) => Phone.MainThread.Send(_ => action(), null);

        void Back()
        {
            lock (Phone.SystemScreens)
                if (Phone.SystemScreens.Count > 0) { Phone.SystemScreens.RemoveAt(Phone.SystemScreens.Count - 1); return; }
            Dialog dialog;
            lock (Phone.Dialogs) dialog = Phone.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                lock (Phone.Dialogs) Phone.Dialogs.Remove(dialog);
                // Back on an open dialog answers it as if its last button had been pressed. On
                // Android, back cancels a cancelable AlertDialog without clicking any of its
                // buttons.
                OnMain(() => dialog.Answer(dialog.Buttons.Last()));
                return;
            }
            Page popup;
            lock (Phone.Popups) popup = Phone.Popups.LastOrDefault();
            if (popup != null)
            {
                OnMain(() => { lock (Phone.Popups) Phone.Popups.Remove(popup); popup.SendDisappearing(); });
                return;
            }
            OnMain(() =>
            {
                var main = Application.Current?.MainPage;
                if (main == null) return;
                if (main.Navigation.ModalStack.Count > 0) { main.Navigation.PopModalAsync(); return; }
                if (!main.SendBackButtonPressed()) Phone.CurrentActivity?.Finish();
            });
        }

        /// <summary>Waits until the main thread is idle and no request is in flight, then shows the page that is on top.</summary>
        public void Settle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            for (int pass = 0; pass < 2; pass++)
            {
                int quiet = 0;
                while (quiet < 15 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                    // A reply's continuation reaches the main thread a little after the reply itself,
                    // and work queued for the thread pool may still post to the main thread.
                    quiet = Phone.MainThread.Idle && Volatile.Read(ref httpInFlight) == 0 && ThreadPool.PendingWorkItemCount == 0
                        && DateTime.UtcNow - lastResponse > TimeSpan.FromMilliseconds(500) ? quiet + 1 : 0;
                }
                OnMain(ShowTopPage);
            }
        }

        /// <summary>Sends Appearing and Disappearing as the page on top changes, and creates the renderers it needs.</summary>
        void ShowTopPage()
        {
            var top = TopPage();
            if (top != shownPage)
            {
                shownPage?.SendDisappearing();
                shownPage = top;
                // As Android's platform marks a page it shows; Forms holds back its alerts until then.
                if (top != null) top.IsPlatformEnabled = true;
                top?.SendAppearing();
            }
            if (top != null && Phone.CurrentActivity != null) CreateRenderers(top);
            lock (Phone.Popups) foreach (var p in Phone.Popups.ToList()) CreateRenderers(p);
        }

        static Page TopPage()
        {
            if (Phone.CurrentActivity == null) return null;
            Page page = Application.Current?.MainPage;
            if (page == null) return null;
            if (page.Navigation.ModalStack.Count > 0) page = page.Navigation.ModalStack.Last();
            while (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
            return page;
        }

        void CreateRenderers(Element element)
        {
            if (element is VisualElement ve && !renderers.TryGetValue(ve, out _))
            {
                var type = Registrar.Registered.GetHandlerType(ve.GetType());
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, (Context)Phone.CurrentActivity);
                    renderers.Add(ve, renderer);
                    renderer.SetElement(ve);
                    // The renderer is laid out to a fixed 1080 by 900 area, whatever the page or
                    // screen. Android instead lays each renderer out at the size its parent
                    // measures for it.
                    renderer.Layout(0, 0, 1080, 900);
                }
            }
            foreach (var child in Children(element)) CreateRenderers(child);
        }

        static IEnumerable<Element> Children(Element element)
        {
            if (element is VisualElement v && !v.IsVisible) return Enumerable.Empty<Element>();
            return ((IElementController)element).LogicalChildren.ToList();
        }

        // ---- the screen ----

        string Screen()
        {
            var sb = new StringBuilder();
            touchables.Clear();
            OnMain(() =>
            {
                var top = TopPage();
                if (top == null) sb.AppendLine("(home screen)");
                else
                {
                    sb.AppendLine("== " + top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? "" : ": " + top.Title));
                    Describe(top, sb, 1);
                }
                lock (Phone.Popups) foreach (var p in Phone.Popups.ToList()) { sb.AppendLine("== popup " + p.GetType().Name); Describe(p, sb, 1); }
                if (Phone.LoadingText != null) sb.AppendLine("(loading) " + Phone.LoadingText);
                lock (Phone.Dialogs) foreach (var d in Phone.Dialogs)
                        sb.AppendLine("== dialog: " + d.Title + (d.Message != null ? " | " + d.Message : "") + " [" + string.Join("] [", d.Buttons) + "]");
                lock (Phone.SystemScreens) foreach (var s in Phone.SystemScreens) sb.AppendLine("== system: " + s);
                lock (Phone.Notifications) foreach (var n in Phone.Notifications.Values)
                        sb.AppendLine("== notification: " + n.Title + " | " + n.Text + " (icon " + ResourceName(n.SmallIcon) + ")");
            });
            return sb.ToString().TrimEnd();
        }

        int Touchable(Action<string> action)
        {
            touchables.Add(action);
            return touchables.Count;
        }

        void Line(StringBuilder sb, int depth, string text) => sb.Append(' ', depth * 2).AppendLine(text);

        void Describe(Element element, StringBuilder sb, int depth)
        {
            if (element is VisualElement ve && !ve.IsVisible) return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                Line(sb, depth, "[" + Touchable(_ => taps.ForEach(t => t.SendTapped(view))) + "] tap:");
                depth++;
            }
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text)) Line(sb, depth, text);
                    return;
                case Image image:
                    if (image.Source != null) Line(sb, depth, "<image " + SourceName(image.Source) + ">");
                    return;
                case ImageButton imageButton:
                    Line(sb, depth, "[" + Touchable(_ => imageButton.SendClicked()) + "] <image button " + SourceName(imageButton.Source) + ">");
                    return;
                case Button button:
                    Line(sb, depth, "[" + Touchable(_ => button.SendClicked()) + "] <button " + button.Text + ">");
                    return;
                case Entry entry:
                    Line(sb, depth, "[" + Touchable(c => { if (c.StartsWith("type ")) entry.Text = c.Substring(5); else entry.SendCompleted(); })
                        + "] <entry " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.Text) + ">");
                    return;
                case SearchBar search:
                    Line(sb, depth, "[" + Touchable(c => { if (c.StartsWith("type ")) search.Text = c.Substring(5); else search.OnSearchButtonPressed(); })
                        + "] <search " + (string.IsNullOrEmpty(search.Text) ? "(" + search.Placeholder + ")" : search.Text) + ">");
                    return;
                case Xamarin.Forms.Switch sw:
                    Line(sb, depth, "[" + Touchable(_ => sw.IsToggled = !sw.IsToggled) + "] <switch " + (sw.IsToggled ? "on" : "off") + ">");
                    return;
                case RangeSlider slider:
                    Line(sb, depth, "[" + Touchable(c =>
                    {
                        var v = c.Split(' ');
                        slider.Slide(float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
                    }) + "] <slider " + SliderText(slider) + ">");
                    return;
                case CarouselViewControl carousel:
                    DescribeCarousel(carousel, sb, depth);
                    return;
                case ListView list:
                    DescribeList(list, sb, depth);
                    return;
                case Xamarin.Forms.Maps.Map map:
                    DescribeMap(map, sb, depth);
                    return;
            }
            foreach (var child in Children(element)) Describe(child, sb, depth);
        }

        static string SliderText(RangeSlider s)
        {
            string Format(Xamarin.RangeSlider.Common.Thumb thumb, float value)
                => s.FormatLabel != null ? s.FormatLabel(thumb, value) : value.ToString(CultureInfo.InvariantCulture);
            var lower = s.MinThumbHidden ? "" : Format(Xamarin.RangeSlider.Common.Thumb.Lower, s.LowerValue) + " .. ";
            var upper = s.MaxThumbHidden ? "" : Format(Xamarin.RangeSlider.Common.Thumb.Upper, s.UpperValue);
            return lower + upper;
        }

        void DescribeCarousel(CarouselViewControl carousel, StringBuilder sb, int depth)
        {
            var items = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Line(sb, depth, "[" + Touchable(c => carousel.Position = int.Parse(c.Split(' ')[1])) + "] <carousel " + (carousel.Position + 1) + "/" + items.Count + ">");
            if (carousel.Position < 0 || carousel.Position >= items.Count || carousel.ItemTemplate == null) return;
            var content = carousel.ItemTemplate.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View;
            if (view == null) return;
            view.BindingContext = items[carousel.Position];
            Describe(view, sb, depth + 1);
        }

        void DescribeList(ListView list, StringBuilder sb, int depth)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < templated.Count; i++)
            {
                var cell = templated[i];
                int index = i;
                Line(sb, depth, "[" + Touchable(_ => list.NotifyRowTapped(index, cell)) + "] row:");
                if (cell is ViewCell viewCell && viewCell.View != null) Describe(viewCell.View, sb, depth + 1);
                else if (cell is TextCell textCell) Line(sb, depth + 1, textCell.Text + (textCell.Detail != null ? " | " + textCell.Detail : ""));
            }
        }

        void DescribeMap(Xamarin.Forms.Maps.Map map, StringBuilder sb, int depth)
        {
            Line(sb, depth, "<map>");
            GoogleMap google = null;
            if (renderers.TryGetValue(map, out var renderer) && renderer is Xamarin.Forms.Maps.Android.MapRenderer mapRenderer) google = mapRenderer.GoogleMap;
            if (google == null) return;
            foreach (var marker in google.Markers.ToList())
                Line(sb, depth + 1, "[" + Touchable(_ => google.ClickMarker(marker)) + "] marker " + marker.Title
                    + " (" + (marker.Icon == null ? "default" : ResourceName(marker.Icon.ResourceId)) + ")");
        }

        static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                default: return source?.GetType().Name;
            }
        }

        static string ResourceName(int id)
        {
            var resource = FindType("Resource+Drawable");
            var field = resource?.GetFields().FirstOrDefault(f => f.IsLiteral || f.IsStatic ? Equals(f.GetValue(null), id) : false);
            return field?.Name ?? id.ToString();
        }
    }
}
