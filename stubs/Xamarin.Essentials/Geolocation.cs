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
        /// The location set on the device, or null when none is set or location is off.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) =>
            Task.FromResult(DeviceState.LocationOn ? DeviceState.Location : null);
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
