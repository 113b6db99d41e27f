/*
 * Data formats for BLE characteristic values; Uint8 is zero and therefore the default.
 */
namespace ElraLor.Common.Constants
{
    public enum BLECharactersticType
    {
        Uint8,
        Uint32,
        Uint16,
        Utf8S32,
        Boolean
    }
}
