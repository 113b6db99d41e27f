/*
 * Dims the schedule-mode buttons that do not match the current mode. The binding value is the
 * mode, and the converter parameter says which button is asking: 1 Eco, 2 Comfort, 3 Away, 4
 * Shutdown. The matching button gets full opacity and every other button gets 0.4.
 */
using ElraLor.Model;
using System;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// The converter that gets the opacity value depending on operation mode
    /// </summary>
    public class ScheduleModeToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Get the opacity value for given operation mode
        /// </summary>
        public object Convert (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so the value must be a boxed short. A boxed int throws
            // InvalidCastException and null throws NullReferenceException.
            short mode = (short)value;
            // XAML usually passes the parameter as a string such as "2", which Convert.ToInt16
            // parses. A null parameter gives 0, which falls to the default branch and keeps the
            // result dim.
            short operationType = System.Convert.ToInt16 (parameter);

            // Worked example: with mode Comfort, parameter 2 returns 1, while parameters 1, 3 or 4
            // return 0.4.
            double opacity = 0.4;
            switch (operationType)
            {
                case 1:
                    if (mode == (short)Common.Constants.ScheduleMode.Eco) opacity = 1;
                    break;
                case 2:
                    if (mode == (short)Common.Constants.ScheduleMode.Comfort) opacity = 1;
                    break;
                case 3:
                    if (mode == (short)Common.Constants.ScheduleMode.Away) opacity = 1;
                    break;
                case 4:
                    if (mode == (short)Common.Constants.ScheduleMode.Shutdown) opacity = 1;
                    break;
                // A parameter outside 1 to 4 always returns the dimmed 0.4.
                default:
                    break;
            }
            return opacity;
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
