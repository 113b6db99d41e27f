/*
 * Backs a date-picker dialog. The view writes the chosen value into PickerDate, and OK converts it
 * to a DateTime and returns it to the caller as "pickerSelectedDate". Cancel goes back without
 * parameters. Both commands clear CanNavigate while the back navigation is awaited and restore it
 * in finally, so a second tap meanwhile does nothing. Failures are logged rather than thrown.
 */
using System;
using System.Windows.Input;
using ElraLor.Interfaces;
using ElraLor.Services;
using Prism.Navigation;
using Xamarin.Forms;
using ElraLor.Common.Utils;
using Xamarin.Essentials;

namespace ElraLor.ViewModels
{
    public class DialogDatePickerViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;

        public ICommand CancelCommand { get; set; }
        public ICommand OKCommand { get; set; }

        private bool _StartFromTomorrow = false;
        public bool StartFromTomorrow
        {
            get => _StartFromTomorrow;
            set => SetProperty(ref _StartFromTomorrow, value);
        }

        /// <summary>
        /// Typed as object so the view can bind whatever value its picker produces. It is only
        /// interpreted when OK is tapped.
        /// </summary>
        private object _PickerDate;
        public object PickerDate
        {
            get => _PickerDate;
            set => SetProperty(ref _PickerDate, value);
        }

        private DateTime _SelectedDate;
        public DateTime SelectedDate
        {
            get => _SelectedDate;
            set => SetProperty(ref _SelectedDate, value);
        }

        public DialogDatePickerViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;

            CancelCommand = new Command(ExecuteCancelCommand);
            OKCommand = new Command(ExecuteOKCommand);
        }

        /// <summary>
        /// Nothing is read from the parameters, so the date stays unset until the view fills
        /// PickerDate.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", this.GetType().ToString(), "");
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", this.GetType().ToString(), "");
            }
        }

        private async void ExecuteOKCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Convert.ToDateTime turns a null PickerDate into DateTime.MinValue and parses
                    // a string with the current culture. If the conversion throws, the error is
                    // logged and the dialog stays open, because GoBackAsync is never reached.
                    SelectedDate = Convert.ToDateTime(PickerDate);

                    NavigationParameters param = new NavigationParameters();
                    param.Add("pickerSelectedDate", SelectedDate);
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOKCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back with no parameters, so no "pickerSelectedDate" key reaches the caller.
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
    }
}
