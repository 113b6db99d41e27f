/*
 * One period of a schedule: a day, a start time in minutes and a mode, plus display text derived
 * from the start time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class DirectSchedulePeriod : ValidatableBase
    {
        public Guid ScheduleId { get; set; }

        public short DayOfWeek { get; set; }

        private short _StartTime;

        [Required]
        public short StartTime
        {
            get { return _StartTime; }
            // Also raises a change for FormattedStartTime, which is computed from StartTime and
            // has no setter of its own to signal it.
            set
            {
                SetProperty(ref _StartTime, value);
                RaisePropertyChanged("FormattedStartTime");
            }
        }

        private short _Mode;

        [Required]
        public short Mode
        {
            get { return _Mode; }
            set { SetProperty(ref _Mode, value); }
        }

        public string FormattedStartTime
        {
            // Reads StartTime as minutes after midnight: 450 gives 7h30m, shown as "07:30". Only
            // Hours and Minutes are used, so 1500 minutes (25h) shows "01:00".
            get
            {
                var time = TimeSpan.FromMinutes(StartTime);
                return $"{time.Hours.ToString("00")}:{time.Minutes.ToString("00")}";
            }
        }
        private string _FormattedTimeUntilNextPeriod;

        [Required]
        public string FormattedTimeUntilNextPeriod
        {
            get { return _FormattedTimeUntilNextPeriod; }
            set { SetProperty(ref _FormattedTimeUntilNextPeriod, value); }
        }

        public bool AllowDelete { get; set; }
    }
}
