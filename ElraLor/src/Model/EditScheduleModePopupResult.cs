/*
 * Popup result carrying the chosen schedule mode and the schedule period it applies to.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class EditScheduleModePopupResult : ValidatableBase

    {
        public ScheduleMode Mode { get; set; }
        public DirectSchedulePeriod SelectedSchedulePeriod { get; set; }
    }
}
