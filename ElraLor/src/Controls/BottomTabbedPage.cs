/*
 * TabbedPage subclass with three bindable properties for notification state: whether unread
 * notifications exist, how many there are, and which tab index carries the notification icon. Each
 * property only wraps GetValue and SetValue, so bindings and styles can set them. The class itself
 * reads none of them.
 */
using Xamarin.Forms;

namespace ElraLor.Controls
{
    public class BottomTabbedPage : TabbedPage
    {
        public static readonly BindableProperty HasUnreadNotificationsProperty =
            BindableProperty.Create(nameof(HasUnreadNotifications), typeof(bool), typeof(bool), false, BindingMode.OneWay);
        
        /// <summary>
        /// The count defaults to 0 and is stored separately from HasUnreadNotifications, so nothing
        /// here keeps the two in step.
        /// </summary>
        public static readonly BindableProperty NotificationCountProperty =
            BindableProperty.Create(nameof(NotificationCount), typeof(int), typeof(int), 0, BindingMode.OneWay);

        /// <summary>
        /// Defaults to -1, which no tab can have, so no tab is marked until this is set.
        /// </summary>
        public static readonly BindableProperty TabIndexForNotificationIconProperty =
            BindableProperty.Create(nameof(TabIndexForNotificationIcon), typeof(int), typeof(int), -1, BindingMode.OneWay);


        public bool HasUnreadNotifications
        {
            get => (bool)GetValue(HasUnreadNotificationsProperty);
            set => SetValue(HasUnreadNotificationsProperty, value);
        }
        public int NotificationCount
        {
            get => (int)GetValue(NotificationCountProperty);
            set => SetValue(NotificationCountProperty, value);
        }

        public int TabIndexForNotificationIcon
        {
            get => (int)GetValue(TabIndexForNotificationIconProperty);
            set => SetValue(TabIndexForNotificationIconProperty, value);
        }
        public BottomTabbedPage()
        {}
    }
}
