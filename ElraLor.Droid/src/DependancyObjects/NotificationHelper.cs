/*
 * Push registration and unregistration both request the Firebase instance ID asynchronously and
 * attach the same success listener. That listener ignores the result and deletes the instance ID
 * on a new background thread. Errors from starting the request are logged by the helper; errors
 * from the deletion are logged inside that thread.
 */
using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using System;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(ElraLor.Droid.DependancyObjects.NotificationHelper))]

namespace ElraLor.Droid.DependancyObjects
{
    public class NotificationHelper : INotificationHelper
    {
		public void RegisterForPushNotifications()
		{
			try
			{
                Firebase.Iid.FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(new FirebaseOnSuccessListener());
			}
			catch (Exception ex)
			{
                Logger.LogException(ex, nameof(RegisterForPushNotifications), typeof(NotificationHelper).ToString());
            }
		}

        public void UnregisterForPushNotifications()
        {
			try
			{
                Firebase.Iid.FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(new FirebaseOnSuccessListener());
            }
			catch (Exception ex)
			{
                Logger.LogException(ex, nameof(UnregisterForPushNotifications), typeof(NotificationHelper).ToString());
            }
        }

        public void UpdateNotificationCount(int number)
        {
            
        }
    }

    class FirebaseOnSuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
    {

		void Android.Gms.Tasks.IOnSuccessListener.OnSuccess(Java.Lang.Object result)
		{
			// Deletion runs on its own thread so the success callback returns at once. Its
			// exceptions can't reach any caller, so they are logged here.
			var thread = new Thread(() =>
			{
				try
				{
					var instanceId = Firebase.Iid.FirebaseInstanceId.Instance;
					instanceId.DeleteInstanceId();
				}
				catch (Exception ex)
				{
					Logger.LogException(ex, "IOnSuccessListener.OnSuccess", typeof(NotificationHelper).ToString());
				}

			});
			thread.Start();
		}
	}
}
