/*
 * Reports a command run against a site's appliances: whether the database was updated, plus one
 * DirectApplianceCommandResult per appliance with its result text and an exception flag.
 */
using System;
using System.Collections.Generic;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class DirectApplianceCommandResponse : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public bool DatabaseUpdated { get; set; }


        public IEnumerable<DirectApplianceCommandResult> DirectApplianceCommandResults { get; set; }
    }

    public class DirectApplianceCommandResult : ValidatableBase
    {
        public string ApplianceId { get; set; }
        public string Result { get; set; }
        public bool IsException { get; set; }
    }
}
