/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
namespace ElraLor.Views
{
	using ElraLor.Common.Behaviors;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOwnershipPage : ContentPage
    {
		public TransferOwnershipPage ()
		{
			// Builds the XAML controls; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
