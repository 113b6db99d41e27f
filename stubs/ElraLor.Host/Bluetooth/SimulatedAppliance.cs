// Stand-in for an appliance's Bluetooth side: its GATT service of BLEConfiguration keeps what is written (across restarts of the phone) and joins the Wi-Fi of wifi.json when asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ElraLor.BLE;
using ElraLor.BLE.Events;
using ElraLor.Common.Constants;

namespace ElraLor.Host
{
    public sealed class SimulatedAppliance : IDevice
    {
        /// <summary>The primary service that holds the network setup characteristics.</summary>
        public const string ServiceUuid = "00005000-0000-1000-8000-00805f9b34fb";

        /// <summary>Connection state codes: request taken, SSID found, joining, joined; and the errors for no such SSID and a wrong password.</summary>
        public const ushort Requested = 2000, SsidFound = 1000, Activating = 400, Joined = 0, NoSuchSsid = 201, WrongPassword = 202;

        readonly string securityCode;
        readonly Dictionary<BleCharaceracteristics, byte[]> values = new Dictionary<BleCharaceracteristics, byte[]>();
        readonly string savedFile;
        DateTime? requested;
        string requestedSsid, requestedPassword;

        public SimulatedAppliance(string name, string securityCode)
        {
            Name = name;
            Id = PhoneBluetooth.IdOf(name);
            this.securityCode = securityCode;
            // A heater keeps its settings when the phone is closed: here a file in the phone's data.
            savedFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ElraLor.Host." + name + ".json");
            if (File.Exists(savedFile))
            {
                var saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(savedFile));
                (values, requested, requestedSsid, requestedPassword) = (saved.Values, saved.Requested, saved.Ssid, saved.Password);
            }
        }

        /// <summary>What was written and the last connection request, as kept in the file.</summary>
        sealed record Saved(Dictionary<BleCharaceracteristics, byte[]> Values, DateTime? Requested, string Ssid, string Password);

        /// <summary>An appliance's line in appliances.json (the fields the radio needs).</summary>
        public sealed class Record
        {
            public string BLEIdentifier { get; set; }
            public string SecurityCode { get; set; }
        }

        public Guid Id { get; }

        public string Name { get; }

        public BLEDeviceState State { get; set; }

        public BLEPairingStatus PairingStatus { get; private set; } = BLEPairingStatus.NotPaired;

        public void Connect()
        {
            if (PhoneBluetooth.On && State == BLEDeviceState.Disconnected)
            {
                State = BLEDeviceState.Connecting;
                PhoneBluetooth.After(700, () => State = PhoneBluetooth.On && State == BLEDeviceState.Connecting ? BLEDeviceState.Connected : State);
            }
        }

        // Android asks the pairing receiver for the passkey, which answers with BLECache.TargetBLEDevicePin;
        // the appliance takes only its security code, else the bond fails and stays NotPaired.
        public bool CreateBond()
        {
            if (State != BLEDeviceState.Connected)
            {
                return false;
            }
            PhoneBluetooth.After(500, () =>
            {
                var pin = BLECache.TargetBLEDevicePin;
                PairingStatus = pin == securityCode ? BLEPairingStatus.Paired : BLEPairingStatus.NotPaired;
                Console.WriteLine("Bluetooth: bonding with " + Name + (PairingStatus == BLEPairingStatus.Paired ? " done" : " failed (wrong PIN)"));
            });
            return true;
        }

        public Task<IEnumerable<IService>> GetServicesNativeAsync()
        {
            if (State != BLEDeviceState.Connected)
            {
                throw new InvalidOperationException(Name + " is not connected");
            }
            var characteristics = new BLEConfiguration().BleCharacteristics.Select(c => (ICharacteristic)new Characteristic(this, c)).ToList();
            return Task.FromResult<IEnumerable<IService>>(new[] { new Service(characteristics) });
        }

        // A read gives the value in the formats of the app's ByteArrayHelper: flags and the connection type are worked out.
        byte[] Read(BLECharacteristic c)
        {
            lock (values)
            {
                Check(c, BLECharacteristicPropertyType.Read);
                switch (c.Name)
                {
                    case BleCharaceracteristics.DHCPStaticIP:
                        return new[] { IsSet(BleCharaceracteristics.StaticIP) };
                    case BleCharaceracteristics.DHCPManualProxy:
                        return new[] { IsSet(BleCharaceracteristics.ProxyServer) };
                    case BleCharaceracteristics.ConnectionType:
                        return new[] { (byte)(requested != null && Code() == Joined ? 1 : 0) };
                    case BleCharaceracteristics.ConnectionStateRequest when requested != null:
                        var code = Code();
                        return new[] { (byte)code, (byte)(code >> 8) };
                    default:
                        return values.TryGetValue(c.Name, out var value) ? value : new byte[0];
                }
            }
        }

