using System.Diagnostics.CodeAnalysis;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace ElraLor.Views
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class DialogApplianceContext : CustomPopupPage
  {
    #region -- Public methods --
    /// <summary>
    /// Parameterless constructor whose content and behavior come from the XAML markup and the
    /// CustomPopupPage base.
    /// </summary>
    public DialogApplianceContext()
    {
      // Builds the compiled XAML layout; code using elements named in the markup must run after
      // this call.
      InitializeComponent();

    }
    #endregion
  }
}
