/*
 * Override popup result: the chosen appliance mode, an optional end time, the target zone and the
 * popup mode.
 */
using System;
using ElraLor.Common.Constants;
using ElraLor.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class OverridePopupResult : ValidatableBase
    {
        public ApplianceMode Mode { get; set; }

        public DateTime? OverrideDateTo { get; set; }
        public Guid ZoneId { get; set; }

        public OverridePopupMode OverridePopupMode { get; set; }
    }
}
