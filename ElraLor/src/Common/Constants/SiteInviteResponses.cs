namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Result of answering a site invitation: Success, the invite no longer exists, or the user
    /// already has access.
    /// </summary>
    public enum SiteInviteResponses
    {
        Success,
        InviteNotFound,
        Redundant
    }
}
