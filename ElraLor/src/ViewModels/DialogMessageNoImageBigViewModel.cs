/*
 * Backs a message dialog that shows a DialogMessage passed in as "messageToDisplay". A button tap
 * writes the button's command parameter, as text, into the message's Result. The same message
 * object is then returned under "message", so the caller reads from it which button was pressed.
 * CanNavigate is cleared while going back, so a double tap sends only one result.
 */
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;
using System;

namespace ElraLor.ViewModels
{
    public class DialogMessageNoImageBigViewModel : BaseViewModel
    {
        public ICommand ButtonTappedCommand { get; set; }

        private DialogMessage _Message;
        public DialogMessage Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        public DialogMessageNoImageBigViewModel(
            INavigationService navigationService
            ) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("messageToDisplay"))
            {
                Message = parameters.GetValue<DialogMessage>("messageToDisplay");
            }
        }

        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Message must have been set from the navigation parameters. The view decides
                    // the parameter string of each button.
                    Message.Result = obj.ToString();

                    NavigationParameters param = new NavigationParameters();
                    param.Add("message", Message);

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
