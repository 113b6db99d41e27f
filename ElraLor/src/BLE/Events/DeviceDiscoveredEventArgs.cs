/*
 * Event data for IAdapter.DeviceDiscovered: the device found while scanning.
 */
using System;

namespace ElraLor.BLE.Events
{
    public class DeviceDiscoveredEventArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }
}
