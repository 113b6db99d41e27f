/*
 * Picks the background graphic for a zone tile that is off or away. The Away, ImmerseAway and
 * SwimSpaAway modes give "gr_holiday". In Schedule mode the current period decides: an Away period
 * gives "gr_holiday" and a Shutdown period gives "gr_away". Every other case gives an empty name.
 */
using ElraLor.Model;
using System;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the off or away image depending on operation mode
    /// </summary>
    public class ZoneModeToOffAwayImageConverter : IValueConverter
    {
        /// <summary>
        /// Get the off or away image for given zone and setting
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gives an empty name, and a non-DirectZoneSetting value throws
            // InvalidCastException.
            DirectZoneSetting currentZoneSetting = (DirectZoneSetting)value;
            string strImage = string.Empty;
            if (currentZoneSetting != null)
            {
                switch (currentZoneSetting.CurrentMode)
                {
                    case (int)Model.Utils.AllModes.Schedule:
                        // The null-conditional read makes a missing schedule return no image, the
                        // same as a missing current period.
                        DirectSchedulePeriod currentSchedulePeriod = currentZoneSetting.DirectSchedule?.CurrentPeriod;
                        if (currentSchedulePeriod != null)
                        {
                            switch (currentSchedulePeriod.Mode)
                            {
                                // A scheduled Away period uses the same image as a directly chosen
                                // Away mode.
                                case (short)Common.Constants.ScheduleMode.Away:
                                    strImage = "gr_holiday";
                                    break;
                                // The Shutdown period maps to "gr_away", and Eco or Comfort
                                // periods leave the name empty.
                                case (short)Common.Constants.ScheduleMode.Shutdown:
                                    strImage = "gr_away";
                                    break;
                            }
                        }
                        break;

                    // These stacked labels share one result, so all three Away variants give the
                    // holiday image.
                    case (int)Model.Utils.AllModes.Away:
                    case (int)Model.Utils.AllModes.ImmerseAway:
                    case (int)Model.Utils.AllModes.SwimSpaAway:
                        strImage = "gr_holiday";
                        break;
                }
            }
            return strImage;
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
