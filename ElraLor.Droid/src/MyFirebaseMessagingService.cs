/*
 * Handles Firebase Cloud Messaging for the app. A new registration token is published through
 * MessagingCenter for shared code to pick up. A data message becomes a local notification whose
 * tap reopens MainActivity with type and subtype extras, and NotificationReceivedMessage is sent
 * at once so running pages can react.
 */
using Android.App;
using Android.Content;
using Android.Util;
using ElraLor.Common.Constants;
using Firebase.Iid;
using Firebase.Messaging;
using Xamarin.Forms;

namespace ElraLor.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        public override void OnNewToken(string p0)
        {
            try
            {
                base.OnNewToken(p0);

                Log.Debug(TAG, "Notification Message Body: " + p0);
                SendRegistrationToServer(p0);
            }
            catch (System.Exception ex)
            {
                Common.Utils.Logger.LogException(ex, "OnNewToken", typeof(MyFirebaseMessagingService).ToString());
            }
        }


        void SendRegistrationToServer(string token)
        {
            try
            {
                var message = new PushNotificationRegistrationMessage { PNSHandel = token };
                // The new message object is the sender and the token is also passed as the
                // argument, so a subscriber to PushNotificationHandleReceivedMessage must declare
                // a string argument type to receive it.
                MessagingCenter.Send(new PushNotificationRegistrationMessage { PNSHandel = token }, MessageCenterTypes.PushNotificationHandleReceivedMessage, token);
                Log.Debug(TAG, "Successful registration of ID " + token);
            }
            catch (System.Exception ex)
            {
                Common.Utils.Logger.LogException(ex, "SendRegistrationToServer", typeof(MyFirebaseMessagingService).ToString());
            }
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);

            try
            {
                // Only the data payload is read, and all four keys must be present: a missing key
                // throws, the exception is logged and no notification is shown.
                string title = message.Data["title"];
                string body = message.Data["body"];
                string type = message.Data["type"];
                string subtype = message.Data["subtype"];

                SendNotification(title, body, type, subtype);
            }
            catch (System.Exception ex)
            {
                Common.Utils.Logger.LogException(ex, "OnMessageReceived", typeof(MyFirebaseMessagingService).ToString());
            }
        }

        void SendNotification(string title, string body, string type, string subtype)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("type", type);
            intent.PutExtra("subtype", subtype);

            // The request code is always NOTIFICATION_ID, and UpdateCurrent overwrites the extras
            // of an earlier notification's pending intent, so a tap uses the latest type and
            // subtype; OneShot lets it fire once.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            var notificationBuilder = new Android.Support.V4.App.NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
              .SetSmallIcon(Resource.Drawable.ic_app_logo)
              .SetContentTitle(title)
              .SetContentText(body)
              .SetAutoCancel(true)
              .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);

            // The fixed ID 0 makes each notification replace the previous one instead of stacking.
            notificationManager.Notify(0, notificationBuilder.Build());

            MessagingCenter.Send(new NotificationReceivedMessage(), MessageCenterTypes.NotificationReceivedMessage);
        }
    }
}
