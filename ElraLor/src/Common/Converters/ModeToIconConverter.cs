/*
 * Maps a zone's current appliance mode to the name of a small icon image. Timer mode looks at the
 * period that is currently active in the zone's schedule and uses that period's mode. The three
 * away, comfort and eco variants each share one icon. Any other mode, and a timer zone that has no
 * current period or an unknown period mode, gives an empty name.
 */
using ElraLor.Common.Constants;
using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class ModeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The bound value must be a DirectZoneSetting; a binding to any other type fails at
            // this cast.
            DirectZoneSetting zoneSetting = (DirectZoneSetting)value;

            // CurrentMode is a short, so each enum case is cast to short to be compared with it.
            switch (zoneSetting.CurrentMode)
            {
                // CT_UT_SCHEDULE
                case (short)ApplianceMode.Timer:
                    {
                        // Really evaluate the right schedule
                        DirectSchedulePeriod currentPeriod = zoneSetting.DirectSchedule?.CurrentPeriod;
                        // Stays empty when the schedule or its current period is null, or when the
                        // period mode matches none of the four cases below.
                        string res = "";
                        if (currentPeriod != null)
                        {
                            switch (currentPeriod.Mode)
                            {
                                // SCH_AWAY
                                case (short)ScheduleMode.Away:
                                    {
                                        res = "ic_small_away";
                                        break;
                                    }
                                // CT_ECO_TEMP
                                case (short)ScheduleMode.Eco:
                                    {
                                        res = "ic_small_eco";
                                        break;
                                    }
                                // SCH_CMF
                                case (short)ScheduleMode.Comfort:
                                    {
                                        res = "ic_small_comfort";
                                        break;
                                    }
                                // SCH_OFF
                                case (short)ScheduleMode.Shutdown:
                                    {
                                        res = "ic_small_off";
                                        break;
                                    }
                            }
                        }
                        // Timer mode returns from here, so the outer cases below are not reached
                        // for it.
                        return res;
                    }
                // CT_UT_AWAY
                case (short)ApplianceMode.AwayNow:
                // CT_SB_AWAY
                case (short)ApplianceMode.AwayConstant:
                // CT_SB_AWAY_REMINDER
                case (short)ApplianceMode.AwayTimed:
                    {
                        // The now, constant and timed away variants differ only in how long they
                        // last, and all of them show the same icon.
                        return "ic_small_away";
                    }
                // CT_UT_CMF
                case (short)ApplianceMode.ComfortNow:
                // CT_SB_CMF
                case (short)ApplianceMode.ComfortConstant:
                // CT_SB_CMF_REMINDER
                case (short)ApplianceMode.ComfortTimed:
                    {
                        // All three comfort variants share one icon.
                        return "ic_small_comfort";
                    }

                // CT_UT_ECO
                case (short)ApplianceMode.EcoNow:
                // CT_SB_ECO
                case (short)ApplianceMode.EcoConstant:
                // CT_SB_ECO_REMINDER
                case (short)ApplianceMode.EcoTimed:
                    {
                        // All three eco variants share one icon.
                        return "ic_small_eco";
                    }
                default:
                    // An unrecognized mode gives an empty image name, so no icon is shown.
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
