/*
 * Popup page whose layout comes from compiled XAML and which implements Prism's navigation
 * callbacks without acting on them.
 */
namespace ElraLor.Views {
    using ElraLor.Controls;
    using Prism.Navigation;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogScheduleWeeklyView : CustomPopupPage, INavigationAware {
        public DialogScheduleWeeklyView() {
            InitializeComponent();
        }

        /// <summary>
        /// Each hook is empty and virtual, so navigation parameters are ignored unless a subclass
        /// overrides it.
        /// </summary>
        public virtual void OnNavigatedTo(INavigationParameters parameters) {}
        public virtual void OnNavigatingFrom(INavigationParameters parameters) {}
        public virtual void OnNavigatedFrom(INavigationParameters parameters) {}
        public virtual void OnNavigatingTo(INavigationParameters parameters) {}
    }
}
