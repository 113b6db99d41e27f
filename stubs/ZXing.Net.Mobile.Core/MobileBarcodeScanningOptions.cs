// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanningOptions: how the scanner decodes camera frames.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? UseFrontCameraIfAvailable { get; set; }

        /// <summary>Formats to look for; empty means every format ZXing knows.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool? TryHarder { get; set; }
        public bool? AutoRotate { get; set; }
        public bool? TryInverted { get; set; }

        /// <summary>Milliseconds after a result during which no further result is reported.</summary>
        public int DelayBetweenContinuousScans { get; set; }
    }
}
