/*
 * Event data carrying one service to the event's handlers.
 */
using System;

namespace ElraLor.BLE.Events
{
    public class ServiceDiscoveredEventArgs : EventArgs
    {
        public IService Service { get; set; }
    }
}
