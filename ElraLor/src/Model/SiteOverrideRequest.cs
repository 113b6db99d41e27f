/*
 * Site-wide override request: the site, the mode as a short code and an optional end time.
 */
using System;
using ElraLor.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace ElraLor.Model
{
    public class SiteOverrideRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public short Mode { get; set; }
        public DateTime? OverrideDateTo { get; set; }
       
    }
}
