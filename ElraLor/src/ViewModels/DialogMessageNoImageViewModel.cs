/*
 * Backs a plain message dialog. OnNavigatingTo takes the DialogMessage from "messageToDisplay".
 * Tapping a button stores that button's parameter text in Message.Result and sends the same object
 * back under "message", and the caller inspects Result to learn the choice. While the back
 * navigation runs, CanNavigate is false, so further taps are ignored.
 */
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;
using System;

namespace ElraLor.ViewModels
{
    public class DialogMessageNoImageViewModel : BaseViewModel
    {
        public ICommand ButtonTappedCommand { get; set; }

        private DialogMessage _Message;
        public DialogMessage Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        public DialogMessageNoImageViewModel(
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
                    // Because of obj.ToString(), the result is whatever text the view binds as the
                    // parameter. Message is expected to be set before any tap.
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
