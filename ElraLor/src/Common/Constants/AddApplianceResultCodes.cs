/*
 * Outcome codes for adding an appliance; Invalid is zero, so default values read as Invalid.
 */
namespace ElraLor.Common.Constants
{
    public enum AddApplianceResultCodes
    {
        Invalid,
        ApplianceAddedSuccessfully,
    }
}
