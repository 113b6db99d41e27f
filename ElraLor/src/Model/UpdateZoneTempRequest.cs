/*
 * Request setting a new temperature, as a short, for one zone in a site.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class UpdateZoneTempRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        public short NewTemperature { get; set; }
    }
}
