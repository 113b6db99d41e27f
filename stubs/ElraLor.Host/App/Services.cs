// The phone's platform services that the app asks for through DependencyService, in the shape of the Android head's DependancyObjects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ElraLor.Common.Constants;
using ElraLor.Common.DependancyService;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ElraLor.Host
{
    // The phone's language and region: en-GB unless started with --culture.
    public sealed class Localize : ILocalize
    {
        public static CultureInfo Culture = new CultureInfo("en-GB");

        public CultureInfo GetCurrentCultureInfo() => Culture;

        // As on Android: only the calling thread's cultures.
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }
    }

    // No soft keyboard is drawn, so hiding it only leaves a line in the log.
    public sealed class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard() => Console.WriteLine("keyboard hidden");
    }

    // Records the status bar's style and visibility (nothing is drawn).
    public sealed class StatusBarStyleManager : IStatusBarStyleManager
    {
        public static string Theme = "light";
        public static bool Visible = true;

        public void SetLightTheme() => Theme = "light";

        public void SetDarkTheme() => Theme = "dark";

        public void ShowStatusBar() => Visible = true;

        public void HideStatusBar() => Visible = false;
    }

    // Whether the phone's location service is on (the "location on|off" command).
    public sealed class LocationService : ILocationService
    {
        public static bool On = true;

        public bool IsGlobalLocationServiceEnabled() => On;

        // As on Android: opens the location settings, which does not turn location on.
        public bool EnableLocationService()
        {
            Phone.Current.Screen.Notice("location settings open");
            return true;
        }
    }

    // Push as Firebase gives it on Android (MyFirebaseMessagingService, NotificationHelper): registering or unregistering
    // deletes the instance id, so a new handle reaches the app on a worker thread; the handle survives restarts. The app
    // icon's badge count shows on the screen.
    public sealed class NotificationHelper : INotificationHelper
    {
        public static int Count;
        static IDisposable badge, shown;
        static readonly string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Firebase.handle");

        public void RegisterForPushNotifications() => NewHandle();

        public void UnregisterForPushNotifications() => NewHandle();

        static void NewHandle() => Task.Run(() =>
        {
            var handle = Guid.NewGuid().ToString("N");
            File.WriteAllText(file, handle);
            Console.WriteLine("push handle " + handle);
            MessagingCenter.Send(new PushNotificationRegistrationMessage { PNSHandel = handle }, MessageCenterTypes.PushNotificationHandleReceivedMessage, handle);
        });

        /// <summary>The "push" command: Firebase delivers what the cloud sent to this phone's handle, each message as OnMessageReceived does.</summary>
        public static void Deliver() => Task.Run(async () =>
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                return;
            }
            using var client = new HttpClient();
            var handle = File.Exists(file) ? File.ReadAllText(file) : "none";
            foreach (var data in JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(await client.GetStringAsync(new Uri(PhoneNetwork.ServerUrl, "push/" + handle))))
            {
                // Shown as a heads-up for a few seconds; like Android's notification id 0, the newest replaces the one shown.
                shown?.Dispose();
                shown = Phone.Current.Screen.Show("(notification: " + data["title"] + ": " + data["body"] + ")", duration: TimeSpan.FromSeconds(5));
                MessagingCenter.Send(new NotificationReceivedMessage(), MessageCenterTypes.NotificationReceivedMessage);
            }
        });

        public void UpdateNotificationCount(int number)
        {
            Count = number;
            badge?.Dispose();
            badge = number > 0 ? Phone.Current.Screen.Show("(app badge: " + number + ")") : null;
        }
    }

    // Acr.UserDialogs on the text screen: loading text, alerts (tap to close) and toasts below the page.
    public sealed class ScreenDialogs : IUserDialogs
    {
        readonly Screen screen;

        public ScreenDialogs(Screen screen)
        {
            this.screen = screen;
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
            => new Progress { Title = title, Line = show ? screen.Show("(loading: " + title + ")") : null };

        public IDisposable Alert(string message, string title = null, string okText = null)
            => screen.Show("alert: " + (string.IsNullOrEmpty(title) ? "" : title + ": ") + message + " <" + (okText ?? "OK") + ">", alert: true);

        public IDisposable Toast(ToastConfig config) => screen.Show("(toast: " + config.Message + ")", duration: config.Duration);

        sealed class Progress : IProgressDialog
        {
            public IDisposable Line;

            public string Title { get; set; }

            public bool IsShowing => Line != null;

            public void Hide()
            {
                Line?.Dispose();
                Line = null;
            }

            public void Dispose() => Hide();
        }
    }
}
