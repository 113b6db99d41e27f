/*
 * Backs the screen shown after an ownership transfer completes. When navigation arrives, it builds
 * DetailedMessage from a localized template and the "userName" parameter. The close command queues
 * a return to the root or overview page on the UI thread, guarded by the inherited CanNavigate
 * flag.
 */
using ElraLor.Common.Utils;
using ElraLor.Resx;
using FFImageLoading;
using FFImageLoading.Work;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;
namespace ElraLor.ViewModels
{
    public class TransferOwnershipSuccessViewModel : BaseViewModel
    {
        private string _DetailedMessage;
        public ICommand CloseCommand { get; set; }
        public string DetailedMessage
        {
            get { return _DetailedMessage; }
            // SetProperty raises change notification so bound labels refresh.
            set { SetProperty(ref _DetailedMessage, value); }
        }
        private string _PersonName
        { get; set; }
        public TransferOwnershipSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                // The null-conditional calls let preloading be skipped silently if either step
                // returns null.
                ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();
                // Without "userName", DetailedMessage keeps its previous value.
                if (parameters.ContainsKey("userName"))
                {
                    DetailedMessage = string.Format(LanguageResources.TransferOwnershipCompleteDetail, parameters.GetValue<string>("userName"));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so navigation proceeds.
                Logger.LogException(ex, "OnNavigatingTo", typeof(TransferOwnershipSuccessViewModel).ToString(), "");
            }
        }
        private void ExecuteCloseCommand(object obj)
        {
            if (this.CanNavigate)
            {
                // Blocks repeat taps while the navigation call is queued.
                this.CanNavigate = false;
                try
                {
                    Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(default(Guid), false, true));
                }
                catch (Exception ex)
                {
                    // This only catches failures when queuing the work, not exceptions thrown
                    // inside the async lambda.
                    Logger.LogException(ex, "ExecuteCloseCommand", typeof(TransferOwnershipSuccessViewModel).ToString(), "");
                }
                finally
                {
                    // Resets immediately after queuing, not after navigation finishes.
                    this.CanNavigate = true;
                }
            }
        }
    }
}
