/*
 * Turns a DateTime into a short relative-age label by comparing it with the current UTC time and
 * picking a bucket: just now, minutes, hours, yesterday, whole weeks near 7, 14 or 21 days, days,
 * months of 30 days, then years of 365 days. Some labels come from localized resources and others
 * are fixed English abbreviations.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    public class DateTimeToTimeAgoConverter : IValueConverter
    {
        /// <summary>
        /// Every constant is a number of seconds, so each one can be compared directly with
        /// TotalSeconds; MONTH is a flat 30 days.
        /// </summary>
        private const int SECOND = 1;
        private const int MINUTE = 60;
        private const int HOUR = 60 * MINUTE;
        private const int DAY = 24 * HOUR;
        private const int MONTH = 30 * DAY;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dateTime = (DateTime)value;

            // The ticks are subtracted without checking DateTime.Kind, so the value is treated as
            // if it were UTC.
            var ts = new TimeSpan(DateTime.UtcNow.Ticks - dateTime.Ticks);
            // The absolute value lets a time in the future fall into the same buckets as one in
            // the past.
            double delta = Math.Abs(ts.TotalSeconds);



            if (delta < 2 * MINUTE)
                return Resx.LanguageResources.JustNow;

            // Uses the minutes component, for example 5 minutes 40 seconds gives "5" followed by
            // the Mins resource.
            if (delta < 60 * MINUTE)
                return ts.Minutes + Resx.LanguageResources.Mins;

            if (delta < 120 * MINUTE)
                return "1hr";

            if (delta < 24 * HOUR)
                return ts.Hours + "hrs";

            if (delta < 48 * HOUR)
                return Resx.LanguageResources.Yesterday;

            // Only the two-day windows around 7, 14 and 21 days get week labels; for example, 10
            // days falls through and gives "10d".
            if (delta > 6 * DAY && delta < 8 * DAY)
            {
                return "1w";
            }
            if (delta > 13 * DAY && delta < 15 * DAY)
            {
                return "2w";
            }
            if (delta > 20 * DAY && delta < 22 * DAY)
            {
                return "3w";
            }

            if (delta < 30 * DAY)
                return ts.Days + "d";

            if (delta < 12 * MONTH)
            {
                // For example, 95 days gives floor(95 / 30) = 3, so the label is "3m"; 30 to 59
                // days gives "1m".
                int months = (int)Math.Floor((double)ts.Days / 30);
                return months <= 1 ? "1m" : months + "m";
            }
            else
            {
                // Reached from 360 days upward, so 360 to 729 days gives "1y" and 800 days gives
                // "2y".
                int years = (int)Math.Floor((double)ts.Days / 365);
                return years <= 1 ? "1y" : years + "y";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
