// Stand-in for the Rg.Plugins.Popup package: pages shown as popups on top of the current page.
using System;
using System.Threading.Tasks;
using AndroidStub;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        internal static bool Initialized;

        /// <summary>Sets popups up for the activity; they cannot be shown before.</summary>
        public static void Init(Android.Content.Context context, Android.OS.Bundle bundle)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            Initialized = true;
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown over the current page rather than in the navigation stack.</summary>
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>The popups shown, kept in AndroidStub.Phone.Popups (last is on top).</summary>
    public static class PopupNavigation
    {
        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (!Popup.Initialized) throw new InvalidOperationException("Popup.Init(context, bundle) has not been called");
            lock (Phone.Popups)
            {
                if (Phone.Popups.Contains(page)) throw new InvalidOperationException("The page is already shown as a popup");
                Phone.Popups.Add(page);
            }
            if (page.Parent == null) page.Parent = Application.Current; // so it finds the app's resources
            ((IPageController)page).SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>Closes the popup on top.</summary>
        public static Task PopAsync(bool animate = true)
        {
            Page page;
            lock (Phone.Popups)
            {
                if (Phone.Popups.Count == 0) return Task.FromException(new InvalidOperationException("No popup is shown"));
                page = Phone.Popups[Phone.Popups.Count - 1];
                Phone.Popups.RemoveAt(Phone.Popups.Count - 1);
            }
            ((IPageController)page).SendDisappearing();
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) =>
            PopupNavigation.PushAsync(page, animate);
    }
}
