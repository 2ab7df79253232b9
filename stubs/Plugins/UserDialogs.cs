// Stand-in for the Acr.UserDialogs package: the loading indicator, which the phone shows as text.
using System;
using AndroidStub;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        static UserDialogs instance;

        /// <summary>As on Android, the dialogs need the activity they show over: Init must come first.</summary>
        public static UserDialogs Instance =>
            instance ?? throw new InvalidOperationException("UserDialogs.Init(activity) has not been called");

        Android.App.Activity activity;

        public static void Init(Android.App.Activity activity)
        {
            instance = new UserDialogs { activity = activity ?? throw new ArgumentNullException(nameof(activity)) };
        }

        public void ShowLoading(string title = "Loading") => Phone.LoadingText = title ?? "";

        public void HideLoading() => Phone.LoadingText = null;
    }
}
