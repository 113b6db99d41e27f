/*
 * Notification popup choices; AcceptInvite is zero, so an unset result reads as AcceptInvite.
 */
namespace ElraLor.Common.Constants
{
    public enum NotificationPopupResult
    {
        AcceptInvite,
        RejectInvite,
        Delete
    }
}
