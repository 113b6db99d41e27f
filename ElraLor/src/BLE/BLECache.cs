namespace ElraLor.BLE
{
    /// <summary>
    /// The app-wide Bluetooth session: the adapter, the appliance being set up, and that
    /// appliance's PIN (its security code), which the platform's pairing handler answers with.
    /// </summary>
    public static class BLECache
    {
        public static IAdapter BLEAdapter { get; set; }

        public static IDevice TargetBLEDevice { get; set; }

        public static string TargetBLEDevicePin { get; set; }
    }
}
