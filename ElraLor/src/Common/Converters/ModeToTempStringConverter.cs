/*
 * Formats the target temperature of a zone as text. It resolves the effective mode the same way as
 * the mode converters, following the active schedule period in timer mode. Away gives a fixed 7,
 * comfort and eco read the zone's ComfortTemp and EcoTemp, and anything else gives "--". By
 * default a degree Celsius suffix is appended, and the converter parameter can turn it off.
 */
using ElraLor.Common.Constants;
using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class ModeToTempStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var zoneSetting = (DirectZoneSetting)value;
            // Keeps the suffix on when no parameter is given at all.
            bool getTempWithDegree = true;

            // bool.TryParse sets the out value to false when it fails, so any parameter that is
            // not "true" removes the suffix, "false" as well as unparsable text.
            if (parameter != null)
                bool.TryParse(parameter.ToString(),out getTempWithDegree);

            // A null zoneSetting skips the switch and keeps this placeholder, which then still
            // gets the suffix.
            var result = "--";
            if (zoneSetting != null)
            {
                switch (zoneSetting.CurrentMode)
                {
                    // CT_UT_SCHEDULE
                    case (short)ApplianceMode.Timer:
                        {
                            // Really evaluate the right schedule
                            var currentPeriod = zoneSetting.DirectSchedule?.CurrentPeriod;
                            if (currentPeriod != null)
                            {
                                switch (currentPeriod.Mode)
                                {
                                    case (short)ScheduleMode.Away:
                                        {
                                            // Away uses a fixed 7 and not a field of the zone.
                                            result = 7.ToString();
                                            break;
                                        }
                                    case (short)ScheduleMode.Eco:
                                        {
                                            // The number is formatted by ToString with no format
                                            // given, so its appearance depends on the type and
                                            // value of EcoTemp.
                                            result = zoneSetting.EcoTemp.ToString();
                                            break;
                                        }
                                    case (short)ScheduleMode.Comfort:
                                        {
                                            result = zoneSetting.ComfortTemp.ToString();
                                            break;
                                        }
                                    // A shutdown period, and any other period mode, has no
                                    // temperature to show.
                                    default:
                                        {
                                            result = "--";
                                            break;
                                        }
                                }

                            }
                            else
                            {
                                // Timer mode with no schedule or no current period also shows the
                                // placeholder.
                                result = "--";
                            }
                            break;
                        }
                    // CT_UT_AWAY
                    case (short)ApplianceMode.AwayNow:
                    // CT_SB_AWAY
                    case (short)ApplianceMode.AwayConstant:
                    // CT_SB_AWAY_REMINDER
                    case (short)ApplianceMode.AwayTimed:
                        {
                            // Every away variant shows the same fixed 7 as an away schedule
                            // period.
                            result = 7.ToString();
                            break;
                        }
                    // CT_UT_CMF
                    case (short)ApplianceMode.ComfortNow:
                    // CT_SB_CMF
                    case (short)ApplianceMode.ComfortConstant:
                    // CT_SB_CMF_REMINDER
                    case (short)ApplianceMode.ComfortTimed:
                        {
                            result = zoneSetting.ComfortTemp.ToString();
                            break;
                        }
                    // CT_UT_ECO
                    case (short)ApplianceMode.EcoNow:
                    // CT_SB_ECO
                    case (short)ApplianceMode.EcoConstant:
                    // CT_SB_ECO_REMINDER
                    case (short)ApplianceMode.EcoTimed:
                        {
                            result = zoneSetting.EcoTemp.ToString();
                            break;
                        }
                    default:
                        {
                            // An unrecognized mode shows the placeholder.
                            result = "--";
                            break;
                        }
                }

            }
            if (getTempWithDegree)
            {
                // For example, a ComfortTemp of 21 gives "21°C", and the placeholder becomes
                // "--°C".
                result = $"{result}{"°C"}";
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
