// Stand-in for the Plugin.Permissions package: runtime permission checks and requests through the phone's prompt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidStub;
using Plugin.Permissions.Abstractions;
using AndroidPermission = Android.Content.PM.Permission;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// This stub has only Location, and PermissionStatus below has only two values; in
    /// Plugin.Permissions the Permission enum also has Camera, Contacts, Storage and others, and
    /// PermissionStatus also has Unknown, Restricted and Disabled.
    /// </summary>
    public enum Permission { Location }

    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        const int RequestCode = 25;
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        readonly object gate = new object();
        readonly HashSet<string> deniedBefore = new HashSet<string>();
        TaskCompletionSource<Dictionary<Permission, PermissionStatus>> pending;
        Permission[] pendingPermissions;

        /// <summary>
        /// Location asks only for fine location here; Plugin.Permissions also includes
        /// ACCESS_COARSE_LOCATION for it.
        /// </summary>
        static string[] Names(Permission permission) =>
            permission == Permission.Location ? new[] { "android.permission.ACCESS_FINE_LOCATION" } : new string[0];

        static PermissionStatus Status(Permission permission) =>
            Names(permission).All(Phone.Granted.Contains) ? PermissionStatus.Granted : PermissionStatus.Denied;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        /// <summary>True once the user has denied the permission in the prompt and it is still not granted, as on Android.</summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            lock (gate)
                return Task.FromResult(Status(permission) != PermissionStatus.Granted && Names(permission).Any(deniedBefore.Contains));
        }

        /// <summary>Asks for the permissions not yet granted through the phone's prompt; the task completes when it is answered.</summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var missing = permissions.Where(p => Status(p) != PermissionStatus.Granted).ToArray();
            if (missing.Length == 0)
                return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
            lock (gate)
            {
                if (pending != null) return pending.Task; // the prompt is already showing
                pending = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>(TaskCreationOptions.RunContinuationsAsynchronously);
                pendingPermissions = permissions.Distinct().ToArray();
            }
            var task = pending.Task;
            Phone.RequestPermissions(Phone.CurrentActivity, missing.SelectMany(Names).Distinct().ToArray(), RequestCode);
            return task;
        }

        /// <summary>The prompt's answer, passed on by the activity: completes the pending request.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, AndroidPermission[] grantResults)
        {
            TaskCompletionSource<Dictionary<Permission, PermissionStatus>> done;
            Permission[] asked;
            lock (gate)
            {
                if (requestCode != RequestCode || pending == null) return;
                for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
                    if (grantResults[i] == AndroidPermission.Granted) deniedBefore.Remove(permissions[i]);
                    else deniedBefore.Add(permissions[i]);
                done = pending; asked = pendingPermissions;
                pending = null; pendingPermissions = null;
            }
            done.SetResult(asked.ToDictionary(p => p, p =>
                Names(p).All(name =>
                {
                    int i = Array.IndexOf(permissions, name);
                    return i >= 0 && i < grantResults.Length ? grantResults[i] == AndroidPermission.Granted : Phone.Granted.Contains(name);
                }) ? PermissionStatus.Granted : PermissionStatus.Denied));
        }
    }
}
