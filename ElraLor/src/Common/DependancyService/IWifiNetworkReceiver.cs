namespace ElraLor.Common.DependancyService
{
    /// <summary>
    /// Platform control of the Wi-Fi switch, settings page and network scan.
    /// </summary>
    public interface IWifiNetworkReceiver
    {
        /// <summary>
        /// Checks if wifi switch is on.
        /// </summary>
        /// <returns></returns>
        bool IsWiFiSwitchedOn();

        void TurnOnWiFi();

        bool OpenWiFiSettings();
        bool StartWifiNetworkScan();
    }
}
