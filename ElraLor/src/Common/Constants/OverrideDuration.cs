/*
 * Override duration choices; Continuous is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum OverrideDuration
    {
        Continuous,
        UntilNextScheduleChange,
        UntilDate
    }
}
