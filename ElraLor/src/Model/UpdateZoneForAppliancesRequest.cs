/*
 * Request to move the listed appliances, identified by string ids, into zone NewZoneId of a site.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;


namespace ElraLor.Model
{
    public class UpdateZoneForAppliancesRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }

        public List<string> ApplianceIds { get; set; }

        public Guid NewZoneId { get; set; }
    }
}
