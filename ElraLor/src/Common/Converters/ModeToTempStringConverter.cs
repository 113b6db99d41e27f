using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Shows the target temperature for the zone's current mode. It appends "°C" unless the
    /// parameter says otherwise.
    /// </summary>
    public class ModeToTempStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var zoneSetting = (DirectZoneSetting)value;
            bool getTempWithDegree = true;

            // A non-null parameter that does not parse as a bool sets getTempWithDegree to false,
            // so no unit is shown.
            if (parameter != null)
                bool.TryParse(parameter.ToString(),out getTempWithDegree);

            // "--" covers a null setting, a missing period, the off period and unknown modes. The
            // unit is still appended, giving "--°C".
            var result = "--";
            if (zoneSetting != null)
            {
                switch (zoneSetting.CurrentMode)
                {
                    // CT_UT_SCHEDULE
                    case 0:
                        {
                            // Really evaluate the right schedule
                            var currentPeriod = zoneSetting.DirectSchedule?.CurrentPeriod;
                            if (currentPeriod != null)
                            {
                                // Period modes use 0 away, 1 eco and 2 comfort. This differs from
                                // the zone mode numbers below.
                                switch (currentPeriod.Mode)
                                {
                                    case 0:
                                        {
                                            // Away shows the fixed literal 7, not a value stored
                                            // on the zone.
                                            result = 7.ToString();
                                            break;
                                        }
                                    case 1:
                                        {
                                            result = zoneSetting.EcoTemp.ToString();
                                            break;
                                        }
                                    case 2:
                                        {
                                            result = zoneSetting.ComfortTemp.ToString();
                                            break;
                                        }
                                    default:
                                        {
                                            // The off period (3) and unknown period modes show no
                                            // temperature.
                                            result = "--";
                                            break;
                                        }
                                }

                            }
                            else
                            {
                                result = "--";
                            }
                            break;
                        }
                    // CT_UT_AWAY
                    case 1:
                    // CT_SB_AWAY
                    case 2:
                    // CT_SB_AWAY_REMINDER
                    case 3:
                        {
                            // Away modes show the same fixed 7 as an away schedule period.
                            result = 7.ToString();
                            break;
                        }
                    // CT_UT_CMF
                    case 4:
                    // CT_SB_CMF
                    case 5:
                    // CT_SB_CMF_REMINDER
                    case 6:
                        {
                            result = zoneSetting.ComfortTemp.ToString();
                            break;
                        }
                    // CT_UT_ECO
                    case 7:
                    // CT_SB_ECO
                    case 8:
                    // CT_SB_ECO_REMINDER
                    case 9:
                        {
                            result = zoneSetting.EcoTemp.ToString();
                            break;
                        }
                    default:
                        {
                            result = "--";
                            break;
                        }
                }

            }
            if (getTempWithDegree)
            {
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
