using System.Diagnostics.CodeAnalysis;
using ElraLor.Controls;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class DialogApplianceContext : CustomPopupPage
  {
    #region -- Public methods --
    /// <summary>
    /// Code-behind only loads the XAML; each option's tap sends its index (0-3 actions, 4 cancel)
    /// to the bound ContextItemTappedCommand.
    /// </summary>
    public DialogApplianceContext()
    {
      InitializeComponent();

    }
    #endregion
  }
}
