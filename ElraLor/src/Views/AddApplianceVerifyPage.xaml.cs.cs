/*
 * Shows a page without a navigation bar and sends hardware back presses to the bound view model's
 * back command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraLor.ViewModels;

namespace ElraLor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddApplianceVerifyPage : ContentPage
	{
		public AddApplianceVerifyPage()
		{
			InitializeComponent();   
			NavigationPage.SetHasNavigationBar(this, false); 
		}

		protected override bool OnBackButtonPressed()
		{
			if(BindingContext is AddApplianceVerifyPageViewModel vm)
            {
				vm.BackCommand.Execute(null);
            }

			// Returning true consumes the press, so the page never pops itself, even when no
			// matching view model is bound.
			return true;
		}
	}
}
