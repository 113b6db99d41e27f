/*
 * Request naming a site, a source schedule and the schedule ids to be overwritten.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class OverwriteSchedulesRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public List<Guid> ScheduleIdsToOverwrite { get; set; }
        public Guid ScheduleId { get; set; }
    }
}
