/*
 * Backs a message dialog with an image, whose contents come from the DialogMessage passed as
 * "messageToDisplay". Tapping a button copies its command parameter, converted to text, into
 * Message.Result. The dialog then navigates back with the same object under "message". CanNavigate
 * stays false until the back navigation finishes, so only the first of several quick taps acts.
 */
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;
using System;

namespace ElraLor.ViewModels
{
    public class DialogMessageWithImageViewModel : BaseViewModel
    {
        public ICommand ButtonTappedCommand { get; set; }

        private DialogMessage _Message;
        public DialogMessage Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        public DialogMessageWithImageViewModel(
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
                    // Relies on Message having been set in OnNavigatingTo. The result text is the
                    // button's own parameter, not a fixed code.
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
