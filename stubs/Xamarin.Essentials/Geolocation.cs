// Stand-in for Xamarin.Essentials 1.8.1 Geolocation: gives the location that Stub.DeviceState holds.
using System.Threading.Tasks;
using Xamarin.Essentials.Stub;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's current location.
    /// </summary>
    public static class Geolocation
    {
        /// <summary>
        /// The location set on the device. While location is off or no position is set, no fix
        /// arrives: the task does not complete, and the caller's own timeout decides.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) =>
            DeviceState.LocationOn && DeviceState.Location != null
                ? Task.FromResult(DeviceState.Location)
                : new TaskCompletionSource<Location>().Task;
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
