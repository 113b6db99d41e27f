/*
 * Event data carrying one characteristic to the event's handlers.
 */
using System;

namespace ElraLor.BLE.Events
{
    public class CharacteristicDiscoveredEventArgs : EventArgs
    {
        public ICharacteristic Characteristic { get; set; }
    }
}
