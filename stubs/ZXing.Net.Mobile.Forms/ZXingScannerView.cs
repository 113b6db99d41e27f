// Stand-in for ZXing.Net.Mobile.Forms' scanner views: the phone hands camera frames to ScanImage, which decodes them with ZXing.Net.
using System;
using ZXing.Common;
using ZXing.Mobile;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        private DateTime nextResultAt = DateTime.MinValue;

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public void AutoFocus()
        {
            // Frames reach ScanImage already focused; there is no lens to move.
        }

        /// <summary>Hook for the phone (its camera): decodes one frame of pixels and, while scanning and analyzing, reports the code found through OnScanResult.</summary>
        public Result ScanImage(byte[] pixels, int width, int height, RGBLuminanceSource.BitmapFormat format = RGBLuminanceSource.BitmapFormat.Gray8)
        {
            if (!IsScanning || !IsAnalyzing || DateTime.UtcNow < nextResultAt)
            {
                return null;
            }
            var options = Options ?? new MobileBarcodeScanningOptions();
            // UseFrontCameraIfAvailable is not read here, as frames come only through ScanImage,
            // whereas the real scanner view uses it to pick the camera.
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = options.AutoRotate == true,
                Options = new DecodingOptions { TryHarder = options.TryHarder == true, TryInverted = options.TryInverted == true }
            };
            if (options.PossibleFormats != null && options.PossibleFormats.Count > 0)
            {
                reader.Options.PossibleFormats = options.PossibleFormats;
            }
            var result = reader.Decode(new RGBLuminanceSource(pixels, width, height, format));
            if (result != null)
            {
                nextResultAt = DateTime.UtcNow.AddMilliseconds(options.DelayBetweenContinuousScans);
                OnScanResult?.Invoke(result);
            }
            return result;
        }
    }

    public class ZXingDefaultOverlay : View
    {
    }
}
