/*
 * Override popup modes; SiteOverride is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum OverridePopupMode
    {
        SiteOverride,
        ZoneOverrride,
        ZoneOverrrideModePreselected

    }
}
