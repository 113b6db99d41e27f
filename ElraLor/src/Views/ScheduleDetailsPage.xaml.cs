/*
 * Shows a list of periods whose item template is built in code, hides the navigation bar, and
 * passes the hardware back button to the view model's BackCommand instead of the default page pop.
 */
using Xamarin.Forms;
using Prism.Navigation;
using Xamarin.Forms.Xaml;
using ElraLor.ViewModels;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleDetailsPage : ContentPage, INavigationAware
    {
        public ScheduleDetailsPage()
        {
            InitializeComponent();
            // Each period cell is created from a template factory that holds a reference to this
            // page.
            lstPeriods.ItemTemplate = new DataTemplate(new PeriodItemTemplate(this).LoadDataTemplate);

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters) { }

        public virtual void OnNavigatingFrom(INavigationParameters parameters) { }

        public virtual void OnNavigatedFrom(INavigationParameters parameters) { }

        public virtual void OnNavigatingTo(INavigationParameters parameters) { }

        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is ScheduleDetailsPageViewModel viewModel)
            {
                viewModel.BackCommand.Execute(null);
            }
            // Returning true cancels the platform's back navigation, so back does nothing when the
            // binding context is not a ScheduleDetailsPageViewModel.
            return true;
        }
    }
}
