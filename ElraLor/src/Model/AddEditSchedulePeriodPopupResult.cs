/*
 * Holds the values a schedule-period popup returns: a time in minutes, a day, a mode, the chosen
 * period and the popup mode, all plain auto-properties with no validation attributes.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class AddEditSchedulePeriodPopupResult : ValidatableBase
    {
        public short TimeSelectedInMinutes { get; set; }
        public short SelectedDay { get; set; }
        public ScheduleMode SelectedMode { get; set; }
        public DirectSchedulePeriod SelectedSchedulePeriod { get; set; }
        public SchedulePeriodTimePopupMode SchedulePeriodTimePopupMode { get; set; }
    }
}
