/*
 * Defines the characteristics the app reads and writes to set up the appliance's network.
 * BLECharacteristic expands each 16-bit id into a full UUID, and BLECharacteristicList lets
 * callers fetch an entry by name. DiscoveredCharacteristic is null on every entry until it is
 * mapped to the connected device's characteristic.
 */
using ElraLor.Common.Constants;

namespace ElraLor.BLE
{
    /// <summary>
    /// The appliance's network setup characteristics, all in primary service
    /// 00005000-0000-1000-8000-00805f9b34fb. ConnectionStateRequest (5012) takes the connection
    /// request and reports the onboarding status; it is also read once to check a new link.
    /// Each instance keeps its own discovered characteristics.
    /// </summary>
    public class BLEConfiguration
    {
        /// <summary>
        /// Short aliases keep the table readable. Write means write without response: the value is
        /// sent without the device confirming it, matching ICharacteristic.Write.
        /// </summary>
        const BLECharacteristicPropertyType Read = BLECharacteristicPropertyType.Read;
        const BLECharacteristicPropertyType Write = BLECharacteristicPropertyType.WriteWithoutResponse;

        /// <summary>
        /// Every BleCharaceracteristics name has exactly one entry (15 of each), so the name
        /// indexer always finds a match. For example, "500a" becomes
        /// 0000500a-0000-1000-8000-00805f9b34fb. The passwords (5006, 5011) are write-only and
        /// cannot be read back. ConnectionType, DHCPStaticIP and DHCPManualProxy are read-only.
        /// </summary>
        public BLECharacteristicList BleCharacteristics { get; } = new BLECharacteristicList
        {
            new BLECharacteristic(BleCharaceracteristics.ConnectionType, "5004", BLECharactersticType.Uint8, Read),
            new BLECharacteristic(BleCharaceracteristics.SSID, "5005", BLECharactersticType.Utf8S32, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.Password, "5006", BLECharactersticType.Utf8S32, Write),
            new BLECharacteristic(BleCharaceracteristics.DHCPStaticIP, "5007", BLECharactersticType.Boolean, Read),
            new BLECharacteristic(BleCharaceracteristics.StaticIP, "5008", BLECharactersticType.Uint32, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.StaticNetmask, "5009", BLECharactersticType.Uint32, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.StaticGateway, "500a", BLECharactersticType.Uint32, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.StaticDNS_1, "500b", BLECharactersticType.Uint32, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.StaticDNS_2, "500c", BLECharactersticType.Uint32, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.DHCPManualProxy, "500d", BLECharactersticType.Boolean, Read),
            new BLECharacteristic(BleCharaceracteristics.ProxyServer, "500e", BLECharactersticType.Uint32, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.ProxyPort, "500f", BLECharactersticType.Uint16, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.ProxyUsername, "5010", BLECharactersticType.Utf8S32, Read | Write),
            new BLECharacteristic(BleCharaceracteristics.ProxyPassword, "5011", BLECharactersticType.Utf8S32, Write),
            new BLECharacteristic(BleCharaceracteristics.ConnectionStateRequest, "5012", BLECharactersticType.Uint16, Read | Write)
        };
    }
}
