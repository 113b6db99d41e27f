/*
 * Backs a dialog for choosing the start time of a schedule period, for a new period or an existing
 * one depending on the popup mode passed in. OnNavigatingTo collects the mode, period, day and the
 * start minutes already taken. The select-time command opens DialogTimePicker with the current
 * time, and parameters carrying a selectedTime replace it. Confirming rejects a start minute
 * already in the list; otherwise it returns all collected values to the previous page through
 * GoBackAsync. Times travel as minutes since midnight stored in a short.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogSchedulePeriodTimeViewModel : BaseViewModel
    {
        public DialogSchedulePeriodTimeViewModel(INavigationService navigationService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
        }

        private DialogMessages _dialogMessages;

        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmPeriodCommand { get; set; }
        public ICommand SelectTimeCommand { get; set; }

        /// <summary>
        /// Holds the chosen time; its setter also refreshes SelectedTimeString so both bindings
        /// stay in step, e.g. setting 450 minutes shows "07:30".
        /// </summary>
        private TimeSpan _SelectedTime = new TimeSpan(0, 0, 0);
        public TimeSpan SelectedTime
        {
            get { return _SelectedTime; }
            set
            {
                SetProperty(ref _SelectedTime, value);
                // The colon is escaped because TimeSpan custom formats require literal characters
                // to be escaped; 7 h 5 min becomes "07:05".
                SelectedTimeString = value.ToString("hh\\:mm");
                RaisePropertyChanged("SelectedTimeString");
            }
        }

        private string _SelectedTimeString = "00:00";
        public string SelectedTimeString
        {
            get { return _SelectedTimeString; }
            set
            {
                SetProperty(ref _SelectedTimeString, value);
            }
        }

        private SchedulePeriodTimePopupMode _SchedulePeriodTimePopupMode;
        private DirectSchedulePeriod _SelectedSchedulePeriod;
        /// <summary>
        /// Passed through unchanged to the result so the caller knows which day the period belongs
        /// to.
        /// </summary>
        private short _SelectedDay;
        /// <summary>
        /// Starts empty so the duplicate check in ExecuteConfirmPeriodCommand still works when the
        /// caller passes no list.
        /// </summary>
        private List<short> _ExistingTimesInSchedule = new List<short>();

        #region Methods       


        private async void ExecuteSelectTimeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The picker receives a one-time picker type, the current SelectedTime as its
                    // starting value and isQuarterHour set to false.
                    NavigationParameters param = new NavigationParameters();
                    param.Add("timePickerType", ETimePickerType.OneTime);
                    param.Add("selectedTime", SelectedTime);
                    param.Add("isQuarterHour", false);

                    await NavigationService.NavigateAsync("DialogTimePicker", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectTimeCommand", typeof(DialogSchedulePeriodTimeViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The branches run in order, and each later one may overwrite SelectedTime. Add mode
        /// resets it to 00:00, a passed period sets it to its StartTime (1020 gives 17:00), and a
        /// picked selectedTime is applied last. Any exception is logged, and the branches after it
        /// are skipped.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("schedulePeriodTimePopupMode"))
                {
                    _SchedulePeriodTimePopupMode = parameters.GetValue<SchedulePeriodTimePopupMode>("schedulePeriodTimePopupMode");
                    if (_SchedulePeriodTimePopupMode == SchedulePeriodTimePopupMode.Add)
                        SelectedTime = TimeSpan.FromMinutes(0);
                }

                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    _SelectedSchedulePeriod = parameters.GetValue<DirectSchedulePeriod>("selectedSchedulePeriod");
                    // StartTime is taken as minutes since midnight.
                    SelectedTime = TimeSpan.FromMinutes(_SelectedSchedulePeriod.StartTime);
                }

                if (parameters.ContainsKey("selectedDay"))
                {
                    _SelectedDay = parameters.GetValue<short>("selectedDay");
                }

                if (parameters.ContainsKey("existingTimesInSchedule"))
                {
                    _ExistingTimesInSchedule = parameters.GetValue<List<short>>("existingTimesInSchedule");
                }

                if (parameters.ContainsKey("timePickerType"))
                {
                    ETimePickerType timePickerType = parameters.GetValue<ETimePickerType>("timePickerType");
                    TimeSpan selected = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = selected;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogSchedulePeriodTimeViewModel).ToString());
            }
        }

        /// <summary>
        /// Returns with no parameters, so the caller receives no result.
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
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The start is compared as whole minutes since midnight. For example, 07:30
                    // becomes 450, and if 450 is already in the list a message is shown and the
                    // dialog stays open. The finally block still re-enables CanNavigate after the
                    // return.
                    if (_ExistingTimesInSchedule.Contains((short)_SelectedTime.TotalMinutes))
                    {
                        await ShowDialogMessage(_dialogMessages.AddSchedulePeriod_StartTimeAlreadyExists, true);
                        return;
                    }

                    // Everything the caller needs to add or update the period travels back in one
                    // object; SelectedSchedulePeriod is null when no period was passed in.
                    AddEditSchedulePeriodPopupResult popupResult = new AddEditSchedulePeriodPopupResult
                    {
                        TimeSelectedInMinutes = (short)_SelectedTime.TotalMinutes,
                        SchedulePeriodTimePopupMode = _SchedulePeriodTimePopupMode,
                        SelectedSchedulePeriod = _SelectedSchedulePeriod,
                        SelectedDay = _SelectedDay
                    };

                    NavigationParameters param = new NavigationParameters();
                    // The previous page reads this result under the
                    // addEditSchedulePeriodPopupResult key.
                    param.Add("addEditSchedulePeriodPopupResult", popupResult);

                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteConfirmPeriodCommand", typeof(DialogSchedulePeriodTimeViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion
    }
}
