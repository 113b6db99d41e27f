/*
 * Builds a XAML-defined page and hides its navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class NotificationsPage : ContentPage
	{
		public NotificationsPage ()
		{
			InitializeComponent ();
			// Only affects display when this page is shown inside a NavigationPage.
			NavigationPage.SetHasNavigationBar (this, false);
		}
	}
}
