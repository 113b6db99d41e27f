/*
 * Holds the fields for adding an appliance: identifiers, security code, BLE identifier, target
 * site and zone, display name and model. Only ApplianceFriendlyName and
 * TakeOwnershipFromCurrentPrimaryUser are stored through SetProperty, and the rest are plain
 * auto-properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;
using ElraLor.Resx;

namespace ElraLor.Model
{
    public class AddApplianceRequest : ValidatableBase
    {
        public string Id { get; set; }        
        public string SecurityCode { get; set; }        
        public string BLEIdentifier { get; set; }        
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }

        private string _ApplianceFriendlyName;

        /// <summary>
        /// Marked [Required] for data-annotation validation, and stored through SetProperty on the
        /// ValidatableBase parent.
        /// </summary>
        [Required]
        public string ApplianceFriendlyName
        {
            get { return _ApplianceFriendlyName; }
            set { SetProperty(ref _ApplianceFriendlyName, value); }
        }

        public string ProductModelName { get; set; }

        private bool _TakeOwnershipFromCurrentPrimaryUser;
        public bool TakeOwnershipFromCurrentPrimaryUser
        {
            get { return _TakeOwnershipFromCurrentPrimaryUser; }
            set { SetProperty(ref _TakeOwnershipFromCurrentPrimaryUser, value); }
        }

        public int RetryCount { get; set; }
    }
}
