/*
 * Platform hook reporting as one boolean whether the camera service is enabled.
 */
namespace ElraLor.Common.DependancyService
{
    public interface ICheckCameraPermissions
    {
        bool IsCameraServiceEnabled();
    }
}
