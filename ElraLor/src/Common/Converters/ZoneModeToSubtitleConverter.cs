/*
 * Chooses the localized helper text under a zone's title. Direct modes map by family: the Away
 * variants share the away text, the Comfort variants the comfort text, and the Eco variants the
 * eco text. In Schedule mode the current period's mode picks the text, so the subtitle follows the
 * active period.
 */
using ElraLor.Model;
using System;
using Xamarin.Forms;
using ElraLor.Resx;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets the subtitle depending on operation mode
    /// </summary>
    public class ZoneModeToSubtitleConverter : IValueConverter
    {
        /// <summary>
        /// Get the subtitle for given zone and setting
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gives an empty subtitle, and a value of another type throws
            // InvalidCastException.
            DirectZoneSetting currentZoneSetting = (DirectZoneSetting)value;
            // The empty string remains for a null setting, an unlisted mode, or a schedule that
            // has no current period.
            string subTitle = string.Empty;
            if (currentZoneSetting != null)
            {
                switch (currentZoneSetting.CurrentMode)
                {
                    case (int)Model.Utils.AllModes.Schedule:
                        // The null-conditional read means a missing schedule leaves the subtitle
                        // empty instead of throwing.
                        DirectSchedulePeriod currentSchedulePeriod = currentZoneSetting.DirectSchedule?.CurrentPeriod;
                        if (currentSchedulePeriod != null)
                        {
                            switch (currentSchedulePeriod.Mode)
                            {
                                // Worked example: CurrentMode Schedule with a current period of
                                // Away gives the same away text as choosing Away directly.
                                case (short)Common.Constants.ScheduleMode.Away:
                                    subTitle = LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                                    break;
                                case (short)Common.Constants.ScheduleMode.Eco:
                                    subTitle = LanguageResources.SelectTheEcoTemperature;
                                    break;
                                case (short)Common.Constants.ScheduleMode.Comfort:
                                    subTitle = LanguageResources.SelectTheComfortTemperature;
                                    break;
                                // The switched-off text is reachable only through a scheduled
                                // Shutdown period; the direct-mode cases below have no shutdown
                                // entry.
                                case (short)Common.Constants.ScheduleMode.Shutdown:
                                    subTitle = LanguageResources.ProductsAreSwitchedOff;
                                    break;
                            }
                        }
                        break;

                    // All three Away variants share one text.
                    case (int)Model.Utils.AllModes.Away:
                    case (int)Model.Utils.AllModes.ImmerseAway:
                    case (int)Model.Utils.AllModes.SwimSpaAway:
                        subTitle = LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                        break;

                    // Comfort, ImmerseComfort and SwimSpaComfort all prompt for the comfort
                    // temperature.
                    case (int)Model.Utils.AllModes.Comfort:
                    case (int)Model.Utils.AllModes.ImmerseComfort:
                    case (int)Model.Utils.AllModes.SwimSpaComfort:
                        subTitle = LanguageResources.SelectTheComfortTemperature;
                        break;

                    // The Eco variants prompt for the eco temperature in the same way.
                    case (int)Model.Utils.AllModes.Eco:
                    case (int)Model.Utils.AllModes.ImmerseEco:
                    case (int)Model.Utils.AllModes.SwimSpaEco:
                        subTitle = LanguageResources.SelectTheEcoTemperature;
                        break;
                }
            }
            // The culture argument is unused; the text comes from the LanguageResources
            // properties.
            return subTitle;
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
