/*
 * Connection states of a BLE device; Disconnected is zero, so it is the default.
 */
namespace ElraLor.Common.Constants
{
    public enum BLEDeviceState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
