using Android.App;
using Firebase.Messaging;
using Android.Util;
using Android.Content;
using Android.Media;
using System.Collections.Generic;

namespace FCMClient
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "FCM";
        
        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "OnMessageReceived");
            // A data-only message has no notification part; it is still shown, without title and
            // body, so its data reaches MainActivity.
            SendNotification(message.GetNotification()?.Title, message.GetNotification()?.Body,message.Data);
        }

        // Every data entry is copied onto the launch intent as a string extra, so MainActivity can
        // read the message payload.
        public void SendNotification(string title, string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(Rentatia.Droid.MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            // Keys are read one by one from data; an empty dictionary adds no extras.
            foreach (string key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }
           
            // Request code 0 and OneShot: the intent can be sent only once, and every notification
            // shares this request code, so UpdateCurrent gives a pending one this message's extras.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, 
                PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            var notificationBuilder = new Notification.Builder(this)
                .SetSmallIcon(Resource.Drawable.flag)
                .SetContentTitle(title)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetSound(defaultSoundUri)
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);
            // Id 0 is always used, so a new message replaces the one already showing instead of
            // adding another.
            notificationManager.Notify(0, notificationBuilder.Build());
        }
    }
}
