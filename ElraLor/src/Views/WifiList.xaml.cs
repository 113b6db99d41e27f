/*
 * Xamarin.Forms page that routes the hardware back button to its view model's BackCommand.
 */
using ElraLor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WifiList : ContentPage {
		
		public WifiList () {
			InitializeComponent ();
		}
		
		protected override bool OnBackButtonPressed() {
			if(BindingContext is WifiListViewModel vm) {
				vm.BackCommand.Execute(null);
			}
			// Returning true blocks the default pop, even when the binding context isn't that view
			// model.
			return true;
		}
	}
}
