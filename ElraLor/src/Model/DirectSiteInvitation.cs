using System;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    /// <summary>
    /// Invitation of a user, by email address, to a site.
    /// </summary>
    public class DirectSiteInvitation : ValidatableBase
    {
        public Guid SiteId { get; set; }

        private string _EmailAddress;
        [Required]
        [EmailAddress]
        public string EmailAddress
        {
            get { return _EmailAddress; }
            set { SetProperty(ref _EmailAddress, value); }
        }
    }
}
