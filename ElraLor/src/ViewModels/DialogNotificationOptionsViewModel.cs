/*
 * Backs a context menu for one notification. The caller passes "alreadyRead", which is exposed to
 * the view as AlreadyRead. Tapping an item returns a NotificationContextResultCodes value under
 * "notificationContextResult". Index 0 maps to Open, 1 to MarkAsRead and 2 to Delete. CanNavigate
 * is cleared while going back, so repeated taps are ignored.
 */
using System;
using System.Windows.Input;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogNotificationOptionsViewModel : BaseViewModel
    {
        public ICommand ContextItemTappedCommand { get; set; }

        /// <summary>
        /// Stays false when the caller does not supply the parameter.
        /// </summary>
        private bool _AlreadyRead = false;
        public bool AlreadyRead
        {
            get => _AlreadyRead;
            set => SetProperty(ref _AlreadyRead, value);
        }

        public DialogNotificationOptionsViewModel(
            INavigationService navigationService
            ) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if(parameters.ContainsKey("alreadyRead"))
            {
                AlreadyRead = parameters.GetValue<bool>("alreadyRead");
            }
        }

        private async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The item index arrives as the command parameter. Convert.ToInt32 accepts a
                    // number or a numeric string, so "1" selects MarkAsRead.
                    Int32 contextItem = Convert.ToInt32(obj);

                    NavigationParameters param = null;
                    switch (contextItem)
                    {
                        case 0://Open
                            NavigationParameters openParam = new NavigationParameters();
                            openParam.Add("notificationContextResult", NotificationContextResultCodes.Open);
                            param = openParam;
                            break;
                        case 1://Mark as read
                            NavigationParameters readParam = new NavigationParameters();
                            readParam.Add("notificationContextResult", NotificationContextResultCodes.MarkAsRead);
                            param = readParam;
                            break;
                        case 2://Delete notification
                            NavigationParameters deleteParam = new NavigationParameters();
                            deleteParam.Add("notificationContextResult", NotificationContextResultCodes.Delete);
                            param = deleteParam;
                            break;
                    }

                    // For an index other than 0, 1 or 2, param is still null when passed here, so
                    // no result code is added.
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
