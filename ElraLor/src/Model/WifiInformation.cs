/*
 * Wi-Fi network details: SSID, frequency, signal strength and whether it is currently connected.
 */
namespace ElraLor.Model
{
    public class WifiInformation
    {
        public string WifiSsid { get; set; }
        public int Frequency { get; set; }
        public int SignalStrength { get; set; }
        public bool IsConnected { get; set; }
    }
}
