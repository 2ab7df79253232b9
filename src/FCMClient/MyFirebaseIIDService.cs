/*
 * Android service that runs when Firebase refreshes the instance-ID token: it reads the new token,
 * writes it to the debug log, and passes it to Rentatia.App.SaveToken without waiting for the save
 * to finish.
 */
using Android.App;
using Firebase.Iid;
using Android.Util;
using System;

namespace FCMClient
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "FCM";
        public override void OnTokenRefresh()
        {
           var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        private async void SendRegistrationToServer(string token)
        {
            await  Rentatia.App.SaveToken(token);
        }
    }
}
