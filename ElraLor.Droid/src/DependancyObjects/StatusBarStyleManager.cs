/*
 * Gives shared code an Android status bar style service through the Xamarin.Forms dependency
 * registration below, so theme and visibility calls resolve to this class and leave the system bar
 * as it is.
 */
using ElraLor.Common.DependancyService;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(ElraLor.Droid.DependancyObjects.StatusBarStyleManager))]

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
