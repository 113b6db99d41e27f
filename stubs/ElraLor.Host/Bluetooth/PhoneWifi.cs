// Stand-in for the phone's Wi-Fi (the Android head's missing IWifiNetworkReceiver): its switch and a scan of the networks in wifi.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ElraLor.Common.Constants;
using ElraLor.Common.DependancyService;
using ElraLor.Model;
using Xamarin.Forms;

namespace ElraLor.Host
{
    public sealed class PhoneWifi : IWifiNetworkReceiver
    {
        /// <summary>Whether the phone's Wi-Fi is on (the "wifi on|off" command).</summary>
        public static bool On = true;

        /// <summary>The Wi-Fi networks around the phone and the appliances; a hidden one is not in the scan.</summary>
        public static readonly List<Network> Networks = JsonSerializer.Deserialize<List<Network>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wifi.json")));

        public sealed class Network
        {
            public string Ssid { get; set; }
            public string Password { get; set; }
            public int Signal { get; set; }
            public int Frequency { get; set; }
            public bool Hidden { get; set; }
        }

        public bool IsWiFiSwitchedOn() => On;

        // As on Android 10 and later, where an app may not switch Wi-Fi: the settings open instead.
        public void TurnOnWiFi() => OpenWiFiSettings();

        public bool OpenWiFiSettings()
        {
            Phone.Current.Screen.Notice("Wi-Fi settings open");
            return true;
        }

        // As WifiManager.startScan: refused while Wi-Fi is off; the results come a moment later, strongest first.
        public bool StartWifiNetworkScan()
        {
            if (!On)
            {
                return false;
            }
            PhoneBluetooth.After(1000, () => MessagingCenter.Send(new WifiNetworksMessage
            {
                WifiNetworks = Networks.Where(n => On && !n.Hidden).OrderByDescending(n => n.Signal)
                    .Select(n => new WifiInformation { WifiSsid = n.Ssid, SignalStrength = n.Signal, Frequency = n.Frequency }).ToList()
            }, MessageCenterTypes.WifiNetworksMessage));
            return true;
        }
    }
}
