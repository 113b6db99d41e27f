namespace ElraLor.Common.Constants
{
    /// <summary>
    /// MessagingCenter message names; each is sent with the message class of the same name.
    /// </summary>
    public static class MessageCenterTypes
    {
        public const string PushNotificationHandleReceivedMessage = "PushNotificationHandleReceivedMessage";
        public const string NotificationReceivedMessage = "NotificationReceivedMessage";
        public const string UnreadNotificationCountMessage = "UnreadNotificationCountMessage";
        public const string ShowHideEnvironment = "ShowHideEnvironment";
        public const string WifiNetworksMessage = "WifiNetworksMessage";
    }
}
