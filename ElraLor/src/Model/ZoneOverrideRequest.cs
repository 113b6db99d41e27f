/*
 * Zone override request: site, zone, the mode as a short code and an optional end time.
 */
using System;
using ElraLor.Common.Validation;
using ElraLor.Common.Constants;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class ZoneOverrideRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        public short Mode { get; set; }
        public DateTime? OverrideDateTo { get; set; }
    }
}
