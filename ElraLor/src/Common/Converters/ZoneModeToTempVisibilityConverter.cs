/*
 * Decides whether a zone tile shows its temperature controls. The Eco and Comfort variants show
 * them and the Away variants hide them. In Schedule mode the current period's mode decides. For
 * every listed mode, and for Schedule with a current period, the result is the opposite of
 * ZoneModeToOffAwayVisibilityConverter.
 */
using ElraLor.Model;
using System;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the temperature visibility of the appliances depending on operation mode
    /// </summary>
    public class ZoneModeToTempVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Get the temperature visibility for given zone and setting
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value returns false, and a value of another type throws InvalidCastException.
            DirectZoneSetting currentZoneSetting = (DirectZoneSetting)value;
            bool isVisible = false;
            if (currentZoneSetting != null)
            {
                switch (currentZoneSetting.CurrentMode)
                {
                    case (int)Model.Utils.AllModes.Schedule:
                        // If the schedule or its current period is missing, the controls stay
                        // hidden.
                        DirectSchedulePeriod currentSchedulePeriod = currentZoneSetting.DirectSchedule?.CurrentPeriod;
                        if (currentSchedulePeriod != null)
                        {
                            switch (currentSchedulePeriod.Mode)
                            {
                                // An Away period hides the controls. A Shutdown period has no case
                                // here and is hidden through the initial false.
                                case (short)Common.Constants.ScheduleMode.Away:
                                    isVisible = false;
                                    break;
                                // Worked example: CurrentMode Schedule with a current period of
                                // Eco returns true.
                                case (short)Common.Constants.ScheduleMode.Eco:
                                case (short)Common.Constants.ScheduleMode.Comfort:
                                    isVisible = true;
                                    break;
                            }
                        }
                        break;

                    // The Away variants hide the temperature, matching the overlay that
                    // ZoneModeToOffAwayVisibilityConverter shows for them.
                    case (int)Model.Utils.AllModes.Away:
                    case (int)Model.Utils.AllModes.ImmerseAway:
                    case (int)Model.Utils.AllModes.SwimSpaAway:
                        isVisible = false;
                        break;

                    // The Comfort and Eco families below both return true; they are split into two
                    // groups but give the same result.
                    case (int)Model.Utils.AllModes.Comfort:
                    case (int)Model.Utils.AllModes.ImmerseComfort:
                    case (int)Model.Utils.AllModes.SwimSpaComfort:
                        isVisible = true;
                        break;

                    case (int)Model.Utils.AllModes.Eco:
                    case (int)Model.Utils.AllModes.ImmerseEco:
                    case (int)Model.Utils.AllModes.SwimSpaEco:
                        isVisible = true;
                        break;
                }
            }
            // Any mode with no case above returns false.
            return isVisible;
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
