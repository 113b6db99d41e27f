using ElraLor.Common.Constants;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
	/// <summary>
	/// Feeds the tab bar's unread-notification badge from the stored count and App's count messages.
	/// </summary>
	public class MainPageViewModel : BaseViewModel
	{
		int _NotificationCount = Preferences.Get("UnreadNotifications", 0);
		public int NotificationCount
		{
			get { return _NotificationCount; }
			set { SetProperty(ref _NotificationCount, value, () => RaisePropertyChanged(nameof(HasUnreadNotifications))); }
		}

		public bool HasUnreadNotifications => NotificationCount > 0;

		public MainPageViewModel(INavigationService navigationService)
			: base(navigationService)
		{
			MessagingCenter.Subscribe<UnreadNotificationCountMessage>(this, MessageCenterTypes.UnreadNotificationCountMessage,
				message => Device.BeginInvokeOnMainThread(() => NotificationCount = message.UnreadNotifications));
		}

		public override void Destroy()
		{
			base.Destroy();
			MessagingCenter.Unsubscribe<UnreadNotificationCountMessage>(this, MessageCenterTypes.UnreadNotificationCountMessage);
		}
	}
}
