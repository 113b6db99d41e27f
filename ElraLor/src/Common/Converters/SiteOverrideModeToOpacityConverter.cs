/*
 * Dims the site mode buttons that are not active, using the same parameter codes and mode groups
 * as SiteOverrideModeToIconConverter. Keep both converters in step so that each button's icon and
 * opacity agree.
 */
using ElraLor.Common.Constants;
using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the opacity value depending on operation mode of site
    /// </summary>
    public class SiteOverrideModeToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Get the opacity value for given operation mode
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int; null or another boxed type makes this unboxing cast
            // throw.
            var overrideMode = (int)value;
            var operationType = System.Convert.ToInt16 (parameter);

            // Every button starts dimmed at 0.4. With no default case, a parameter outside 1 to 4
            // keeps that value.
            double opacity = 0.4;
            switch (operationType)
            {
                case 1:
                    // Only the Schedule override lights this button. A site in Eco mode returns
                    // 0.4 here even if a schedule exists.
                    if (overrideMode == (int)Model.Utils.AllModes.Schedule)
                        opacity = 1;
                    break;
                case 2:
                    // Worked example: ImmerseEco with parameter 2 returns 1, and the same mode
                    // with parameter 4 returns 0.4.
                    if (overrideMode == (int)Model.Utils.AllModes.Eco || overrideMode == (int)Model.Utils.AllModes.ImmerseEco || overrideMode == (int)Model.Utils.AllModes.SwimSpaEco)
                    {
                        opacity = 1;
                    }
                    break;
                case 3:
                    if (overrideMode == (int)Model.Utils.AllModes.Comfort || overrideMode == (int)Model.Utils.AllModes.ImmerseComfort || overrideMode == (int)Model.Utils.AllModes.SwimSpaComfort)
                    {
                        opacity = 1;
                    }
                    break;
                case 4:
                    // All three Away variants light the Away button.
                    if (overrideMode == (int)Model.Utils.AllModes.Away || overrideMode == (int)Model.Utils.AllModes.ImmerseAway || overrideMode == (int)Model.Utils.AllModes.SwimSpaAway)
                    {
                        opacity = 1;
                    }
                    break;
            }
            return opacity;
        }

        /// <summary>
        /// Method not supported
        /// </summary>
        public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException ();
        }
    }
}
