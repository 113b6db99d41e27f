/*
 * Platform hook that checks the device-wide location setting and tries enabling it.
 */
namespace ElraLor.Common.DependancyService
{
    public interface ILocationService
    {
        bool IsGlobalLocationServiceEnabled();

        bool EnableLocationService();
    }
}
