/*
 * Decides whether a zone tile shows its off or away overlay. It is true in exactly the cases where
 * ZoneModeToOffAwayImageConverter returns a non-empty image name: any Away variant, or Schedule
 * mode whose current period is Away or Shutdown.
 */
using ElraLor.Model;
using System;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the off or away visibility on tile
    /// </summary>
    public class ZoneModeToOffAwayVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Get the off or away visibility for given zone and setting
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
                        // If the schedule or its current period is missing, the result stays
                        // false.
                        DirectSchedulePeriod currentSchedulePeriod = currentZoneSetting.DirectSchedule?.CurrentPeriod;
                        if (currentSchedulePeriod != null)
                        {
                            switch (currentSchedulePeriod.Mode)
                            {
                                // Away and Shutdown periods both show the overlay, although the
                                // image converter gives each a different graphic.
                                case (short)Common.Constants.ScheduleMode.Away:
                                case (short)Common.Constants.ScheduleMode.Shutdown:
                                    isVisible = true;
                                    break;
                                // These Eco and Comfort cases set the same false the method starts
                                // with; they only make the choice explicit.
                                case (short)Common.Constants.ScheduleMode.Eco:
                                case (short)Common.Constants.ScheduleMode.Comfort:
                                    isVisible = false;
                                    break;
                            }
                        }
                        break;

                    // All three Away variants show the overlay.
                    case (int)Model.Utils.AllModes.Away:
                    case (int)Model.Utils.AllModes.ImmerseAway:
                    case (int)Model.Utils.AllModes.SwimSpaAway:
                        isVisible = true;
                        break;

                    // These listed modes are false, and any mode with no case here is false as
                    // well through the initial value.
                    case (int)Model.Utils.AllModes.Comfort:
                    case (int)Model.Utils.AllModes.ImmerseComfort:
                    case (int)Model.Utils.AllModes.SwimSpaComfort:
                    case (int)Model.Utils.AllModes.Eco:
                    case (int)Model.Utils.AllModes.ImmerseEco:
                    case (int)Model.Utils.AllModes.SwimSpaEco:
                        isVisible = false;
                        break;
                }
            }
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
