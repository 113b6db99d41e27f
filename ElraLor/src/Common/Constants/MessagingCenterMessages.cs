using System.Collections.Generic;
using ElraLor.Model;

namespace ElraLor.Common.Constants
{
    /// <summary>
    /// The platform's push notification handle (token), sent when it is issued or renewed.
    /// </summary>
    public class PushNotificationRegistrationMessage
    {
        public string PNSHandel { get; set; }
    }

    /// <summary>
    /// A push notification arrived, so the notification list should be refreshed.
    /// </summary>
    public class NotificationReceivedMessage
    {
    }

    public class UnreadNotificationCountMessage
    {
        public int UnreadNotifications { get; set; }
    }

    public class ShowHideEnvironmentMessage
    {
        public bool ShowEnvironmentOverlay { get; set; }
    }

    /// <summary>
    /// Result of the phone's Wi-Fi scan.
    /// </summary>
    public class WifiNetworksMessage
    {
        public IEnumerable<WifiInformation> WifiNetworks { get; set; }
    }
}