        // 2000 written to the request starts joining the written SSID with the written password.
        void Write(BLECharacteristic c, byte[] data)
        {
            lock (values)
            {
                Check(c, BLECharacteristicPropertyType.WriteWithoutResponse);
                values[c.Name] = data.ToArray();
                if (c.Name == BleCharaceracteristics.ConnectionStateRequest && data.Length == 2 && data[0] + (data[1] << 8) == Requested)
                {
                    requested = DateTime.UtcNow;
                    requestedSsid = Text(BleCharaceracteristics.SSID);
                    requestedPassword = Text(BleCharaceracteristics.Password);
                    Console.WriteLine("Bluetooth: " + Name + " joins \"" + requestedSsid + "\"");
                }
                File.WriteAllText(savedFile, JsonSerializer.Serialize(new Saved(values, requested, requestedSsid, requestedPassword)));
            }
        }

        void Check(BLECharacteristic c, BLECharacteristicPropertyType access)
        {
            if (State != BLEDeviceState.Connected)
            {
                throw new InvalidOperationException(Name + " is not connected");
            }
            if (!c.Properties.HasFlag(access))
            {
                throw new InvalidOperationException(c.Name + " does not permit " + access);
            }
        }

        // The joining walks 2000, 1000, 400 to 0 within about 24 s, or stops at an error once the SSID or the password is checked.
        ushort Code()
        {
            var seconds = (DateTime.UtcNow - requested.Value).TotalSeconds;
            var network = PhoneWifi.Networks.FirstOrDefault(n => n.Ssid == requestedSsid);
            return seconds < 8 ? Requested
                : network == null ? NoSuchSsid
                : seconds < 12 ? SsidFound
                : network.Password != requestedPassword ? WrongPassword
                : seconds < 24 ? Activating
                : Joined;
        }

        byte IsSet(BleCharaceracteristics name) => (byte)(values.TryGetValue(name, out var v) && v.Any(b => b != 0) ? 1 : 0);

        string Text(BleCharaceracteristics name) => values.TryGetValue(name, out var v) ? Encoding.UTF8.GetString(v) : "";

        sealed class Service : IService
        {
            public Service(IList<ICharacteristic> characteristics)
            {
                Characteristics = characteristics;
            }

            public event EventHandler<CharacteristicDiscoveredEventArgs> CharacteristicDiscovered;

            public event EventHandler<ServiceDiscoveredEventArgs> CharacteristicDiscoveryCompleted;

            public Guid Id => new Guid(ServiceUuid);

            public string Uuid => ServiceUuid;

            public bool IsPrimary => true;

            public IList<ICharacteristic> Characteristics { get; }

            public Task<IList<ICharacteristic>> GetCharacteristicsNativeAsync()
            {
                foreach (var c in Characteristics)
                {
                    CharacteristicDiscovered?.Invoke(this, new CharacteristicDiscoveredEventArgs { Characteristic = c });
                }
                CharacteristicDiscoveryCompleted?.Invoke(this, new ServiceDiscoveredEventArgs { Service = this });
                return Task.FromResult(Characteristics);
            }
        }

        // Android reports the full 128-bit UUID in lower case.
        sealed class Characteristic : ICharacteristic
        {
            readonly SimulatedAppliance appliance;
            readonly BLECharacteristic definition;

            public Characteristic(SimulatedAppliance appliance, BLECharacteristic definition)
            {
                this.appliance = appliance;
                this.definition = definition;
            }

            public string Uuid => definition.Guid.ToString();

            public async Task<byte[]> ReadNativeAsync(int timeoutMs)
            {
                await Task.Delay(Math.Min(30, timeoutMs));
                return appliance.Read(definition);
            }

            // As a write without response: a failed write goes unnoticed by the app.
            public void Write(byte[] data)
            {
                try
                {
                    appliance.Write(definition, data);
                }
                catch (InvalidOperationException ex)
                {
                    Console.WriteLine("Bluetooth: write failed: " + ex.Message);
                }
            }
        }
    }
}
