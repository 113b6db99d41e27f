/*
 * Override modes numbered Away 0 to Shutdown 3, same order as ScheduleMode.
 */
namespace ElraLor.Common.Constants
{
    public enum OverrideMode
    {
        Away,
        Eco,
        Comfort,
        Shutdown
    }
}
