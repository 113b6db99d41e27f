/*
 * Maps a zone's current appliance mode to a localized mode name. For timer mode it uses the mode
 * of the schedule period that is currently active, and it treats the now, constant and timed
 * variants of away, comfort and eco alike. A mode it does not recognize, or a timer zone with no
 * current period, gives an empty string. Its cases follow the same layout as the icon converter,
 * so a new mode has to be added to both for the icon and the label to stay consistent.
 */
using ElraLor.Common.Constants;
using ElraLor.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class ModeToStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must supply a DirectZoneSetting; another type fails at this cast.
            DirectZoneSetting zoneSetting = (DirectZoneSetting)value;
            switch (zoneSetting.CurrentMode)
            {
                // CT_UT_SCHEDULE
                case (short)ApplianceMode.Timer:
                    {
                        // Really evaluate the right schedule
                        DirectSchedulePeriod currentPeriod = zoneSetting.DirectSchedule?.CurrentPeriod;
                        // Stays empty when there is no schedule or current period, or when the
                        // period's mode is not one of the four handled below.
                        string res = "";
                        if (currentPeriod != null)
                        {
                            switch (currentPeriod.Mode)
                            {
                                // SCH_AWAY
                                case (short)ScheduleMode.Away:
                                    {
                                        res = Resx.LanguageResources.away;
                                        break;
                                    }
                                // CT_ECO_TEMP
                                case (short)ScheduleMode.Eco:
                                    {
                                        res = Resx.LanguageResources.eco;
                                        break;
                                    }
                                // SCH_CMF
                                case (short)ScheduleMode.Comfort:
                                    {
                                        res = Resx.LanguageResources.comfort;
                                        break;
                                    }
                                // SCH_OFF
                                case (short)ScheduleMode.Shutdown:
                                    {
                                        // A shutdown period has a label of its own, although no
                                        // appliance mode below maps to off.
                                        res = Resx.LanguageResources.off;
                                        break;
                                    }
                            }
                        }
                        // Timer mode always returns here, whether or not a label was found.
                        return res;
                    }
                // CT_UT_AWAY
                case (short)ApplianceMode.AwayNow:
                // CT_SB_AWAY
                case (short)ApplianceMode.AwayConstant:
                // CT_SB_AWAY_REMINDER
                case (short)ApplianceMode.AwayTimed:
                    {
                        // The three away variants all show the same localized word.
                        return Resx.LanguageResources.away;
                    }
                // CT_UT_CMF
                case (short)ApplianceMode.ComfortNow:
                // CT_SB_CMF
                case (short)ApplianceMode.ComfortConstant:
                // CT_SB_CMF_REMINDER
                case (short)ApplianceMode.ComfortTimed:
                    {
                        // The three comfort variants all show the same localized word.
                        return Resx.LanguageResources.comfort;
                    }

                // CT_UT_ECO
                case (short)ApplianceMode.EcoNow:
                // CT_SB_ECO
                case (short)ApplianceMode.EcoConstant:
                // CT_SB_ECO_REMINDER
                case (short)ApplianceMode.EcoTimed:
                    {
                        // The three eco variants all show the same localized word.
                        return Resx.LanguageResources.eco;
                    }
                default:
                    // An unknown mode gives an empty label rather than an exception.
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
