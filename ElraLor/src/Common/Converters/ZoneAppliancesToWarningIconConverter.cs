using System;
using System.Collections.Generic;
using System.Linq;
using ElraLor.Model;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that determines if warning icon is required or not based on connectivity of appliances
    /// </summary>
    public class ZoneAppliancesToWarningIconConverter : IValueConverter
    {
        /// <summary>
        /// Determines if warning icon is required or not
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast needs a List of DirectAppliance; a Collection or another type throws.
            List<DirectAppliance> appliances = (List<DirectAppliance>)value;
            // Null or empty input, or every appliance connected, returns an empty name so no
            // warning is drawn.
            string warningIcon = string.Empty;
            if (appliances != null && appliances.Count > 0)
            {
                bool isOnline = appliances.All (x => x.IsConnected);
                bool isOffline = appliances.All (x => !x.IsConnected);

                // All offline gives red; a mix of connected and disconnected gives yellow.
                if (isOnline)
                    warningIcon = string.Empty;
                else
                    if (isOffline)
                    warningIcon = "ic_danger_red";
                else
                    warningIcon = "ic_danger_yellow";
            }
            return warningIcon;
        }

        /// <summary>
        /// Method not supported
        /// </summary>
        public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException ();
    }
}
