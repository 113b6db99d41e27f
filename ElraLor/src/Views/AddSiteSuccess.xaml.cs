/*
 * Shows a page without a navigation bar, warms the image cache with one compiled resource, and
 * stops the back button from leaving.
 */
using System;
using ElraLor.Common.Utils;
using FFImageLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddSiteSuccess
    {
		public AddSiteSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

			try
			{
				FFImageLoading.ImageService.Instance?.LoadCompiledResource("bg_solid")?.Preload();
			}
			catch (Exception ex)
			{
				// A failed preload is only logged, so the page still opens.
				Common.Utils.Logger.LogException(ex, "Error preloading images", typeof(AddSiteSuccess).ToString(), "");
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the press handled, so the page stays.
			return true;
		}
	}
}
