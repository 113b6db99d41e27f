/*
 * Flags for BLE characteristic properties; each member is a distinct power of two, so they combine
 * with bitwise OR, e.g. Read | Notify is 18, and zero matches no member.
 */
using System;

namespace ElraLor.Common.Constants
{
    [Flags]
    public enum BLECharacteristicPropertyType
    {
        Broadcast = 1,
        Read = 2,
        AppleWriteWithoutResponse = 4,
        WriteWithoutResponse = 8,
        Notify = 16,
        Indicate = 32,
        AuthenticatedSignedWrites = 64,
        ExtendedProperties = 128,
        NotifyEncryptionRequired = 256,
        IndicateEncryptionRequired = 512
    }
}
