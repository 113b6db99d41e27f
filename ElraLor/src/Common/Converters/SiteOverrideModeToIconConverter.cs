/*
 * Chooses the icon for each button in the site mode selector. The converter parameter picks the
 * button (1 Schedule, 2 Eco, 3 Comfort, 4 Away) and the binding value is the site's override mode
 * as an int. The button whose mode is active gets a solid or white image, and the others get a
 * semi image. The Immerse and SwimSpa variants of Eco, Comfort and Away light the same button as
 * the plain mode.
 */
using ElraLor.Common.Constants;
using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the stlye sheet value for operation mode of the sites
    /// </summary>
    public class SiteOverrideModeToIconConverter : IValueConverter
    {
        /// <summary>
        /// Get the style sheet for given operation mode
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is an unboxing cast, so the value must be a boxed int; a boxed short or null
            // throws.
            var overrideMode = (int)value;
            // A parameter string such as "3" is parsed here. A null parameter gives 0 and falls to
            // the default branch.
            var operationType = System.Convert.ToInt16 (parameter);

            // This empty name is returned for any parameter outside 1 to 4.
            string strSolidModeImage = "";

            switch (operationType)
            {
                case 1:
                    // For this button, the site override mode Schedule marks
                    // the schedule as active.
                    if (overrideMode == (int)Model.Utils.AllModes.Schedule)
                    {
                        // The active Schedule button uses a white image, while the active mode
                        // buttons below use solid images.
                        strSolidModeImage = "ic_schedule_white";
                    }
                    else
                    {
                        strSolidModeImage = "ic_schedule_white_semi";
                    }
                    break;

                case 2:

                    // Worked example: SwimSpaEco with parameter 2 gives "ic_eco_solid", but with
                    // parameter 3 it gives "ic_comfort_white_semi".
                    if (overrideMode == (int)Model.Utils.AllModes.Eco || overrideMode == (int)Model.Utils.AllModes.ImmerseEco || overrideMode == (int)Model.Utils.AllModes.SwimSpaEco)
                    {
                        strSolidModeImage = "ic_eco_solid";
                    }
                    else
                    {
                        strSolidModeImage = "ic_eco_white_semi";
                    }
                    break;

                case 3:


                    if (overrideMode == (int)Model.Utils.AllModes.Comfort || overrideMode == (int)Model.Utils.AllModes.ImmerseComfort || overrideMode == (int)Model.Utils.AllModes.SwimSpaComfort)
                    {
                        strSolidModeImage = "ic_comfort_solid";
                    }
                    else
                    {
                        strSolidModeImage = "ic_comfort_white_semi";
                    }
                    break;
                case 4:

                    // Only the three Away variants make this button solid; every other mode,
                    // Schedule included, leaves it semi.
                    if (overrideMode == (int)Model.Utils.AllModes.Away || overrideMode == (int)Model.Utils.AllModes.ImmerseAway || overrideMode == (int)Model.Utils.AllModes.SwimSpaAway)
                    {
                        strSolidModeImage = "ic_away_solid";
                    }
                    else
                    {
                        strSolidModeImage = "ic_away_white_semi";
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
