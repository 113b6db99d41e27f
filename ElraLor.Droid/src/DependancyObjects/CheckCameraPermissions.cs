/*
 * Reports whether the app may use the camera: on Android 6.0 and later it asks the permission
 * checker about the camera permission, using the main activity as context.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using ElraLor.Common.DependancyService;
using System;

namespace ElraLor.Droid.DependancyObjects
{

    public class CheckCameraPermissions : ICheckCameraPermissions
    {

        public bool IsCameraServiceEnabled()
        {
            // For versions starting Android 6.0
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                Boolean result = PermissionChecker.CheckSelfPermission(MainActivity.Instance, Android.Manifest.Permission.Camera) == PermissionChecker.PermissionGranted;
                if (result)
                {
                    return true;
                }
                else
                    return false;

            }
            // Before API level 23, permissions are granted at install time, so no runtime check is
            // made.
            return true;


        }

    }
}
