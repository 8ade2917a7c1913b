// Stands in for Plugin.Permissions (the shared part; PermissionsImplementation of Android is in stubs/Android): a
// permission is granted or refused as the host says, through Elronia.Stubs.PhoneHost, which keeps the answer (the same
// store that the Xamarin.Essentials stand-in uses).
using System.Collections.Generic;
using System.Threading.Tasks;
using Elronia.Stubs;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Contacts,
        Location,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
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
        public static IPermissions Current { get; } = new HostPermissions();

        class HostPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                var granted = PhoneHost.Permission(permission.ToString());
                return Task.FromResult(granted == null ? PermissionStatus.Unknown : granted.Value ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var results = new Dictionary<Permission, PermissionStatus>();
                foreach (var permission in permissions)
                    results[permission] = await PhoneHost.RequestPermission(permission.ToString()) ? PermissionStatus.Granted : PermissionStatus.Denied;
                return results;
            }

            /// <summary>
            /// This only tells the host and returns true; Plugin.Permissions opens the app's
            /// settings page.
            /// </summary>
            public bool OpenAppSettings()
            {
                PhoneHost.Notify("settings", "app permissions");
                return true;
            }
        }
    }
}
