/*
 * Dims the zone mode buttons that are not active, using the same parameter codes and mode groups
 * as ZoneOverrideModeToIconConverter, with the value being the zone's DirectZoneSetting. Keep both
 * converters in step so each button's image and opacity agree.
 */
using ElraLor.Common.Constants;
using ElraLor.Model;
using System;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the opacity value depending on operation mode of zone
    /// </summary>
    public class ZoneOverrideModeToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Get the opacity value for given operation mode
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a reference cast: null passes through, but a value of another type throws
            // InvalidCastException.
            var currentZoneSetting = (DirectZoneSetting)value;
            var operationType = System.Convert.ToInt16 (parameter);

            // Buttons start dimmed at 0.4. With no default case, a parameter outside 1 to 4 or a
            // null setting keeps that value.
            double opacity = 0.4;
            switch (operationType)
            {
                case 1:
                    // Only CurrentMode is compared. In Schedule mode only this button is lit, even
                    // when the current period is Eco or Comfort.
                    if (currentZoneSetting != null && currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.Schedule)
                        opacity = 1;
                    break;
                case 2:
                    // Worked example: a zone in SwimSpaEco returns 1 for parameter 2 and 0.4 for
                    // parameters 1, 3 and 4.
                    if (currentZoneSetting != null && (currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.Eco || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.ImmerseEco || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.SwimSpaEco))
                    {
                        opacity = 1;
                    }
                    break;
                case 3:
                    if (currentZoneSetting != null && (currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.Comfort || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.ImmerseComfort || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.SwimSpaComfort))
                    {
                        opacity = 1;
                    }
                    break;
                case 4:
                    // All three Away variants light the Away button.
                    if (currentZoneSetting != null && (currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.Away || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.ImmerseAway || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.SwimSpaAway))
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
