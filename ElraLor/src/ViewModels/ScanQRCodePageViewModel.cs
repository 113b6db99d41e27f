/*
 * Backs a QR scanning page that passes each ZXing scan result back to the previous page as a
 * navigation parameter. A separate back command leaves without a result. Both paths use the base
 * class's CanNavigate flag so that only one navigation runs at a time.
 */
using Prism.Commands;
using Prism.Services;
using System;
using System.Windows.Input;
using ElraLor.Common.Constants;
using Prism.Navigation;
using Xamarin.Forms;
using xDevice = Xamarin.Forms.Device;


namespace ElraLor.ViewModels
{
    public class ScanQRCodePageViewModel : BaseViewModel
    {
        private ICommand _ScanCommand;
        public ICommand ScanCommand
        {
            // Created on first read and reused afterwards, so the scanner binds to a single
            // command instance; its CanExecute always allows a scan.
            get { return _ScanCommand ?? (_ScanCommand = new Command<ZXing.Result>(ExecuteScanCommand, CanExecuteScanCommand)); }
        }

        private bool CanExecuteScanCommand(ZXing.Result obj)
        {
            return true;
        }

        public ICommand BackCommand { get; set; }

        public ScanQRCodePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new Command(ExecuteBackCommand);
        }

        /// <summary>
        /// The scanned text goes back as "qr_code". The CanNavigate guard lets only the first of
        /// several scans in a row call GoBackAsync.
        /// </summary>
        private async void ExecuteScanCommand(ZXing.Result obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                var result = await NavigationService.GoBackAsync(new NavigationParameters { { "qr_code", obj.Text } });
                // After a successful navigation the flag stays false, so scans that keep arriving
                // while the page closes are dropped. It is released only when navigation fails or
                // returns no result.
                if (result == null || !result.Success)
                    CanNavigate = true;
            }
            catch (Exception)
            {
                CanNavigate = true;
            }
        }

        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    // Restored even when GoBackAsync throws, so the back button keeps working.
                    CanNavigate = true;
                }
            }
        }
    }
}
