/*
 * Weekdays with Monday as 0, unlike System.DayOfWeek, which numbers Sunday 0.
 */
namespace ElraLor.Common.Constants
{
    public enum Days
    {
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday
    }
}
