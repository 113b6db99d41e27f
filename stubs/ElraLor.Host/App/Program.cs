// The stand-in phone's start, in the order of the Android head's MainActivity.OnCreate: platform, libraries, then new App(...), started.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ElraLor.Common.DependancyService;
using FFImageLoading;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism;
using Prism.Ioc;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.Host
{
    public static class Program
    {
        /// <summary>Arguments: --offline starts the phone without network; --culture NAME sets its language (en-GB).</summary>
        public static void Main(string[] args)
        {
            var phone = new Phone();
            var culture = Array.IndexOf(args, "--culture");
            Localize.Culture = new CultureInfo(culture >= 0 && culture + 1 < args.Length ? args[culture + 1] : "en-GB");
            phone.Loop.Invoke(() => Setup(phone, args.Contains("--offline")));
            phone.Run(() =>
            {
                var app = new App(new PhonePlatformInitializer());
                // The phone's setting points the app at the stand-in cloud.
                app.Container.Resolve<ElraLor.Configuration.IConfiguration>().ApiBaseUrl = PhoneNetwork.ServerUrl.ToString().TrimEnd('/');
                Xamarin.Forms.Application.Current = app;
                app.SendStart();
            });
            Environment.Exit(0);
        }

        // What Forms.Init and InitalizeExternalComponents give the app on Android, and the phone's own settings as commands.
        static void Setup(Phone phone, bool offline)
        {
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<ITimezone, Droid.DependancyObjects.Timezone>();
            DependencyService.Register<IKeyboardHelper, KeyboardHelper>();
            DependencyService.Register<IStatusBarStyleManager, StatusBarStyleManager>();
            DependencyService.Register<ILocationService, LocationService>();
            DependencyService.Register<INotificationHelper, NotificationHelper>();
            PhoneBluetooth.Setup(phone);

            // The phone's browser and network for the B2C sign-in pages: a page's question stays on
            // the screen until "answer TEXT" (or "close", which closes the browser).
            TaskCompletionSource<string> answer = null;
            DependencyService.RegisterSingleton<ICustomWebUi>(new PhoneBrowser(async question =>
            {
                answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                using (phone.Screen.Show("browser: " + question + " (answer TEXT | close)", alert: true))
                {
                    return await answer.Task;
                }
            }));
            DependencyService.RegisterSingleton<IMsalHttpClientFactory>(new PhoneNetwork());
            // Android's MSAL keeps its token cache on the phone; here it is a file in the phone's data.
            var tokenCacheFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ElraLor.Host.msal");
            // The file is read once: after that MSAL's own copy is the current one, and each change is written.
            var tokenCacheRead = false;
            DependencyService.RegisterSingleton<TokenCacheCallback>(access =>
            {
                if (access.HasStateChanged)
                    System.IO.File.WriteAllBytes(tokenCacheFile, access.TokenCache.SerializeMsalV3());
                else if (!tokenCacheRead && System.IO.File.Exists(tokenCacheFile))
                    access.TokenCache.DeserializeMsalV3(System.IO.File.ReadAllBytes(tokenCacheFile));
                tokenCacheRead = true;
            });
            phone.Commands["answer"] = text => (answer ?? throw new PhoneException("the browser asks nothing")).TrySetResult(text);
            phone.Commands["close"] = _ => answer?.TrySetResult(null);

            UserDialogs.Instance = new ScreenDialogs(phone.Screen);
            ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration { VerboseLogging = true });
            Screen.Popups = () => PopupNavigation.Instance.PopupStack.ToList();
            Screen.LicenseNotice = () => Syncfusion.Licensing.SyncfusionLicenseProvider.LicenseNotice;
            Screen.PopupBack = pageBack => Rg.Plugins.Popup.Popup.SendBackPressed(pageBack);
            Screen.TapBackground = page => ((PopupPage)page).SendBackgroundClick();
            Screen.TabMark = (tabs, index) => tabs is Controls.BottomTabbedPage bottom && bottom.HasUnreadNotifications && bottom.TabIndexForNotificationIcon == index ? " (new)" : "";

            var denied = new HashSet<Permission>();
            var permissions = PermissionsImplementation.Current;
            permissions.Ask = permission => Task.FromResult(denied.Contains(permission) ? PermissionStatus.Denied : PermissionStatus.Granted);
            permissions.SettingsOpened += () => phone.Screen.Notice("the app's settings open");
            phone.Commands["deny"] = name =>
            {
                denied.Add(Permission(name));
                permissions.SetStatus(Permission(name), PermissionStatus.Denied);
            };
            phone.Commands["grant"] = name =>
            {
                denied.Remove(Permission(name));
                permissions.SetStatus(Permission(name), PermissionStatus.Granted);
            };
            phone.Commands["scan"] = file => Camera.Show(file);
            phone.Commands["location"] = state => LocationService.On = state == "on" || (state == "off" ? false : throw new PhoneException("location on|off"));
            // position LAT LON | none: the fix the phone's location service gives (none until set).
            phone.Commands["position"] = place => Geolocation.DeviceLocation = place == "none" ? null
                : place.Split(' ') is var at && at.Length == 2 && double.TryParse(at[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                    && double.TryParse(at[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude) ? new Location(latitude, longitude) : throw new PhoneException("position LAT LON | none");

            IDisposable offlineLine = null;
            Action<bool> network = on =>
            {
                offlineLine?.Dispose();
                offlineLine = on ? null : phone.Screen.Show("(phone offline)");
                Connectivity.SetNetworkAccess(on ? NetworkAccess.Internet : NetworkAccess.None);
            };
            network(!offline);
            phone.Commands["offline"] = _ => network(false);
            phone.Commands["online"] = _ => network(true);
            phone.Commands["sleep"] = _ => Xamarin.Forms.Application.Current.SendSleep();
            phone.Commands["resume"] = _ => Xamarin.Forms.Application.Current.SendResume();
            // push: Firebase delivers now what the cloud has sent to this phone's push handle.
            phone.Commands["push"] = _ => NotificationHelper.Deliver();
        }

        static Permission Permission(string name) => Enum.TryParse<Permission>(name, true, out var permission) ? permission : throw new PhoneException("deny|grant camera|location");

        // Like Android's AndroidPlatformInitializer: the platform adds no types to the container.
        sealed class PhonePlatformInitializer : IPlatformInitializer
        {
            public void RegisterTypes(IContainerRegistry containerRegistry)
            {
            }
        }
    }
}
