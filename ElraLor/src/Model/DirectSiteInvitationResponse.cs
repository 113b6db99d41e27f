using System;

namespace ElraLor.Model
{
    /// <summary>
    /// A secondary user's accept-or-decline answer to a site invitation.
    /// </summary>
    public class DirectSiteInvitationResponse
    {
        public Guid SiteId { get; set; }
        public string SecondaryUserId { get; set; }
        public bool InvitationAccepted { get; set; }
    }
}
