using System;
using System.Collections.Generic;
using System.Linq;
using ElraLor.Common.Constants;

namespace ElraLor.BLE
{
    /// <summary>
    /// One known characteristic of the appliance: its UUID in full and in 16-bit form, its data
    /// format and GATT properties, and the device's characteristic once discovered.
    /// </summary>
    public class BLECharacteristic
    {
        /// <summary>
        /// guid16Bit is the hex id within the Bluetooth base UUID, e.g. "5012" for
        /// 00005012-0000-1000-8000-00805f9b34fb.
        /// </summary>
        public BLECharacteristic(BleCharaceracteristics name, string guid16Bit, BLECharactersticType type, BLECharacteristicPropertyType properties)
        {
            Name = name;
            Guid16Bit = guid16Bit;
            Guid = new Guid("0000" + guid16Bit + "-0000-1000-8000-00805f9b34fb");
            Type = type;
            Properties = properties;
        }

        public BleCharaceracteristics Name { get; }

        public Guid Guid { get; }

        public string Guid16Bit { get; }

        public BLECharactersticType Type { get; }

        public BLECharacteristicPropertyType Properties { get; }

        /// <summary>
        /// Null until mapped to the characteristic found on the connected device.
        /// </summary>
        public ICharacteristic DiscoveredCharacteristic { get; set; }
    }

    /// <summary>
    /// The characteristic definitions, also reachable by name: list[BleCharaceracteristics.SSID].
    /// </summary>
    public class BLECharacteristicList : List<BLECharacteristic>
    {
        public BLECharacteristic this[BleCharaceracteristics name] => this.First(c => c.Name == name);
    }
}
