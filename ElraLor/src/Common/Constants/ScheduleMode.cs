/*
 * Schedule modes numbered Away 0 to Shutdown 3, same order as OverrideMode.
 */
namespace ElraLor.Common.Constants
{
    public enum ScheduleMode
    {
        Away,
        Eco,
        Comfort,
        Shutdown
    }
}
