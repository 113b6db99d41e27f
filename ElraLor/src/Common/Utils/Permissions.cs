using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using ElraLor.Common.DependancyService;

namespace ElraLor.Common.Utils
{
    public static class Permissions
    {
        /// <summary>
        /// Checks a permission and requests it when it is not granted. Returns the final known
        /// status.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            // Special case for Location on Android: check if global services are enabled.
            // If not, then there is no point in checking the permission status.
            if (permission == Permission.Location && Device.RuntimePlatform == Device.Android)
            {
                // On Android, when location is off system-wide, Disabled is returned and no prompt
                // is shown.
                bool globalLocationServicesEnabled = DependencyService.Get<ILocationService>().IsGlobalLocationServiceEnabled();
                if (!globalLocationServicesEnabled)
                {
                    // No global location service is turned on, no point in checking permissions
                    return PermissionStatus.Disabled;
                }
            }

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            bool request = false;
            // On iOS, a Denied status is returned as it is, without requesting again.
            if (status == PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return status;
                }
                request = true;
            }

            // request is only set for Denied, which is already not Granted, so the status test
            // alone decides whether to prompt.
            if (request || status != PermissionStatus.Granted)
            {
                var newStatus = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                // If the request result lacks this permission, the status from the first check is
                // returned.
                if (!newStatus.ContainsKey(permission))
                {
                    return status;
                }

                status = newStatus[permission];
            }

            return status;
        }

    }
}
