/*
 * Notification kinds with explicit values 0 to 3, which stay fixed if members move.
 */
namespace ElraLor.Common.Constants
{
    public enum NotificationType
    {
        General  = 0,
        SiteInvitation = 1,
        UserInvitationResponse = 2,
        HubInvitation = 3

    }
}
