/*
 * Notification actions numbered 0 to 3; Open is zero, so unset results read Open.
 */
namespace ElraLor.Common.Constants
{
    public enum NotificationContextResultCodes
    {
        Open,
        MarkAsRead,
        Delete,
        Cancel
    }
}
