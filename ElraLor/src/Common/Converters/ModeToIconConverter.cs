using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Maps a zone's CurrentMode to an icon name. Schedule mode uses the current period's mode
    /// instead. Keep the mode numbers in step with ModeToStringConverter and
    /// ModeToTempStringConverter.
    /// </summary>
    public class ModeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // A null value throws when CurrentMode is read.
            DirectZoneSetting zoneSetting = (DirectZoneSetting)value;

            switch (zoneSetting.CurrentMode)
            {
                // CT_UT_SCHEDULE
                case 0:
                    {
                        // Really evaluate the right schedule
                        DirectSchedulePeriod currentPeriod = zoneSetting.DirectSchedule?.CurrentPeriod;
                        // The name stays empty when there is no current period or its mode is
                        // outside 0 to 3.
                        string res = "";
                        if (currentPeriod != null)
                        {
                            // Period modes use their own numbering, in which 1 is eco and 2 is
                            // comfort. They do not match the zone mode numbers below. The off icon
                            // can only come from a schedule period.
                            switch (currentPeriod.Mode)
                            {
                                // SCH_AWAY
                                case 0:
                                    {
                                        res = "ic_small_away";
                                        break;
                                    }
                                // CT_ECO_TEMP
                                case 1:
                                    {
                                        res = "ic_small_eco";
                                        break;
                                    }
                                // SCH_CMF
                                case 2:
                                    {
                                        res = "ic_small_comfort";
                                        break;
                                    }
                                // SCH_OFF
                                case 3:
                                    {
                                        res = "ic_small_off";
                                        break;
                                    }
                            }
                        }
                        return res;
                    }
                // CT_UT_AWAY
                case 1:
                // CT_SB_AWAY
                case 2:
                // CT_SB_AWAY_REMINDER
                case 3:
                    {
                        // Modes 1 to 3 share the away icon, 4 to 6 share comfort, and 7 to 9 share
                        // eco.
                        return "ic_small_away";
                    }
                // CT_UT_CMF
                case 4:
                // CT_SB_CMF
                case 5:
                // CT_SB_CMF_REMINDER
                case 6:
                    {
                        return "ic_small_comfort";
                    }

                // CT_UT_ECO
                case 7:
                // CT_SB_ECO
                case 8:
                // CT_SB_ECO_REMINDER
                case 9:
                    {
                        return "ic_small_eco";
                    }
                // An unknown mode gives an empty name rather than throwing.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
