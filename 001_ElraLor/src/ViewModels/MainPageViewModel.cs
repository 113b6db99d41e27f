using Prism.Navigation;

namespace ElraLor.ViewModels
{
	/// <summary>
	/// Holds no state of its own; all navigation behaviour comes from the base view model.
	/// </summary>
	public class MainPageViewModel : BaseViewModel
	{
		public MainPageViewModel(INavigationService navigationService)
			: base(navigationService)
		{

		}
	}
}
