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
            // A null value throws when CurrentMode is read. The mode numbers must stay in step
            // with ModeToIconConverter.
            DirectZoneSetting zoneSetting = (DirectZoneSetting)value;
            switch (zoneSetting.CurrentMode)
            {
                // CT_UT_SCHEDULE
                case 0:
                    {
                        // Really evaluate the right schedule
                        DirectSchedulePeriod currentPeriod = zoneSetting.DirectSchedule?.CurrentPeriod;
                        // The text stays empty when there is no current period or its mode is
                        // outside 0 to 3.
                        string res = "";
                        if (currentPeriod != null)
                        {
                            // Period modes are numbered differently from zone modes: 0 away, 1
                            // eco, 2 comfort, 3 off.
                            switch (currentPeriod.Mode)
                            {
                                // SCH_AWAY
                                case 0:
                                    {
                                        res = Resx.LanguageResources.away;
                                        break;
                                    }
                                // CT_ECO_TEMP
                                case 1:
                                    {
                                        res = Resx.LanguageResources.eco;
                                        break;
                                    }
                                // SCH_CMF
                                case 2:
                                    {
                                        res = Resx.LanguageResources.comfort;
                                        break;
                                    }
                                // SCH_OFF
                                case 3:
                                    {
                                        res = Resx.LanguageResources.off;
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
                        // Modes 1 to 3 all read as away, 4 to 6 as comfort, and 7 to 9 as eco.
                        return Resx.LanguageResources.away;
                    }
                // CT_UT_CMF
                case 4:
                // CT_SB_CMF
                case 5:
                // CT_SB_CMF_REMINDER
                case 6:
                    {
                        return Resx.LanguageResources.comfort;
                    }

                // CT_UT_ECO
                case 7:
                // CT_SB_ECO
                case 8:
                // CT_SB_ECO_REMINDER
                case 9:
                    {
                        return Resx.LanguageResources.eco;
                    }
                // An unknown mode gives an empty string rather than throwing.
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
