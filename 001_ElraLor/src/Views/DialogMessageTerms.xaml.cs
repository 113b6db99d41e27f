using ElraLor.Controls;
using Xamarin.Forms.Xaml;


namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageTerms : CustomPopupPage
    {
        #region Constructor

        public DialogMessageTerms()
        {
            // Needed first: it builds the XAML-declared view tree and its command bindings.
            InitializeComponent();
        }
        #endregion
    }
}
