using ElraLor.Controls;

using Prism.Navigation;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogScheduleWeeklyView : CustomPopupPage, INavigationAware
    {
    }
}
