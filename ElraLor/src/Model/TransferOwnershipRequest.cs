/*
 * Request naming a site and the user who is to receive ownership.
 */
using System;

namespace ElraLor.Model
{
    public class TransferOwnershipRequest
    {
        public Guid SiteId { get; set; }
        public Guid ToUserId { get; set; }
    }
}
