using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraLor.BLE.Events;
using ElraLor.Common.Constants;

namespace ElraLor.BLE
{
    /// <summary>
    /// The phone's Bluetooth LE adapter, provided by the platform through DependencyService.
    /// </summary>
    public interface IAdapter
    {
        /// <summary>
        /// Occurs for each device found while scanning.
        /// </summary>
        event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        /// <summary>
        /// Occurs when a scan has run for ScanTimeout without being stopped.
        /// </summary>
        event EventHandler ScanTimeoutElapsed;

        BLEAdapterStatus Status { get; }

        bool IsScanning { get; }

        TimeSpan ScanTimeout { get; set; }

        /// <summary>
        /// Devices currently connected through ConnectToDevice.
        /// </summary>
        IEnumerable<IDevice> ConnectedDevices { get; }

        /// <summary>
        /// True where the app may switch Bluetooth on or off itself (Android).
        /// </summary>
        bool CanControlAdapterState();

        void SetAdapterState(bool enabled);

        void StartScanningForDevices();

        void StopScanningForDevices();

        /// <summary>
        /// Starts connecting and returns at once; the device shows in ConnectedDevices once
        /// connected.
        /// </summary>
        void ConnectToDevice(IDevice device);

        Task DisconnectDeviceAsync(IDevice device);

        bool CanOpenSettings();

        /// <summary>
        /// Opens the phone's Bluetooth settings.
        /// </summary>
        void OpenSettings();
    }
}
