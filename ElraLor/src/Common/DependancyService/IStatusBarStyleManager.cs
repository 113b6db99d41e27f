/*
 * Platform hook switching the status bar between light and dark themes and showing or hiding it.
 */
namespace ElraLor.Common.DependancyService
{
    public interface IStatusBarStyleManager
    {
        void SetLightTheme();
        void SetDarkTheme();
        void ShowStatusBar();
        void HideStatusBar();
    }
}
