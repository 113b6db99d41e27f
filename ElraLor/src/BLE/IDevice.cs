using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraLor.Common.Constants;

namespace ElraLor.BLE
{
    /// <summary>
    /// A Bluetooth LE device found by the adapter.
    /// </summary>
    public interface IDevice
    {
        Guid Id { get; }

        /// <summary>
        /// Advertised name; may be null or blank for devices that do not advertise one.
        /// </summary>
        string Name { get; }

        BLEDeviceState State { get; }

        BLEPairingStatus PairingStatus { get; }

        /// <summary>
        /// Starts bonding (pairing) with the device; PairingStatus becomes Paired once done.
        /// Returns false when bonding could not be started.
        /// </summary>
        bool CreateBond();

        /// <summary>
        /// Discovers the device's services; the device must be connected.
        /// </summary>
        Task<IEnumerable<IService>> GetServicesNativeAsync();
    }
}
