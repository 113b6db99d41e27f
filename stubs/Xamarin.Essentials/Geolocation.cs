// Stand-in for Xamarin.Essentials' Geolocation: the phone's position, which the stand-in phone sets.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }

        public TimeSpan Timeout { get; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        /// The platform's part: the phone's current position, or null when it has no location.
        public static Location DeviceLocation { get; set; }

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return Task.FromResult(DeviceLocation);
        }
    }
}
