/*
 * Request carrying a list of periods for one schedule in one site.
 */
using System;
using System.Collections.Generic;
using ElraLor.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class UpdateSchedulePeriodsRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public Guid ScheduleId { get; set; }

        public List<DirectSchedulePeriod> Periods { get; set; }
    }
}
