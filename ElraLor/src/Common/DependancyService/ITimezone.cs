/*
 * Platform hook returning the device time zone as a single string.
 */
namespace ElraLor.Common.DependancyService
{
    public interface ITimezone
    {
        string GetTimeZone();
    }
}
