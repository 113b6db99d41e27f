/*
 * BLE pairing states; Unavailiable is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum BLEPairingStatus
    {
        Unavailiable,
        NotPaired,
        Paired
    }
}
