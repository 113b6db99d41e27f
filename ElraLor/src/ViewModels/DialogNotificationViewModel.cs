/*
 * Shows one notification and reports the user's choice back to the page that opened it.
 * OnNavigatingTo stores the Notification passed under "notification" and decides whether the
 * invitation buttons are visible. Cancel closes with no parameters, CloseAndDelete returns
 * NotificationPopupResult.Delete, and the invitation command returns AcceptInvite or RejectInvite.
 * Every command goes through the CanNavigate flag from BaseViewModel, which is cleared before
 * GoBackAsync and set again in finally. Each command logs any exception instead of letting it
 * leave the async void handler.
 */
using System;
using System.Windows.Input;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Popup for a single notification. Site invitations show Accept and Reject buttons. The result
    /// goes back under "notificationPopupResult".
    /// </summary>
    public class DialogNotificationViewModel : BaseViewModel
    {
        public ICommand CancelCommand { get; set; }
        public ICommand InvitationButtonTappedCommand { get; set; }
        public ICommand CloseAndDeleteCommand { get; set; }

        /// <summary>
        /// Set only in OnNavigatingTo. The commands return only a result code and never the
        /// notification itself.
        /// </summary>
        private Notification _Notification;
        public Notification Notification
        {
            get => _Notification;
            set => SetProperty(ref _Notification, value);
        }

        /// <summary>
        /// False unless the passed notification is a SiteInvitation, so other notification types
        /// show no Accept or Reject buttons.
        /// </summary>
        private bool _ShowInvitationButtons;
        public bool ShowInvitationButtons
        {
            get => _ShowInvitationButtons;
            set => SetProperty(ref _ShowInvitationButtons, value);
        }

        public DialogNotificationViewModel(
            INavigationService navigationService
            ) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            InvitationButtonTappedCommand = new Command(ExecuteInvitationButtonTappedCommand);
            CloseAndDeleteCommand = new Command(ExecuteCloseAndDeleteCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                // Without the key, Notification stays null and the invitation buttons stay hidden.
                if (parameters.ContainsKey("notification"))
                {
                    Notification = parameters.GetValue<Notification>("notification");
                    // Invitation buttons are shown only for SiteInvitation notifications.
                    ShowInvitationButtons = (Notification.NotificationType == NotificationType.SiteInvitation);
                }
            }
            catch (Exception ex)
            {
                // A null value under "notification" throws when its type is read and ends up here,
                // with ShowInvitationButtons left false.
                Logger.LogException(ex, "OnNavigatingTo", this.GetType().ToString(), "");
            }
        }

        /// <summary>
        /// Closes without parameters, so the caller sees no "notificationPopupResult" key and can
        /// tell this case apart from each of the three result codes.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCancelCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        private async void ExecuteCloseAndDeleteCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    // Deletion is only requested here. This view model does not delete anything
                    // itself.
                    param.Add("notificationPopupResult", NotificationPopupResult.Delete);
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCloseAndDeleteCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// A null parameter makes obj.ToString() throw. That exception is caught and logged below,
        /// and the popup stays open.
        /// </summary>
        private async void ExecuteInvitationButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Parameters other than "Accept" or "Reject" do nothing, and the popup stays
                    // open.
                    switch (obj.ToString())
                    {
                        // The string comparison is case-sensitive, so a lower-case "accept"
                        // matches neither case and does nothing.
                        case "Accept":
                            NavigationParameters param = new NavigationParameters();
                            param.Add("notificationPopupResult", NotificationPopupResult.AcceptInvite);
                            await NavigationService.GoBackAsync(param);
                            break;
                        case "Reject":
                            NavigationParameters rejectparam = new NavigationParameters();
                            rejectparam.Add("notificationPopupResult", NotificationPopupResult.RejectInvite);
                            await NavigationService.GoBackAsync(rejectparam);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteInvitationButtonTappedCommand", typeof(DialogNotificationViewModel).ToString(), "");
                }
                finally
                {
                    // Also runs when neither case matches, so the buttons stay usable after an
                    // unrecognised parameter.
                    CanNavigate = true;
                }
            }
        }
    }
}
