using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ElraLor.Common.Utils;
using ElraLor.Common.Validation;
using ElraLor.Resx;

namespace ElraLor.Model
{
    /// <summary>
    /// Weekly heating schedule whose periods carry DayOfWeek 0 (Monday) to 6 (Sunday).
    /// </summary>
    public class DirectSchedule : ValidatableBase
    {
        public DirectSchedule()
        {
            DirectSchedulePeriods = new List<DirectSchedulePeriod>();
        }

        public Guid Id { get; set; }
        public Guid? SiteId { get; set; }
        public string SiteName { get; set; }


        private string _ScheduleName;

        [Required]
        public string ScheduleName
        {
            get
            {
                // A default schedule always shows the localized name, whatever was stored.
                if (IsDefault)
                    return LanguageResources.Default24;

                return _ScheduleName;
            }
            set { SetProperty(ref _ScheduleName, value); }
        }

        private string _ScheduleDescription;

        [Required]
        public string ScheduleDescription
        {
            get
            {
                if (IsDefault)
                    return LanguageResources.DefaultComfortSchedule;

                return _ScheduleDescription;
            }
            set { SetProperty(ref _ScheduleDescription, value); }
        }

        public bool IsDefault { get; set; }
        public List<DirectSchedulePeriod> DirectSchedulePeriods { get; set; }

        /// <summary>
        /// Period in force now in the site's time zone: the latest period today starting at or
        /// before now. It returns null if today has none yet, and earlier days are not searched.
        /// </summary>
        public DirectSchedulePeriod CurrentPeriod
        {
            get
            {
                var now = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow);
                var minsFromMidnight = now.TimeOfDay.TotalMinutes;
                // Shifts DayOfWeek so Monday is 0. For example, Sunday (0) becomes (0 + 6) % 7 =
                // 6.
                var dayOfWeek = ((int)now.DayOfWeek + 6) % 7;


                var currentPeriod = DirectSchedulePeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderByDescending(x => x.StartTime).FirstOrDefault(x => x.StartTime <= minsFromMidnight);

                // Returns a clone, so edits to the result do not change the stored period.
                return currentPeriod?.Clone();
            }
        }


        /// <summary>
        /// Period that follows the current one, wrapping from Sunday (6) to Monday (0). It depends
        /// on CurrentPeriod; a day with no periods moves on to the next day.
        /// </summary>
        public DirectSchedulePeriod NextPeriod
        {
            get
            {
                var now = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow);
                var minsFromMidnight = now.TimeOfDay.TotalMinutes;

                var dayOfWeek = ((int)now.DayOfWeek + 6) % 7;

                var currentDayPeriods = DirectSchedulePeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderByDescending(x => x.StartTime);
                var latestPeriodInCurrentDay = currentDayPeriods.FirstOrDefault();


                DirectSchedulePeriod nextPeriod;
                // Compares only start times, so both periods being the last of the day is the
                // trigger for moving to the next day.
                if (latestPeriodInCurrentDay == null || latestPeriodInCurrentDay.StartTime == CurrentPeriod?.StartTime)
                {
                    // the current time is within the last period of the current day, 
                    // i.e. the current time is greater than the start time of it so it is the current period.
                    // Get the first period of the next day.
                    if (dayOfWeek != (int)Common.Constants.Days.Sunday)
                        nextPeriod = DirectSchedulePeriods.Where(x => x.DayOfWeek == dayOfWeek + 1).OrderBy(x => x.StartTime).FirstOrDefault();
                    else
                        nextPeriod = DirectSchedulePeriods.Where(x => x.DayOfWeek == (short)Common.Constants.Days.Monday).OrderBy(x => x.StartTime).FirstOrDefault();
                }
                else
                {
                    // the current time is before the latest period of the current day, so get the next period from the later periods of the current day.
                    nextPeriod = DirectSchedulePeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderBy(x => x.StartTime).FirstOrDefault(x => x.StartTime > minsFromMidnight);
                }

                return nextPeriod?.Clone();
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }
    }
}
