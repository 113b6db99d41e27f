/*
 * Success page variants after moving appliances; SingleAppliance is zero and the default.
 */
namespace ElraLor.Common.Constants
{
    public enum MoveApplianceSuccessPageType
    {
        SingleAppliance, 
        MultipleAppliances,
        ZoneDeletedAppliancesMoved,
    }
}
