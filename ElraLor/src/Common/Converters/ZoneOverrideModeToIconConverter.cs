/*
 * Chooses the icon for each button in a zone's mode selector. The parameter picks the button (1
 * Schedule, 2 Eco, 3 Comfort, 4 Away), and the binding value is the whole DirectZoneSetting rather
 * than an int. The active button gets a solid image and the others get semi images. A null setting
 * makes every button semi instead of throwing.
 */
using ElraLor.Common.Constants;
using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the stlye sheet value for operation mode of the zone
    /// </summary>
    public class ZoneOverrideModeToIconConverter : IValueConverter
    {
        /// <summary>
        /// Get the style sheet for given operation mode
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a reference cast: null passes through, but a value of another type throws
            // InvalidCastException.
            var currentZoneSetting = (DirectZoneSetting)value;
            // A parameter string such as "4" is parsed here. A null parameter gives 0 and returns
            // an empty name.
            var operationType = System.Convert.ToInt16 (parameter);

            // This empty name is the result for any parameter outside 1 to 4.
            string strSolidModeImage = "";
            switch (operationType)
            {
                case 1:
                    // Each branch checks for null before reading CurrentMode, so a missing setting
                    // gives the semi image.
                    if (currentZoneSetting != null && currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.Schedule)
                    {
                        strSolidModeImage = "ic_schedule_solid";
                    }
                    else
                    {
                        strSolidModeImage = "ic_schedule_semi";
                    }
                    break;

                case 2:
                    // Worked example: a zone in ImmerseEco gives "ic_eco_solid" for parameter 2
                    // and "ic_comfort_semi" for parameter 3.
                    if (currentZoneSetting != null && (currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.Eco || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.ImmerseEco || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.SwimSpaEco))
                    {
                        strSolidModeImage = "ic_eco_solid";
                    }
                    else
                    {
                        strSolidModeImage = "ic_eco_semi";
                    }
                    break;

                case 3:
                    // The check uses CurrentMode only. A zone in Schedule mode whose current
                    // period is Comfort still shows this button as semi.
                    if (currentZoneSetting != null && (currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.Comfort || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.ImmerseComfort || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.SwimSpaComfort))
                    {
                        strSolidModeImage = "ic_comfort_solid";
                    }
                    else
                    {
                        strSolidModeImage = "ic_comfort_semi";
                    }
                    break;
                case 4:
                    if (currentZoneSetting != null && (currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.Away || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.ImmerseAway || currentZoneSetting.CurrentMode == (int)Model.Utils.AllModes.SwimSpaAway))
                    {
                        strSolidModeImage = "ic_away_solid";
                    }
                    else
                    {
                        // The inactive Away image has a different base name from the active one,
                        // so renaming either image means editing this pair.
                        strSolidModeImage = "ic_holiday_semi";
                    }
                    break;

                default:
                    break;
            }

            return strSolidModeImage;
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
