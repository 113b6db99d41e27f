/*
 * Launcher activity that sets the Forms tab and toolbar layouts, then starts MainActivity;
 * NoHistory drops it from the back stack, so Back from MainActivity does not return here.
 */
namespace ElraLor.Droid
{
	[global::Android.App.ActivityAttribute (Label = "Brisaro Capa", MainLauncher = true, Icon = "@drawable/ic_launcher", Theme = "@style/Theme.Splash", NoHistory = true, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges=global::Android.Content.PM.ConfigChanges.Orientation  | global::Android.Content.PM.ConfigChanges.ScreenSize)]
	public class SplashScreenActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		protected override void OnCreate (global::Android.OS.Bundle savedInstanceState)
		{
			// Set before base.OnCreate, which uses these layouts when it builds the Forms frame.
			TabLayoutResource = ElraLor.Droid.Resource.Layout.Tabbar;
			ToolbarResource = ElraLor.Droid.Resource.Layout.Toolbar;

			base.OnCreate (savedInstanceState);
			StartActivity (typeof(MainActivity));
		}
	}
}
