// Stand-in for Xamarin.Essentials 1.8.1 Permissions: answers with the statuses that Stub.DeviceState holds.
using System.Threading.Tasks;
using Xamarin.Essentials.Stub;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Checks and requests runtime permissions; the phone's user answers as DeviceState says.
    /// </summary>
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new() => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(DeviceState.GetPermission(GetType(), false));

            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(DeviceState.GetPermission(GetType(), true));
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }
}
