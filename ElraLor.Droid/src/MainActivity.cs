/*
 * Hosts the Xamarin.Forms app as its single portrait activity. OnCreate sets up crash logging,
 * initializes Forms and the third-party libraries, turns notification extras into a
 * NotificationReceivedMessage, loads App and creates the notification channel. A Bluetooth
 * pairing-request receiver is registered in OnResume and unregistered in OnPause, and a flag keeps
 * those two calls paired. Permission and activity results are forwarded to the libraries that use
 * them.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Mobile;
using FFImageLoading.Forms.Platform;
using Android.Gms.Common.Apis;
using Android.Util;
using Android.Content;
using Android.Support.V4.App;
using static Android.App.ActivityManager;
using ZXing.Net.Mobile.Forms.Android;
using FFImageLoading.Config;
using Rg.Plugins.Popup;
using Plugin.Permissions;
using Android.Runtime;
using ElraLor.Droid.BLE;
using Android.Bluetooth;
using System.Threading.Tasks;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using Microsoft.Identity.Client;

namespace ElraLor.Droid
{
    /// <summary>
    /// SingleTop reuses an instance already on top instead of creating another, and listing
    /// ScreenSize and Orientation keeps those changes from recreating the activity.
    /// </summary>
    [Activity(Label = "Brisaro Capa",
        Theme = "@style/MainTheme",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        LaunchMode = LaunchMode.SingleTop,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        public const string TAG = "MainActivity";
        /// <summary>
        /// Shared with MyFirebaseMessagingService, whose notifications are posted to the channel
        /// created under this ID.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        /// <summary>
        /// Used by MyFirebaseMessagingService as the request code of its PendingIntent, not as a
        /// notification ID.
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 100;

        private PairingRequestBroadcastReciever bleBroadcastReceiver = new PairingRequestBroadcastReciever();
        /// <summary>
        /// True between a RegisterReceiver in OnResume and the matching UnregisterReceiver in
        /// OnPause; Android throws when unregistering a receiver that is not registered.
        /// </summary>
        private bool IsReceiverRegistered;

        internal static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            // Layout resources are set before base.OnCreate, which uses them to inflate the tab
            // bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            Instance = this;

            // Managed AppDomain crashes, faulted tasks whose exceptions were never observed, and
            // exceptions raised through the Android runtime all go to LogUnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            Forms.Init(this, bundle);

            InitalizeExternalComponents(bundle);

            // Extras are present, for example, when the activity starts from a tapped
            // notification, whose intent MyFirebaseMessagingService fills with type and subtype.
            if (Intent.Extras != null)
            {
                try
                {
                    var messageType = Intent.GetStringExtra("type");
                    var messageSubType = Intent.GetStringExtra("subtype");

                    // Only a non-blank type sends the message, which carries none of the extras;
                    // it is sent before LoadApplication creates App.
                    if (!string.IsNullOrWhiteSpace(messageType))
                    {
                        MessagingCenter.Send(new NotificationReceivedMessage(), MessageCenterTypes.NotificationReceivedMessage);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "OnCreate", typeof(MainActivity).ToString());
                }
            }

            LoadApplication(new App(new AndroidPlatformInitializer()));

            try
            {
                CreateNotificationChannel();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnCreate", typeof(MainActivity).ToString());
            }

            // Stored on App after LoadApplication; sign-in results that come back through
            // OnActivityResult are handed to the authentication library.
            App.ParentActivityOrWindow = this;
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                IntentFilter pairingIntentFilter = new IntentFilter(BluetoothDevice.ActionPairingRequest);
                if (null != bleBroadcastReceiver && !this.IsReceiverRegistered)
                {
                    // Instance is this activity, set in OnCreate; the flag stops a second
                    // registration, and OnPause clears it only after unregistering.
                    Instance.RegisterReceiver(bleBroadcastReceiver, pairingIntentFilter);
                    this.IsReceiverRegistered = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnResume", typeof(MainActivity).ToString());
            }
        }

        protected override void OnPause()
        {
            try
            {
                base.OnPause();
                if (null != bleBroadcastReceiver && this.IsReceiverRegistered)
                {
                    Instance.UnregisterReceiver(bleBroadcastReceiver);
                    this.IsReceiverRegistered = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnPause", typeof(MainActivity).ToString());
            }
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // The wrapper message names the handler that caught the crash, and the original
            // exception is kept as InnerException.
            var exception = new Exception("CRASH RECORDING__AndroidEnvironment_UnhandledExceptionRaiser", e.Exception);

            LogUnhandledException(exception);
        }

        public override void OnBackPressed()
        {
            // The popup library gets the back press first, and base back handling is passed in as
            // its fallback action.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var channel = new NotificationChannel(CHANNEL_ID,
                                                  "Notifications",
                                                  NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Results go to both the permissions plugin and the ZXing handler, since either may
            // have made the request.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var exception = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);

            LogUnhandledException(exception);
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // The as cast gives null when the thrown object is not an Exception, so the wrapper
            // then has no inner exception.
            var exception = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);

            LogUnhandledException(exception);
        }

        /// <summary>
        /// Any exception from the logger is swallowed, so logging inside a crash handler cannot
        /// throw again.
        /// </summary>
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                ElraLor.Common.Utils.Logger.LogException(exception, "LogUnhandledException", typeof(MainActivity).ToString());
            }
            catch
            {
                // just suppress any error logging exceptions
            }
        }

        private void InitalizeExternalComponents(Bundle bundle)
        {
            MobileBarcodeScanner.Initialize(Application);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            Acr.UserDialogs.UserDialogs.Init(this);

            Popup.Init(this, bundle);
            CachedImageRenderer.Init(true);

            var ignore1 = typeof(FFImageLoading.Forms.Platform.CachedImageView);
            var ignore2 = typeof(FFImageLoading.Transformations.TransformationBase);

            // Every verbose logging switch is turned on before the image service is initialized
            // with this configuration.
            var config = new FFImageLoading.Config.Configuration();
            config.VerboseLogging = true;
            config.VerbosePerformanceLogging = true;
            config.VerboseMemoryCacheLogging = true;
            config.VerboseLoadingCancelledLogging = true;

            FFImageLoading.ImageService.Instance.Initialize(config);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // After base handling, the result goes to the authentication library so an interactive
            // sign-in started from this activity can finish.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }
    }

    /// <summary>
    /// Passed to App in OnCreate; RegisterTypes adds nothing to the container, so no
    /// Android-specific services are registered.
    /// </summary>
    public class AndroidPlatformInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry container)
        {
        }
    }
}
