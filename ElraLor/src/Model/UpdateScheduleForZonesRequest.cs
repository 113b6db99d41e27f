/*
 * Request to assign one schedule, NewScheduleId, to the zones listed in ZoneIds within a site.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class UpdateScheduleForZonesRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public List<Guid> ZoneIds { get; set; }
        public Guid NewScheduleId { get; set; }
    }
}
