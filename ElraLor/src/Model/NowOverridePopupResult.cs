/*
 * Immediate override popup result: the target zone and the chosen appliance mode.
 */
using System;
using ElraLor.Common.Validation;
using ElraLor.Common.Constants;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class NowOverridePopupResult : ValidatableBase
    {
        public Guid ZoneId { get; set; }
        public ApplianceMode Mode { get; set; }

    }
}
