using ElraLor.Common.DependancyService;
using Xamarin.Forms;

namespace ElraLor.Droid.DependancyObjects
{
    /// <summary>
    /// All members do nothing on Android.
    /// </summary>
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
		public void SetDarkTheme()
        {
            
		}

		public void SetLightTheme()
        {
            
		}

        public void HideStatusBar()
        {
        }

        public void ShowStatusBar()
        {
        }
    }
}
