/*
 * BLE adapter states numbered 0 to 5; Unknown is zero and therefore the default.
 */
namespace ElraLor.Common.Constants
{
    public enum BLEAdapterStatus
    {
        Unknown,
        Resetting,
        Unsupported,
        Unauthorized,
        PoweredOff,
        PoweredOn
    }
}
