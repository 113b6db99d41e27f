/*
 * Reports whether the device can supply a location and lets the user change that. The check asks
 * the system location manager about its GPS and network providers, and the enable call opens the
 * system location settings screen.
 */
using Android.Content;
using Android.Locations;
using ElraLor.Common.DependancyService;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(ElraLor.Droid.DependancyObjects.LocationService))]

namespace ElraLor.Droid.DependancyObjects
{
    public class LocationService : ILocationService
    {
        public bool IsGlobalLocationServiceEnabled()
        {
            LocationManager locationManager = (LocationManager)MainActivity.Instance.GetSystemService(Context.LocationService);

            var providerGps = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
            var providerNetwork = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
            if (providerGps || providerNetwork)
            {
                return true;
            }
            return false;
        }

        public bool EnableLocationService()
        {
            try
            {
                var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                var current = MainActivity.Instance;
                current.StartActivity(intent);
                // True only means the settings screen was launched, not that the user turned
                // location on. Any launch failure returns false.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
