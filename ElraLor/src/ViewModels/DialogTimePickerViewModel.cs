/*
 * Lets the user pick an hour and minute in a dialog and returns the result to the previous page.
 * OnNavigatingTo reads the picker type from the navigation parameters and keeps it in
 * _TimePickerType. OK builds a TimeSpan from the first two entries of PickerTime and goes back
 * with both the type and the time. Cancel goes back with no parameters. Both commands share the
 * CanNavigate guard, so a tap made while a navigation is still pending is ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using Prism.Navigation;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogTimePickerViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        /// <summary>
        /// Picker type sent by the caller and held only to be returned unchanged with the result.
        /// It keeps its default value if the parameter was not passed.
        /// </summary>
        private ETimePickerType _TimePickerType;
        /// <summary>
        /// Selection bound to the picker. ExecuteOKCommand reads index 0 as the hour and index 1 as
        /// the minute.
        /// </summary>
        private ObservableCollection<object> _PickerTime;
        private TimeSpan _SelectedTime;

        public ICommand CancelCommand { get; set; }
        public ICommand OKCommand { get; set; }
        public ObservableCollection<object> PickerTime
        {
            get { return _PickerTime; }
            set { SetProperty(ref _PickerTime, value); }
        }

        public TimeSpan SelectedTime
        {
            get { return _SelectedTime; }
            set { SetProperty(ref _SelectedTime, value); }
        }


        public DialogTimePickerViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;

            CancelCommand = new Command(ExecuteCancelCommand);
            OKCommand = new Command(ExecuteOKCommand);
        }

        /// <summary>
        /// Runs before the page is shown. If the "timePickerType" key is missing, the previous
        /// value stays. If the conversion fails, the error is logged rather than thrown.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("timePickerType"))
                {
                    _TimePickerType = parameters.GetValue<ETimePickerType>("timePickerType");
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogTimePickerViewModel).ToString());
            }
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(DialogTimePickerViewModel).ToString());
            }
        }

        async void ExecuteOKCommand(object obj)
        {
            // CanNavigate acts as a re-entry guard. It is cleared before the await and restored in
            // finally, so taps during a pending GoBackAsync do nothing.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Seconds are always zero. For example, PickerTime entries "14" and "30"
                    // convert to 14 and 30 and give 14:30:00. A null or too-short PickerTime
                    // throws here; the error is logged and the dialog stays open.
                    SelectedTime = new TimeSpan(Convert.ToInt32(PickerTime[0]), Convert.ToInt32(PickerTime[1]), 0);
                    // The type is sent back along with the time, so the result carries the same
                    // key as the request.
                    NavigationParameters param = new NavigationParameters
                    {
                        {"timePickerType", _TimePickerType },
                        {"selectedTime", SelectedTime }
                    };

                    await NavigationService.GoBackAsync(param);
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOKCommand", typeof(DialogTimePickerViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back with no parameters, so the receiving page finds no "selectedTime" key.
        /// </summary>
        async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCancelCommand", typeof(DialogTimePickerViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

    }
}
