/*
 * Schedule selection modes; ImportSchedule is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum SelectScheduleMode
    {
        ImportSchedule, ChangeZoneSchedule, CopyScheduleToOtherSchedules
    }
}
