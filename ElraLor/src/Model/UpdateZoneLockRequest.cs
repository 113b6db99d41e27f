/*
 * Request setting one zone's lock status, as a short code, within a site.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class UpdateZoneLockRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        public short LockStatus { get; set; }
    }
}
