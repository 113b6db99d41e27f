/*
 * Derives a site's status icon from how many of its appliances are connected. Appliances from
 * every zone are pooled: all connected gives the ok icon, none connected gives the off icon, and
 * any mix gives the issue icon.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ElraLor.Model;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the site icon for site based on connectivity of its appliances
    /// </summary>
    public class ZoneAppliancesToSiteIconConverter : IValueConverter
    {
        /// <summary>
        /// Gets the site icon
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a Collection<DirectZone> or a subclass such as
            // ObservableCollection<DirectZone>; any other type throws InvalidCastException.
            Collection<DirectZone> zones = (Collection<DirectZone>)value;
            // The ok icon is also the result for a null value, an empty zone list or zones without
            // appliances.
            string siteOnlineIcon = "ic_hub_status_ok";

            if (zones != null && zones.Count > 0)
            {
                // SelectMany pools all zones' appliances into one list; it throws if any zone's
                // DirectAppliances is null.
                var appliances = zones.SelectMany (x => x.DirectAppliances).ToList ();
                if (appliances != null && appliances.Count > 0)
                {
                    // Worked example: 3 appliances with 2 connected make both checks false, so the
                    // result is "ic_hub_status_issue".
                    bool isOnline = appliances.All (x => x.IsConnected);
                    bool isOffline = appliances.All (x => !x.IsConnected);

                    if (isOnline)
                        siteOnlineIcon = "ic_hub_status_ok";
                    else
                    if (isOffline)
                        siteOnlineIcon = "ic_hub_status_off";
                    else
                        siteOnlineIcon = "ic_hub_status_issue";
                }
            }
            return siteOnlineIcon;
        }

        /// <summary>
        /// Method not supported
        /// </summary>
        public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException ();
    }
}
