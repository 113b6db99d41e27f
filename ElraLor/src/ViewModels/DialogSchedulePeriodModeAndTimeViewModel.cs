/*
 * Runs the popup for adding or editing one period of a schedule day: its start time and its mode.
 * OnNavigatingTo takes from the opener the add or edit mode, the period being edited, the day, the
 * start times already in the schedule and a first-period flag. It also receives the time chosen in
 * the time picker this popup opens. The mode buttons only change SelectedMode. Confirm refuses a
 * start time already in the schedule and otherwise goes back with an
 * AddEditSchedulePeriodPopupResult carrying the time in minutes since midnight, the mode and the
 * stored context. All commands share CanNavigate to ignore taps made while one is running.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using ElraLor.Resx;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Navigation;
using Prism.Services;
using Prism.Plugin.Popups;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogSchedulePeriodModeAndTimeViewModel : BaseViewModel
    {
        #region Private variables
        /// <summary>
        /// Supplies the first-period and duplicate start-time warnings.
        /// </summary>
        private DialogMessages _dialogMessages;
        /// <summary>
        /// Copied unchanged into the result so the opener knows whether this was an add or an edit.
        /// </summary>
        private SchedulePeriodTimePopupMode _SchedulePeriodTimePopupMode;
        /// <summary>
        /// Handed back as it is in the result; when passed, it also supplies the starting time and
        /// mode.
        /// </summary>
        private DirectSchedulePeriod _SelectedSchedulePeriod;
        /// <summary>
        /// Start times, in minutes since midnight, that confirm must not reuse. The list starts
        /// empty so Contains works when the opener passes none.
        /// </summary>
        private List<short> _ExistingTimesInSchedule = new List<short>();
        /// <summary>
        /// When true, the start time cannot be changed through the picker, but confirm still
        /// returns the current time.
        /// </summary>
        private bool _IsFirstPeriod;
        /// <summary>
        /// Day the period belongs to; it is only passed through to the result.
        /// </summary>
        private short _SelectedDay;
        #endregion

        #region Public Properties

        /// <summary>
        /// Select mode (Commfort, eco or away).
        /// </summary>
        public ICommand SelectModeCommand { get; set; }

        /// <summary>
        /// Select time.
        /// </summary>
        public ICommand SelectTimeCommand { get; set; }

        /// <summary>
        /// Cancel button.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Confirm period selected.
        /// </summary>
        public ICommand ConfirmPeriodCommand { get; set; }

        private TimeSpan _SelectedTime;
        /// <summary>
        /// Start of the period; setting it also refreshes SelectedTimeString, so 390 minutes shows
        /// as 06:30.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get { return _SelectedTime; }
            set
            {
                SetProperty(ref _SelectedTime, value);
                SelectedTimeString = value.ToString("hh\\:mm");
                RaisePropertyChanged("SelectedTimeString");
            }
        }

        /// <summary>
        /// Placeholder until a time is set from the parameters or the picker.
        /// </summary>
        private string _SelectedTimeString = "00:00";
        /// <summary>
        /// Selected time string.
        /// </summary>
        public string SelectedTimeString
        {
            get { return _SelectedTimeString; }
            set
            {
                SetProperty(ref _SelectedTimeString, value);
            }
        }

        /// <summary>
        /// Mode codes as mapped below: 0 Away, 1 Eco, 2 Comfort, 3 Off. The value is cast to
        /// ScheduleMode on confirm, and the default is Eco.
        /// </summary>
        private short _SelectedMode = (short)ScheduleMode.Eco;
        /// <summary>
        /// Selected mode.
        /// </summary>
        public short SelectedMode
        {
            get { return _SelectedMode; }
            set
            {
                SetProperty(ref _SelectedMode, value);
            }
        }

        #endregion

        #region Constructor
        public DialogSchedulePeriodModeAndTimeViewModel(INavigationService navigationService, DialogMessages dialogMessages) :
            base(navigationService)
        {
            _dialogMessages = dialogMessages;

            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
        }
        #endregion

        #region Navigation
        /// <summary>
        /// The blocks run in a fixed order, so when the add mode and an existing period are both
        /// passed, the period's start time replaces the zero set for Add. The same method receives
        /// the time picker's result on return. Exceptions are logged, and values set before them
        /// stay in place.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("schedulePeriodTimePopupMode"))
                {
                    _SchedulePeriodTimePopupMode = parameters.GetValue<SchedulePeriodTimePopupMode>("schedulePeriodTimePopupMode");
                    // Adding starts from midnight.
                    if (_SchedulePeriodTimePopupMode == SchedulePeriodTimePopupMode.Add) { SelectedTime = TimeSpan.FromMinutes(0); }
                }

                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    _SelectedSchedulePeriod = parameters.GetValue<DirectSchedulePeriod>("selectedSchedulePeriod");
                    // StartTime is in minutes since midnight, so 390 becomes 06:30.
                    SelectedTime = TimeSpan.FromMinutes(_SelectedSchedulePeriod.StartTime);
                    SelectedMode = _SelectedSchedulePeriod.Mode;
                }

                if (parameters.ContainsKey("selectedDay"))
                {
                    _SelectedDay = parameters.GetValue<short>("selectedDay");
                }

                if (parameters.ContainsKey("existingTimesInSchedule"))
                {
                    _ExistingTimesInSchedule = parameters.GetValue<List<short>>("existingTimesInSchedule");
                }

                if (parameters.ContainsKey("isFirstPeriod"))
                {
                    _IsFirstPeriod = parameters.GetValue<bool>("isFirstPeriod");
                }

                if (parameters.ContainsKey("timePickerType"))
                {
                    var timePickerType = parameters.GetValue<ETimePickerType>("timePickerType");
                    var selectedTime = parameters.GetValue<TimeSpan>("selectedTime");
                    // Comes back from the time picker opened by ExecuteSelectTimeCommand.
                    SelectedTime = selectedTime;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogSchedulePeriodModeAndTimeViewModel).ToString(), "");
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Select a time (optionally in intervals).
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSelectTimeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The first period's start cannot be moved, so a message is shown instead of
                    // the picker.
                    if (_IsFirstPeriod) {
                        await ShowDialogMessage(_dialogMessages.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod, true);
                    } else {
                        var param = new NavigationParameters() {
                                { "timePickerType", ETimePickerType.OneTime }, //make sure the variables getting sent are constant
                                { "selectedTime", SelectedTime },
                                { "isQuarterHour", false }
                            };

                        await NavigationService.NavigateAsync("DialogTimePicker", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectTimeCommand", typeof(DialogSchedulePeriodModeAndTimeViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Cancel edit/add period.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Returns without parameters, so the opener gets no popup result.
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Confirm edit/add period.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Compares whole minutes since midnight; the TotalMinutes of 06:30 is 390. The
                    // check runs for adds and edits alike, against whatever list the opener
                    // passed.
                    if (_ExistingTimesInSchedule.Contains((short)_SelectedTime.TotalMinutes))
                    {
                        await ShowDialogMessage(_dialogMessages.AddSchedulePeriod_StartTimeAlreadyExists, true);
                    }
                    else
                    {
                        // The mode is kept as a short and is cast to ScheduleMode only here.
                        AddEditSchedulePeriodPopupResult popupResult = new AddEditSchedulePeriodPopupResult()
                        {
                            TimeSelectedInMinutes = (short)_SelectedTime.TotalMinutes,
                            SchedulePeriodTimePopupMode = _SchedulePeriodTimePopupMode,
                            SelectedSchedulePeriod = _SelectedSchedulePeriod,
                            SelectedMode = (ScheduleMode)SelectedMode,
                            SelectedDay = _SelectedDay
                        };

                        var param = new NavigationParameters();
                        param.Add("addEditSchedulePeriodPopupResult", popupResult);
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteConfirmPeriodCommand", typeof(DialogSchedulePeriodModeAndTimeViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Select mode (Comfort, Eco, Away).
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteSelectModeCommand(object obj)
        {
            // Runs synchronously but still checks and toggles CanNavigate, so a tap is ignored
            // while another command is navigating.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        // Numeric strings are accepted. Anything else, and any unknown button
                        // number, lands in the inner catch, which only logs it and leaves
                        // SelectedMode unchanged.
                        int buttonSelected = Convert.ToInt32(obj);

                        // The button numbers do not match the stored codes: button 3 (Away) stores
                        // 0 and button 4 (Off) stores 3.
                        switch (buttonSelected)
                        {
                            //Eco mode
                            case 1:
                                SelectedMode = (short)ScheduleMode.Eco;
                                break;

                            //Comfort mode
                            case 2:
                                SelectedMode = (short)ScheduleMode.Comfort;
                                break;

                            //Away mode
                            case 3:
                                SelectedMode = (short)ScheduleMode.Away;
                                break;

                            //Off mode
                            case 4:
                                SelectedMode = (short)ScheduleMode.Shutdown;
                                break;

                            default:
                                throw new Exception($"Invalid override mode: {buttonSelected}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "ExecuteSelectModeCommand", typeof(DialogSchedulePeriodModeAndTimeViewModel).ToString(), "");
                    }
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
