/*
 * Drives a popup where the user chooses how long a heating override lasts and, for zone overrides,
 * which mode to apply. OnNavigatingTo reads the opening parameters: popup mode, override mode,
 * zone id and current zone setting. It also reads the values handed back by the duration context
 * menu, time picker and date picker that this popup opens, so it runs on first display and again
 * on each return. The Select and OpenContext commands only navigate to those child popups.
 * ExecuteConfirmPeriodCommand combines OverrideMode, SelectedOverrideDuration and, for a timed
 * override, the picked date and time into an OverridePopupResult and goes back with it. All six
 * commands share the CanNavigate flag to ignore taps while a navigation is in flight.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogOverrideViewModel : BaseViewModel
    {
        #region Private variables
        /// <summary>
        /// Injected message texts that ShowDialogMessage displays when applying fails or the end
        /// time is not in the future.
        /// </summary>
        private DialogMessages _dialogMessages;
        /// <summary>
        /// Zone the override targets; it is set only in the two zone popup modes and is copied into
        /// every result this dialog returns.
        /// </summary>
        private Guid _ZoneId { get; set; }
        /// <summary>
        /// Zone state passed in by the caller in the preselected-mode case; it is used only to
        /// preset the duration and end time to match the mode the zone already runs.
        /// </summary>
        private DirectZoneSetting _CurrentZoneSetting { get; set; }
        #endregion

        #region Public properties
        /// <summary>
        /// Open context menu.
        /// </summary>
        public ICommand OpenContextCommand { get; set; }

        /// <summary>
        /// Cancel and stay on current page.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Confirm override period.
        /// </summary>
        public ICommand ConfirmPeriodCommand { get; set; }

        /// <summary>
        /// Select override mode.
        /// </summary>
        public ICommand SelectModeCommand { get; set; }

        /// <summary>
        /// Select date of end of override.
        /// </summary>
        public ICommand SelectDateCommand { get; set; }

        /// <summary>
        /// Select time of end of override.
        /// </summary>
        public ICommand SelectTimeCommand { get; set; }

        /// <summary>
        /// Holds an OverrideDuration value as an int, because the duration context menu hands back
        /// a plain int that is stored here unchecked. ExecuteConfirmPeriodCommand throws for
        /// anything other than Continuous, UntilNextScheduleChange or UntilDate. Starts as
        /// Continuous.
        /// </summary>
        private int _SelectedOverrideDuration = (int)OverrideDuration.Continuous;
        /// <summary>
        /// Selected Override Duration.
        /// </summary>
        public int SelectedOverrideDuration
        {
            get { return _SelectedOverrideDuration; }
            set
            {
                SetProperty(ref _SelectedOverrideDuration, value);
            }
        }

        private DateTime _SelectedDate;
        /// <summary>
        /// Selected Date
        /// </summary>
        public DateTime SelectedDate
        {
            get { return _SelectedDate; }
            set
            {
                SetProperty(ref _SelectedDate, value);
                // Keeps the display string in step with the date: two-digit day, full month name
                // in the current culture and four-digit year.
                SelectedDateString = value.ToString("dd MMMM yyyy");
                RaisePropertyChanged("SelectedDateString");
            }
        }

        /// <summary>
        /// The initial value uses the device's local today, but the constructor immediately
        /// replaces it through SelectedDate with the site-time default.
        /// </summary>
        private string _SelectedDateString = DateTime.Today.ToString("dd MMMM yyyy");
        /// <summary>
        /// Selected Date String.
        /// </summary>
        public string SelectedDateString
        {
            get { return _SelectedDateString; }
            set
            {
                SetProperty(ref _SelectedDateString, value);
            }
        }

        private TimeSpan _SelectedTime;
        /// <summary>
        /// Selected Time
        /// </summary>
        public TimeSpan SelectedTime
        {
            get { return _SelectedTime; }
            set
            {
                SetProperty(ref _SelectedTime, value);
                // The TimeSpan format needs the colon escaped; hours and minutes are zero-padded,
                // so 9 hours 5 minutes shows as 09:05, and whole days are not shown.
                SelectedTimeString = value.ToString("hh\\:mm");
                RaisePropertyChanged("SelectedTimeString");
            }
        }

        /// <summary>
        /// Placeholder only; the constructor sets SelectedTime, which overwrites this through its
        /// setter.
        /// </summary>
        private string _SelectedTimeString = "00:00";
        /// <summary>
        /// Selected Time String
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
        /// Selects the branch taken on confirm; it is either passed in by the caller or chosen
        /// through SelectModeCommand.
        /// </summary>
        private OverrideMode _OverrideMode;
        /// <summary>
        /// Override Mode.
        /// </summary>
        public OverrideMode OverrideMode
        {
            get { return _OverrideMode; }
            set
            {
                SetProperty(ref _OverrideMode, value);
            }
        }

        /// <summary>
        /// Records how the dialog was opened. It decides which parameters OnNavigatingTo reads and
        /// is echoed back in the result so the caller can tell site overrides from zone overrides.
        /// </summary>
        private OverridePopupMode _OverridePopupMode;
        /// <summary>
        /// Override popup mode.
        /// </summary>
        public OverridePopupMode OverridePopupMode
        {
            get { return _OverridePopupMode; }
            set
            {
                SetProperty(ref _OverridePopupMode, value);
            }
        }

        /// <summary>
        /// Turned on only when a zone override is opened with allowModeSelection, and turned off
        /// again once Eco, Comfort or Away is picked.
        /// </summary>
        private bool _ModeSelectionVisible;
        /// <summary>
        /// is mode selection visible?
        /// </summary>
        public bool ModeSelectionVisible
        {
            get { return _ModeSelectionVisible; }
            set
            {
                SetProperty(ref _ModeSelectionVisible, value);
            }
        }
        #endregion

        #region Constructor
        public DialogOverrideViewModel(INavigationService navigationService,
                                      DialogMessages dialogMessages) :
                                      base(navigationService)
        {
            _dialogMessages = dialogMessages;

            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
            SelectDateCommand = new Command(ExecuteSelectDateCommand);

            // The default end point is one hour after the current time at the site, not on the
            // device. The hour is added before the date is split off, so at site time 23:30 the
            // defaults become the next day at 00:30.
            var nowTime = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow).AddHours(1);
            var time = nowTime.TimeOfDay;

            SelectedDate = nowTime.Date;
            // Seconds are dropped so the time starts on a whole minute; site time 14:37:52 yields
            // a default of 15:37.
            SelectedTime = new TimeSpan(time.Hours, time.Minutes, 0);
        }
        #endregion

        #region Commands
        private async void ExecuteSelectDateCommand(object obj)
        {
            // Ignores the tap while another navigation is running; the flag is cleared here and
            // restored in finally even if navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Passes the current date so the picker opens on it; the chosen date returns
                    // under pickerSelectedDate and is applied in OnNavigatingTo.
                    var param = new NavigationParameters() {
                        { "selectedDate", SelectedDate },
                        { "MaxNumOfDays", 255 },
                        { "NumOfDaysFromToday", 0 }
                    };

                    await NavigationService.NavigateAsync("DialogDatePicker", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectDateCommand", typeof(DialogOverrideViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteSelectTimeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The chosen time comes back under selectedTime, together with timePickerType,
                    // and OnNavigatingTo applies it to SelectedTime.
                    var param = new NavigationParameters() {
                                    { "timePickerType", ETimePickerType.OneTime }, //make sure the variables getting sent are constant
                                    { "selectedTime", SelectedTime },
                                    { "isQuarterHour", false }
                                };

                    await NavigationService.NavigateAsync("DialogTimePicker", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectTimeCommand", typeof(DialogOverrideViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion

        #region INavigation
        /// <summary>
        /// Runs both when the dialog opens and when a child popup returns to it. Each block checks
        /// for its own key, so one call can handle any mix of them. Any exception, including the
        /// invalid popup mode thrown below, is caught and logged, and the values set before it stay
        /// in place.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("overridePopupMode"))
                {
                    OverridePopupMode = parameters.GetValue<OverridePopupMode>("overridePopupMode");
                    bool allowModeSelection = false;

                    switch (OverridePopupMode)
                    {
                        case OverridePopupMode.SiteOverride:
                            // Site overrides arrive with the mode already chosen and carry no zone
                            // id.
                            OverrideMode = parameters.GetValue<OverrideMode>("overrideMode");
                            break;

                        case OverridePopupMode.ZoneOverrride:
                            // No mode is passed here. When allowModeSelection is true, the mode
                            // buttons are shown so the user chooses the mode; otherwise
                            // OverrideMode keeps whatever it held.
                            allowModeSelection = parameters.GetValue<bool>("allowModeSelection");
                            _ZoneId = parameters.GetValue<Guid>("zoneId");
                            break;

                        case OverridePopupMode.ZoneOverrrideModePreselected:
                            OverrideMode = parameters.GetValue<OverrideMode>("overrideMode");
                            _ZoneId = parameters.GetValue<Guid>("zoneId");
                            // Without currentZoneSetting, the duration and end time keep their
                            // defaults.
                            if (parameters.ContainsKey("currentZoneSetting"))
                            { 
                                _CurrentZoneSetting = parameters.GetValue<DirectZoneSetting>("currentZoneSetting"); 

                                // Presets the form to mirror the zone's state when it already runs
                                // the requested mode: Constant maps to Continuous, Now to
                                // UntilNextScheduleChange, and Timed to UntilDate with the stored
                                // end date and time. If the zone runs any other mode, nothing
                                // changes here and the duration keeps its current value.
                                switch(OverrideMode)
                                {
                                    case OverrideMode.Away:
                                        // The Timed branches read OverrideDateTo.Value, so the
                                        // zone setting must carry an end date in that case;
                                        // otherwise the access throws and the outer catch logs it.
                                        // TimeOfDay keeps any seconds, which confirm later drops.
                                        if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.AwayConstant) { SelectedOverrideDuration = (int)OverrideDuration.Continuous; }
                                        else if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.AwayNow) { SelectedOverrideDuration = (int)OverrideDuration.UntilNextScheduleChange;  }
                                        else if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.AwayTimed) { SelectedOverrideDuration = (int)OverrideDuration.UntilDate; SelectedDate = _CurrentZoneSetting.OverrideDateTo.Value.Date; SelectedTime = _CurrentZoneSetting.OverrideDateTo.Value.TimeOfDay; }
                                        break;

                                    case OverrideMode.Eco:
                                        if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.EcoConstant) { SelectedOverrideDuration = (int)OverrideDuration.Continuous; }
                                        else if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.EcoNow) { SelectedOverrideDuration = (int)OverrideDuration.UntilNextScheduleChange; }
                                        else if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.EcoTimed) { SelectedOverrideDuration = (int)OverrideDuration.UntilDate; SelectedDate = _CurrentZoneSetting.OverrideDateTo.Value.Date; SelectedTime = _CurrentZoneSetting.OverrideDateTo.Value.TimeOfDay; }
                                        break;

                                    case OverrideMode.Comfort:
                                        if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.ComfortConstant) { SelectedOverrideDuration = (int)OverrideDuration.Continuous; }
                                        else if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.ComfortNow) { SelectedOverrideDuration = (int)OverrideDuration.UntilNextScheduleChange; }
                                        else if (_CurrentZoneSetting.CurrentMode == (short)ApplianceMode.ComfortTimed) { SelectedOverrideDuration = (int)OverrideDuration.UntilDate; SelectedDate = _CurrentZoneSetting.OverrideDateTo.Value.Date; SelectedTime = _CurrentZoneSetting.OverrideDateTo.Value.TimeOfDay; }
                                        break;
                                }
                            }
                            break;

                        default:
                            // Thrown before ModeSelectionVisible can be set; the outer catch only
                            // logs it, so the dialog stays open with its defaults.
                            throw new Exception($"Invalid override popup mode: {OverridePopupMode}");
                    }

                    if (allowModeSelection)
                    {
                        ModeSelectionVisible = true;
                    }
                }

                //we've navigated back from the context popup
                if (parameters.ContainsKey("contextItemSelected"))
                {
                    // The context menu result is stored as it is; an index that is not an
                    // OverrideDuration value is only rejected when confirming.
                    var result = parameters.GetValue<int>("contextItemSelected");
                    SelectedOverrideDuration = result;
                }

                if (parameters.ContainsKey("timePickerType"))
                {
                    var timePickerType = parameters.GetValue<ETimePickerType>("timePickerType");
                    // Returned by the time picker opened from ExecuteSelectTimeCommand; going
                    // through the SelectedTime setter also refreshes SelectedTimeString.
                    var selectedTime = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = selectedTime;
                }

                if (parameters.ContainsKey("pickerSelectedDate"))
                {
                    // Returned by the date picker; only its year, month and day are used on
                    // confirm.
                    var selectedDate = parameters.GetValue<DateTime>("pickerSelectedDate");
                    SelectedDate = selectedDate;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogOverrideViewModel).ToString(), "");
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Opens the duration menu; its choice comes back as contextItemSelected.
        /// </summary>
        private async void ExecuteOpenContextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //Open Context Command
                    await NavigationService.NavigateAsync("DialogOverrideContext");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back without parameters, so the caller receives no overridePopupResult.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //Cancel Command
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Builds the result from the current mode and duration and returns it to the caller. An
        /// unknown mode or duration throws; the catch then shows ErrorApplyingOverride, logs the
        /// error and keeps the dialog open.
        /// </summary>
        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // you've slected from here, and maybe get final command from another popup.
                    // get the result code and return with the object

                    OverridePopupResult overridePopupResult = new OverridePopupResult()
                    {
                        ZoneId = _ZoneId,
                        OverridePopupMode = OverridePopupMode
                    };

                    // Each mode maps the three durations to its Constant, Now or Timed appliance
                    // mode; only the Timed variants carry an end time.
                    switch (_OverrideMode)
                    {
                        case OverrideMode.Eco:
                            switch (SelectedOverrideDuration)
                            {
                                //ConstantMode
                                case (int)OverrideDuration.Continuous:
                                    overridePopupResult.Mode = ApplianceMode.EcoConstant;
                                    break;

                                //NowMode
                                case (int)OverrideDuration.UntilNextScheduleChange:
                                    overridePopupResult.Mode = ApplianceMode.EcoNow;
                                    break;

                                case (int)OverrideDuration.UntilDate:
                                    overridePopupResult.Mode = ApplianceMode.EcoTimed;
                                    // Joins the picked date with the picked hours and minutes and
                                    // sets seconds to zero; a picked time of 15:37 gives 15:37:00
                                    // on the picked day.
                                    overridePopupResult.OverrideDateTo = new DateTime(SelectedDate.Year,
                                                                                      SelectedDate.Month,
                                                                                      SelectedDate.Day,
                                                                                      SelectedTime.Hours,
                                                                                      SelectedTime.Minutes,
                                                                                      0);
                                    break;

                                default:
                                    throw new Exception($"Invalid override duration: {SelectedOverrideDuration}");
                            }
                            break;

                        case OverrideMode.Comfort:
                            switch (SelectedOverrideDuration)
                            {
                                //ConstantMode
                                case (int)OverrideDuration.Continuous:
                                    overridePopupResult.Mode = ApplianceMode.ComfortConstant;
                                    break;

                                //NowMode
                                case (int)OverrideDuration.UntilNextScheduleChange:
                                    overridePopupResult.Mode = ApplianceMode.ComfortNow;
                                    break;

                                case (int)OverrideDuration.UntilDate:
                                    overridePopupResult.Mode = ApplianceMode.ComfortTimed;
                                    overridePopupResult.OverrideDateTo = new DateTime(SelectedDate.Year,
                                                                                      SelectedDate.Month,
                                                                                      SelectedDate.Day,
                                                                                      SelectedTime.Hours,
                                                                                      SelectedTime.Minutes,
                                                                                      0);
                                    break;

                                default:
                                    throw new Exception($"Invalid override duration: {SelectedOverrideDuration}");
                            }
                            break;

                        case OverrideMode.Away:
                            switch (SelectedOverrideDuration)
                            {
                                //ConstantMode
                                case (int)OverrideDuration.Continuous:
                                    overridePopupResult.Mode = ApplianceMode.AwayConstant;
                                    break;

                                //NowMode
                                case (int)OverrideDuration.UntilNextScheduleChange:
                                    overridePopupResult.Mode = ApplianceMode.AwayNow;
                                    break;

                                case (int)OverrideDuration.UntilDate:
                                    overridePopupResult.Mode = ApplianceMode.AwayTimed;
                                    overridePopupResult.OverrideDateTo = new DateTime(SelectedDate.Year,
                                                                                      SelectedDate.Month,
                                                                                      SelectedDate.Day,
                                                                                      SelectedTime.Hours,
                                                                                      SelectedTime.Minutes,
                                                                                      0);
                                    break;

                                default:
                                    throw new Exception($"Invalid override duration: {SelectedOverrideDuration}");
                            }
                            break;

                        default:
                            throw new Exception($"Invalid override mode: {(int)_OverrideMode}");
                    }

                    // Check if the selected override date is in the future
                    if ((overridePopupResult.OverrideDateTo != null) && (overridePopupResult.OverrideDateTo < App.GetDateTimeForSiteTimeZone(DateTime.UtcNow)))
                    {
                        // Reached when an end time was set, that is for UntilDate. The end time is
                        // compared with the current site time, the same clock the defaults use, so
                        // an end time that has already passed keeps the dialog open and returns
                        // nothing.
                        await ShowDialogMessage(_dialogMessages.OverrideEndDateShouldBeInTheFuture, true);
                        return;
                    }

                    // Goes back with the result under the key overridePopupResult, the same key
                    // the Timer choice in ExecuteSelectModeCommand uses.
                    var param = new NavigationParameters();
                    param.Add("overridePopupResult", overridePopupResult);
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    await ShowDialogMessage(_dialogMessages.ErrorApplyingOverride, true);
                    Logger.LogException(ex, "ExecuteConfirmPeriodCommand", typeof(DialogOverrideViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteSelectModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        // Accepts a number or a numeric string as the command parameter. Anything
                        // else throws and lands in the inner catch, which shows
                        // ErrorApplyingOverride and logs the error.
                        int buttonSelected = Convert.ToInt32(obj);
                        switch (buttonSelected)
                        {
                            //Timer mode
                            case 1:
                                // Timer needs no duration, so it returns straight to the caller
                                // with Mode set to Timer and no end time.
                                var overridePopupResult = new OverridePopupResult()
                                {
                                    ZoneId = _ZoneId,
                                    Mode = ApplianceMode.Timer,
                                    OverridePopupMode = OverridePopupMode
                                };

                                var param = new NavigationParameters();
                                param.Add("overridePopupResult", overridePopupResult);
                                await NavigationService.GoBackAsync(param);
                                break;

                            //Eco mode
                            case 2:
                                // The other modes stay on the dialog: the mode buttons are hidden,
                                // and the user then picks a duration and confirms.
                                OverrideMode = OverrideMode.Eco;
                                ModeSelectionVisible = false;
                                break;

                            //Comfort mode
                            case 3:
                                OverrideMode = OverrideMode.Comfort;
                                ModeSelectionVisible = false;
                                break;

                            //Away mode
                            case 4:
                                OverrideMode = OverrideMode.Away;
                                ModeSelectionVisible = false;
                                break;

                            default:
                                throw new Exception($"Invalid override mode: {buttonSelected}");
                        }
                    }
                    catch (Exception ex)
                    {
                        await ShowDialogMessage(_dialogMessages.ErrorApplyingOverride, true);
                        Logger.LogException(ex, "ExecuteSelectModeCommand", typeof(DialogOverrideViewModel).ToString(), "");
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
