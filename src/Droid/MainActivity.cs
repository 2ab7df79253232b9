/*
 * Android activity that hosts the Xamarin.Forms app. OnCreate sets the toolbar layout, runs the
 * base setup and stores itself in a static field exposed as CurrentActivity. It then initializes
 * the popup, Forms, carousel, dialog, maps and image-circle libraries, installs an
 * ExternalShareService, and loads App with a flag that is true when the launching Intent carried
 * extras. Finally it logs every extra under the "FCM" tag and checks Google Play Services.
 * Permission results are forwarded to Plugin.Permissions.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Rg.Plugins.Popup;
using Plugin.Permissions;
using Android.Util;
using Android.Gms.Common;
using Android.Content;

namespace Rentatia.Droid
{

    /// <summary>
    /// Screen-size and orientation changes are declared as handled, so they do not recreate the
    /// activity; the screen is locked to portrait, and this activity is not the launcher entry.
    /// </summary>
    [Activity(Theme = "@style/MyTheme", 
              MainLauncher = false, 
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, 
              ScreenOrientation = ScreenOrientation.Portrait)]

    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate, so CurrentActivity is null until the first OnCreate and afterwards
        /// refers to the most recently created instance.
        /// </summary>
        private static MainActivity instance;
        public static MainActivity CurrentActivity
        {
            get
            {
                return instance;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            // ToolbarResource has to be set before base.OnCreate for FormsAppCompatActivity to use
            // it.
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            instance = this;
            Popup.Init(this, bundle);
            // All of these initializations run before LoadApplication, which constructs and shows
            // the Forms App.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();
            Acr.UserDialogs.UserDialogs.Init(this);
            Xamarin.FormsMaps.Init(this, bundle);
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();
            App.ExternalShareService = new ExternalShareService(this);
            // App gets true whenever any extras are present, whatever keys they hold.
            if (Intent.Extras != null)
            {
                LoadApplication(new App(true));
            }
            else
            {
                LoadApplication(new App(false));
            }
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    // GetString gives null for values that are not strings, so those keys are
                    // logged without a value.
                    var value = Intent.Extras.GetString(key);
                    Log.Debug("FCM", "Key: {0} Value: {1}", key, value);
                }
            }
            IsPlayServicesAvailable();
           
        }
        /// <summary>
        /// Returns true only when the check reports Success. A user-resolvable error is just logged
        /// and the activity stays open; any other error closes the activity with Finish.
        /// </summary>
        bool IsPlayServicesAvailable()
        { 
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Log.Info("FCM", GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {


                    Log.Info("FCM", "This device is not supported");
                    Finish();
                }
                return false;
            }
            else
            {
                Log.Info("FCM", "Google Play Services is available.");
                return true;
            }
        }

        /// <summary>
        /// Marking the exception handled keeps it from ending the app; a toast is then built from
        /// its message.
        /// </summary>
        void HandleAndroidException(object sender, RaiseThrowableEventArgs e)
        {
            e.Handled = true;
            Toast.MakeText(BaseContext, e.Exception.Message, ToastLength.Long);
        }

        /// <summary>
        /// Hands the result to Plugin.Permissions so its pending permission requests can complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.
                OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

       
    }
}
