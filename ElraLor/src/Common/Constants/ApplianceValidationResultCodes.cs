/*
 * Appliance validation outcomes; Invalid is zero and the default, Valid is 1, the remaining cases
 * 2 to 5.
 */
namespace ElraLor.Common.Constants
{
    public enum ApplianceValidationResultCodes
    {
        Invalid,
        Valid,
        LinkedToAZoneInCurrentSite,
        LinkedToAZoneInOneOfUsersOtherSites,
        LinkedToAnotherUsersSite,
        NotRegisteredInIoTHub
    }
}
