// Stand-in for the phone's Bluetooth LE radio (the Android head's missing ElraLor.Droid.BLE): finds the simulated appliances of appliances.json, connects and bonds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ElraLor.BLE;
using ElraLor.BLE.Events;
using ElraLor.Common.Constants;
using ElraLor.Common.DependancyService;
using Xamarin.Forms;

namespace ElraLor.Host
{
    public sealed class PhoneBluetooth : IAdapter
    {
        /// <summary>Whether the phone's Bluetooth is on (the "bluetooth on|off" command).</summary>
        public static bool On = true;

        /// <summary>The simulated appliances, all in range; the same file the stand-in cloud reads.</summary>
        public static readonly List<SimulatedAppliance> Appliances = JsonSerializer
            .Deserialize<List<SimulatedAppliance.Record>>(File.ReadAllText(Environment.GetEnvironmentVariable("ELRALOR_APPLIANCES") ?? Path.Combine(AppContext.BaseDirectory, "appliances.json")))
            .Select(r => new SimulatedAppliance(r.BLEIdentifier, r.SecurityCode)).ToList();

        int scans, scanning;

        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        public event EventHandler ScanTimeoutElapsed;

        public BLEAdapterStatus Status => On ? BLEAdapterStatus.PoweredOn : BLEAdapterStatus.PoweredOff;

        public bool IsScanning => scanning != 0;

        public TimeSpan ScanTimeout { get; set; } = TimeSpan.FromSeconds(10);

        public IEnumerable<IDevice> ConnectedDevices => Appliances.Where(a => a.State == BLEDeviceState.Connected).ToList();

        /// <summary>The phone's radios as DependencyService gives them, and the commands that switch them.</summary>
        public static void Setup(Phone phone)
        {
            DependencyService.Register<IAdapter, PhoneBluetooth>();
            DependencyService.Register<IWifiNetworkReceiver, PhoneWifi>();
            IDisposable bluetoothLine = null, wifiLine = null;
            phone.Commands["bluetooth"] = state =>
            {
                On = OnOff(state, "bluetooth");
                bluetoothLine?.Dispose();
                bluetoothLine = On ? null : phone.Screen.Show("(Bluetooth off)");
                Appliances.ForEach(a => a.State = On ? a.State : BLEDeviceState.Disconnected);
            };
            phone.Commands["wifi"] = state =>
            {
                PhoneWifi.On = OnOff(state, "wifi");
                wifiLine?.Dispose();
                wifiLine = PhoneWifi.On ? null : phone.Screen.Show("(Wi-Fi off)");
            };
        }

        static bool OnOff(string state, string name) => state == "on" || (state == "off" ? false : throw new PhoneException(name + " on|off"));

        /// <summary>Runs the action on the main loop after the delay, as the platform's radio callbacks arrive.</summary>
        public static void After(int ms, Action action) => Task.Delay(ms).ContinueWith(_ => Device.BeginInvokeOnMainThread(action));

        // As on Android 13 and later: an app may no longer switch Bluetooth on itself.
        public bool CanControlAdapterState() => false;

        public void SetAdapterState(bool enabled) => throw new InvalidOperationException("apps cannot switch Bluetooth");

        // Each appliance answers the scan a moment apart; the scan ends after ScanTimeout unless stopped first.
        public void StartScanningForDevices()
        {
            if (!On)
            {
                throw new InvalidOperationException("Bluetooth is off");
            }
            var scan = scanning = ++scans;
            for (int i = 0; i < Appliances.Count; i++)
            {
                var device = Appliances[i];
                After(300 + 200 * i, () =>
                {
                    if (scanning == scan)
                    {
                        DeviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs { Device = device });
                    }
                });
            }
            After((int)ScanTimeout.TotalMilliseconds, () =>
            {
                if (scanning == scan)
                {
                    scanning = 0;
                    ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public void StopScanningForDevices() => scanning = 0;

        public void ConnectToDevice(IDevice device) => ((SimulatedAppliance)device).Connect();

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((SimulatedAppliance)device).State = BLEDeviceState.Disconnected;
            return Task.CompletedTask;
        }

        public bool CanOpenSettings() => true;

        public void OpenSettings() => Phone.Current.Screen.Notice("Bluetooth settings open");

        /// <summary>A stable device id from the advertised name, as a phone keeps one per device address.</summary>
        public static Guid IdOf(string name) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name)));
    }
}
