// Stand-in for Plugin.Permissions: permission checks and requests, answered by the stand-in phone.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location,
        Camera
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// The phone's hook: the user's answer when the app asks for a permission that is Unknown or Denied (default: grant).
        public Func<Permission, Task<PermissionStatus>> Ask { get; set; } = permission => Task.FromResult(PermissionStatus.Granted);

        /// The phone's hook: raised when the app opens its settings screen; without a handler OpenAppSettings returns false.
        public event Action SettingsOpened;

        /// The phone's hook: sets a permission's status, as the user or the system would in the phone's settings.
        public void SetStatus(Permission permission, PermissionStatus status)
        {
            lock (statuses)
            {
                statuses[permission] = status;
            }
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (statuses)
            {
                return Task.FromResult(statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
            }
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                var status = await CheckPermissionStatusAsync(permission);
                if (status == PermissionStatus.Unknown || status == PermissionStatus.Denied)
                {
                    status = await Ask(permission);
                    SetStatus(permission, status);
                }
                results[permission] = status;
            }
            return results;
        }

        public bool OpenAppSettings()
        {
            var handler = SettingsOpened;
            handler?.Invoke();
            return handler != null;
        }
    }
}
