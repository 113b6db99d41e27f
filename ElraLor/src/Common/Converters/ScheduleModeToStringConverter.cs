/*
 * Turns a schedule mode number into its localized label for display. Eco, Comfort, Away and
 * Shutdown each map to a LanguageResources string, and other values map to an empty string. The
 * converter works one way only.
 */
using ElraLor.Resx;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the string value for an schedule mode
    /// </summary>
    public class ScheduleModeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Returns string based on value (mode) 
        /// </summary>
        public object Convert (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value becomes 0 here, and numeric strings or enums are converted as well.
            var mode = System.Convert.ToInt32 (value);

            string result = string.Empty;

            switch (mode)
            {
                case (int)Common.Constants.ScheduleMode.Away:
                    // The culture argument is not used; the text comes from the LanguageResources
                    // properties.
                    result = LanguageResources.away;
                    break;
                case (int)Common.Constants.ScheduleMode.Eco:
                    result = LanguageResources.eco;
                    break;
                case (int)Common.Constants.ScheduleMode.Comfort:
                    result = LanguageResources.comfort;
                    break;
                case (int)Common.Constants.ScheduleMode.Shutdown:
                    // Shutdown is shown with the resource named "off".
                    result = LanguageResources.off;
                    break;
                // Unknown modes fall through and keep the empty string.
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Method not implemented.
        /// </summary>
        public object ConvertBack (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because this throws, any binding that uses this converter must not write back.
            throw new System.NotImplementedException ();
        }
    }
}
