namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Zone modes as the appliance reports them in CurrentMode (same codes as ApplianceMode):
    /// Off follows the schedule, Comf/OvCo/Instant last until the next schedule change,
    /// Eco/OvEc/Warm until the override end, and the _Permanent modes have no end.
    /// </summary>
    public enum HeaterMode
    {
        Off = 0,
        Comf = 4,
        OvCo = 1,
        Instant = 7,
        Eco = 9,
        OvEc = 3,
        Warm = 6,
        Off_Permanent = 2,
        Eco_Permanent = 8,
        Comf_Permanent = 5
    }
}
