/*
 * Hosts a ZXing scanner view that looks only for QR codes with the rear camera, scans while the
 * page is visible, and stops after a result. Each result is passed on the main thread to the bound
 * view model's ScanCommand.
 */
using ElraLor.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQRCodePage : ContentPage
    {
        public ScanQRCodePage()
        {
            InitializeComponent();

            scannerView.OnScanResult += ScannerView_OnScanResult;
            // Continuous scans wait 2000 ms between reads.
            scannerView.Options = new ZXing.Mobile.MobileBarcodeScanningOptions
            {
                UseFrontCameraIfAvailable = false,
                PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>
                                {
                                    ZXing.BarcodeFormat.QR_CODE
                                },
                TryHarder = true,
                AutoRotate = true,
                TryInverted = true,
                DelayBetweenContinuousScans = 2000
            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps a single subscription, because the constructor already
            // attached one and a double handler would run the command twice.
            scannerView.OnScanResult -= ScannerView_OnScanResult;
            scannerView.OnScanResult += ScannerView_OnScanResult;
            scannerView.IsScanning = true;
            scannerView.AutoFocus();

        }

        protected override void OnDisappearing()
        {
            // The handler is detached here and attached again in OnAppearing, so a page shown
            // again still reports scans.
            scannerView.OnScanResult -= ScannerView_OnScanResult;
            scannerView.IsScanning = false;

            base.OnDisappearing();
        }

        void ScannerView_OnScanResult(ZXing.Result result)
            => Device.BeginInvokeOnMainThread(() =>
            {
                // Analysis and scanning stop first, so one code leads to one command call.
                scannerView.IsAnalyzing = false;
                scannerView.IsScanning = false;

                // Any other binding context drops the result.
                if (BindingContext is ScanQRCodePageViewModel vm)
                {
                    vm.ScanCommand?.Execute(result);
                }
            });
    }
}
