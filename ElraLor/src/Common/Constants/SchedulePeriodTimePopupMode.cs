/*
 * Add or edit mode for the schedule period time popup; Add is the default.
 */
namespace ElraLor.Common.Constants
{
    public enum SchedulePeriodTimePopupMode
    {
        Add, Edit
    }
}
