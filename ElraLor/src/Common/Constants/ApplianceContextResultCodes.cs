/*
 * Appliance actions numbered 0 to 3 in order; Rename is zero and therefore the default.
 */
namespace ElraLor.Common.Constants
{
    public enum ApplianceContextResultCodes
    {
        Rename,
        MoveToAnotherZone,
        ChangeWiFiConnection,
        DeleteFromSite
     }
}
