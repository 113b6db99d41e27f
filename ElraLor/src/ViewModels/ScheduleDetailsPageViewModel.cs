/*
 * Lets the user view and edit the time periods of one schedule, one day of the week at a time, and
 * then save them to the API and the local cache. The schedule arrives as a navigation parameter,
 * and its periods are snapshotted so that a single day can be reset later. Most edits start with a
 * command that opens a dialog page. The dialog's answer comes back to OnNavigatedTo, which passes
 * it to a method that changes DirectSchedule.DirectSchedulePeriods in place, sets
 * _HasUnsavedChanges and rebuilds the visible list and gauge through LoadPeriodsForSelectedDay.
 * Commands share the CanNavigate flag so that they cannot overlap. Saving sends the full period
 * list, updates the cached schedules and zones, then leaves the page.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Resx;
using ElraLor.Services;
using ElraLor.Views;
using Acr.UserDialogs;
using Prism.Navigation;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Akavache;

namespace ElraLor.ViewModels
{
    public class ScheduleDetailsPageViewModel : BaseViewModel
    {
        DialogMessages _dialogMessages;
        IAPIService _apiService;
        /// <summary>
        /// The schedule being edited. Every edit method changes its DirectSchedulePeriods list,
        /// which holds all days together, each period tagged with its DayOfWeek.
        /// </summary>
        private DirectSchedule _DirectSchedule;
        public DirectSchedule DirectSchedule
        {
            get { return _DirectSchedule; }
            set { SetProperty(ref _DirectSchedule, value); }
        }

        /// <summary>
        /// Snapshot of the schedule's periods, taken in OnNavigatingTo. ResetScheduleForSelectedDay
        /// copies one day back from it, so it must not be changed by the edit methods.
        /// </summary>
        List<DirectSchedulePeriod> _OriginalDirectSchedulePeriods = new List<DirectSchedulePeriod>();
        public List<DirectSchedulePeriod> OriginalDirectSchedulePeriods
        {
            get { return _OriginalDirectSchedulePeriods; }
            set { SetProperty(ref _OriginalDirectSchedulePeriods, value); }
        }

        private DirectSchedulePeriod _SelectedSchedulePeriod;
        public DirectSchedulePeriod SelectedSchedulePeriod
        {
            get { return _SelectedSchedulePeriod; }
            set { SetProperty(ref _SelectedSchedulePeriod, value); }
        }

        /// <summary>
        /// The selected day's periods, sorted by StartTime. It is replaced with a new collection on
        /// every reload and is never edited in place, so Periods[0] is always the day's earliest
        /// period.
        /// </summary>
        private ObservableCollection<DirectSchedulePeriod> _Periods;
        public ObservableCollection<DirectSchedulePeriod> Periods
        {
            get { return _Periods; }
            set { SetProperty(ref _Periods, value); }
        }

        /// <summary>
        /// Gauge bars built by UpdateGauge, one per visible period, in reverse time order.
        /// </summary>
        private List<LinearPointer> _PeriodPointers = new List<LinearPointer>();
        public List<LinearPointer> PeriodPointers
        {
            get { return _PeriodPointers; }
            set { SetProperty(ref _PeriodPointers, value); }
        }

        /// <summary>
        /// Day-of-week value that filters DirectSchedulePeriods. It is compared directly with each
        /// period's DayOfWeek.
        /// </summary>
        private short _SelectedDay = 0;
        public short SelectedDay
        {
            get { return _SelectedDay; }
            set { SetProperty(ref _SelectedDay, value); }
        }

        #region Flags
        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        private bool _AllowAddPeriod;
        public bool AllowAddPeriod
        {
            get { return _AllowAddPeriod; }
            set { SetProperty(ref _AllowAddPeriod, value); }
        }

        private bool _HasPeriods;
        public bool HasPeriods
        {
            get { return _HasPeriods; }
            set { SetProperty(ref _HasPeriods, value); }
        }

        /// <summary>
        /// Set by every edit method and read only by ExecuteBackCommand, which uses it to decide
        /// between a confirm dialog and leaving at once.
        /// </summary>
        private bool _HasUnsavedChanges = false;
        /// <summary>
        /// Comes from the "fromAdd" parameter and decides in GoBack between resetting to the
        /// schedules tab and a plain back navigation.
        /// </summary>
        private bool _FromAdd = false;
        #endregion

        #region Commands
        public System.Windows.Input.ICommand OpenWeeklySummaryCommand { get; set; }
        public System.Windows.Input.ICommand DaySelectedCommand { get; set; }
        public System.Windows.Input.ICommand DeletePeriodCommand { get; set; }
        public System.Windows.Input.ICommand ChangePeriodCommand { get; set; }
        public System.Windows.Input.ICommand ResetCommand { get; set; }
        public System.Windows.Input.ICommand BackCommand { get; set; }
        public System.Windows.Input.ICommand SaveCommand { get; set; }
        public System.Windows.Input.ICommand CopyDayCommand { get; set; }
        public System.Windows.Input.ICommand ImportDayCommand { get; set; }
        public System.Windows.Input.ICommand AddSchedulePeriodCommand { get; set; }
        #endregion

        /// <summary>
        /// Binds each command to its handler. Each Execute* handler that opens a page guards itself
        /// with CanNavigate.
        /// </summary>
        public ScheduleDetailsPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            OpenWeeklySummaryCommand = new Command(ExecuteOpenWeeklySummaryCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
            AddSchedulePeriodCommand = new Command(ExecuteAddSchedulePeriodCommand);
            BackCommand = new Command(ExecuteBackCommand);
            ChangePeriodCommand = new Command(ExecuteChangePeriodCommand);
            DeletePeriodCommand = new Command(ExecuteDeletePeriodCommand);
            ResetCommand = new Command(ExecuteResetCommand);
            CopyDayCommand = new Command(ExecuteCopyDayCommand);
            ImportDayCommand = new Command(ExecuteImportDayCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
        }
   
        /// <summary>
        /// Runs before OnNavigatedTo, so DirectSchedule and the snapshot are set before
        /// OnNavigatedTo loads the periods for the day.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.ContainsKey("currentDay"))
            {
                SelectedDay = parameters.GetValue<short>("currentDay");
            }

            if (parameters.ContainsKey("selectedSchedule"))
            {
                DirectSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                // The snapshot is taken here, once per "selectedSchedule" parameter, so a later
                // reset goes back to the state the page opened with and not to the last save.
                OriginalDirectSchedulePeriods = new List<DirectSchedulePeriod>(DirectSchedule.DirectSchedulePeriods.Clone());
            }
        }

        /// <summary>
        /// Handles every parameter key on its own, in a fixed order, so one navigation can trigger
        /// several steps. Dialog results arrive here when a dialog page returns. Exceptions are
        /// logged and not shown, and CanNavigate is set back to true in finally.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("fromAdd"))
                {
                    _FromAdd = parameters.GetValue<bool>("fromAdd");
                }

                if (parameters.ContainsKey("selectedSchedule"))
                {
                    // Loading depends on OnNavigatingTo having already set DirectSchedule from the
                    // same parameter.
                    LoadPeriodsForSelectedDay();
                }

                //Returned from CopyToDay popup
                if (parameters.ContainsKey("copyToDaysPopupResult"))
                {
                    CopyToDaysPopupResult result = parameters.GetValue<CopyToDaysPopupResult>("copyToDaysPopupResult");

                    // The FromDay and ToDays chosen in the copy dialog are applied to this
                    // schedule.
                    CopyCurrentDayPeriodsToSelectedDays(result.FromDay, result.ToDays);
                }

                //Returned from ImportDay popup
                if (parameters.ContainsKey("importFromSchedule"))
                {
                    var scheduleToImportFrom = parameters.GetValue<DirectSchedule>("importFromSchedule");
                    ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule(scheduleToImportFrom);
                }

                //Returned from dialog add/edit SchedulePeriod
                if (parameters.ContainsKey("addEditSchedulePeriodPopupResult"))
                {
                    var result = parameters.GetValue<AddEditSchedulePeriodPopupResult>("addEditSchedulePeriodPopupResult");

                    switch (result.SchedulePeriodTimePopupMode)
                    {
                        case SchedulePeriodTimePopupMode.Add:
                            // The day comes from the dialog result, not from SelectedDay, so the
                            // new period is tagged with whichever day the dialog reports.
                            InsertPeriodForSelectedDay(result.SelectedDay, result.TimeSelectedInMinutes, result.SelectedMode);
                            break;
                        case SchedulePeriodTimePopupMode.Edit:
                            // SelectedSchedulePeriod acts only as a guard here. The period that is
                            // changed is the one carried in the result.
                            if (SelectedSchedulePeriod != null)
                            {
                                UpdateSelectedPeriod(result.SelectedSchedulePeriod, result.TimeSelectedInMinutes, result.SelectedMode);
                            }
                            break;
                    }
                }

                //Returned from reset Schedule dialog
                if (parameters.ContainsKey("resetDaySchedule"))
                {
                    if (parameters.GetValue<bool>("resetDaySchedule"))
                    {
                        // The day to reset is read from the dialog's returned "selectedDay"
                        // parameter, not from SelectedDay.
                        ResetScheduleForSelectedDay(parameters.GetValue<short>("selectedDay"));
                    }
                }

                //handle messages passed back from DialogMessage         
                if (parameters.ContainsKey("message"))
                {
                    // Blocks other commands while the unsaved-changes answer is handled. The
                    // finally block lets them run again, including after an awaited save.
                    CanNavigate = false;

                    DialogMessage message = parameters.GetValue<DialogMessage>("message");

                    var result = message.Result;

                    // The dialog is identified by its title, so only the unsaved-changes dialog is
                    // answered here. A result other than Button1 or Button2 does nothing.
                    if (message.Title == _dialogMessages.Schedule_UnsavedChanges.Title)
                    {
                        switch (message.Result)
                        {
                            case "Button1":
                                //User clicked DIscard button
                                GoBack();
                                break;
                            case "Button2":
                                //User clicked Save button
                                //Save periods
                                await SaveSchedulePeriods();
                                break;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(ScheduleDetailsPageViewModel).ToString(), "");
            }
            finally
            {
                //reset flag
                CanNavigate = true;
            }
         
        }

        /// <summary>
        /// Switches the visible day. obj is converted with Convert.ToInt16, so a string such as "3"
        /// and a number both work, while a value that cannot be converted is logged.
        /// </summary>
        void ExecuteDaySelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The selection is cleared even when the same day is tapped again, although no
                    // reload happens in that case.
                    SelectedSchedulePeriod = null;

                    //Only load periods if day is diferent than current day
                    //To avoid refreshing periods in the same day
                    var day = Convert.ToInt16(obj);

                    bool reloadPeriods = day != SelectedDay;

                    SelectedDay = day;

                    if (reloadPeriods)
                        LoadPeriodsForSelectedDay();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteDaySelectedCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Leaves the page at once when nothing has changed. Otherwise it opens the unsaved-changes
        /// dialog, whose answer comes back to OnNavigatedTo to discard or save.
        /// </summary>
        async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (_HasUnsavedChanges)
                    {
                        await ShowDialogMessage(_dialogMessages.Schedule_UnsavedChanges, false);                     
                    }
                    else
                    { 
                        GoBack();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// With _FromAdd it navigates to an absolute path starting with "/", which Prism treats as
        /// a reset of the navigation stack to MainPage on the schedules tab. Otherwise it pops this
        /// page and passes "returningFromSchedulePeriods" to the previous page.
        /// </summary>
        async void GoBack()
        {
            if (_FromAdd)
            {
                await NavigationService.NavigateAsync($"/NavigationPage/MainPage?selectedTab=SchedulesList");
            }
            else
            {
                NavigationParameters param = new NavigationParameters();
                param.Add("returningFromSchedulePeriods", true);
                await NavigationService.GoBackAsync(param);
            }
        }

        /// <summary>
        /// Passes the whole schedule, all days included, to the weekly summary dialog.
        /// </summary>
        async void ExecuteOpenWeeklySummaryCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectedSchedule", _DirectSchedule);
                    await NavigationService.NavigateAsync($"DialogScheduleWeeklyView", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenWeeklySummaryCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the mode-and-time dialog in Add mode for SelectedDay. Its result returns to
        /// OnNavigatedTo and ends in InsertPeriodForSelectedDay.
        /// </summary>
        async void ExecuteAddSchedulePeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedSchedulePeriod = null;

                    //Build a list of used times
                    List<short> existingTimesInSchedule = Periods
                        .Select(x => x.StartTime).ToList();

                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectedDay", SelectedDay);
                    param.Add("schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Add);
                    param.Add("existingTimesInSchedule", existingTimesInSchedule);
                    await NavigationService.NavigateAsync($"DialogSchedulePeriodModeAndTime", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAddSchedulePeriodCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the copy dialog with the current day. The dialog's result returns as
        /// "copyToDaysPopupResult" and is handled by CopyCurrentDayPeriodsToSelectedDays.
        /// </summary>
        async void ExecuteCopyDayCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("currentDay", SelectedDay);
                    await NavigationService.NavigateAsync($"DialogCopyToDay", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCopyDayCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the schedule picker in import mode for the same site, passing this schedule's id.
        /// The chosen schedule returns as "importFromSchedule".
        /// </summary>
        async void ExecuteImportDayCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectScheduleMode", SelectScheduleMode.ImportSchedule);
                    param.Add("siteId", DirectSchedule.SiteId);
                    param.Add("currentScheduleId", DirectSchedule.Id);
                    await NavigationService.NavigateAsync($"SelectSchedule", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteImportDayCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds Periods for SelectedDay from DirectSchedule, sets each period's duration label
        /// and delete flag, updates the add and empty flags, and redraws the gauge. Every edit
        /// method ends by calling it, so it is the only place where the view's state is derived.
        /// </summary>
        void LoadPeriodsForSelectedDay()
        {
            // Periods is emptied first, so if the query below throws it stays empty and does not
            // show the previous day.
            Periods = new ObservableCollection<DirectSchedulePeriod>();
            SelectedSchedulePeriod = null;
            IsRefreshing = true;
            try
            {
                // Sorting by StartTime is needed because edits add periods at the end of the list,
                // and both the duration calculation and the Periods[0] checks rely on time order.
                List<DirectSchedulePeriod> periods = DirectSchedule.DirectSchedulePeriods
                    .Where(x => x.DayOfWeek == SelectedDay).OrderBy(x => x.StartTime).ToList();

                for (int i = 0; i < periods.Count; i++)
                {
                    TimeSpan currentStartTime = TimeSpan.FromMinutes(periods[i].StartTime);
                    // 1440 minutes is the end of the day, and the last period's duration runs up
                    // to it.
                    TimeSpan finalTime = TimeSpan.FromMinutes(1440);
                    bool isLastPeriod = (i == periods.Count - 1);

                    int hours = 0;
                    int minutes = 0;

                    if (isLastPeriod)
                    {
                        // For example, a last period starting at 1080 gives 1440 − 1080 = 360
                        // minutes, so hours = 6 and minutes = 0, and the label becomes "6h ".
                        var durationTime = finalTime - currentStartTime;

                        //Handle 00:00:00 case
                        if (durationTime.Days == 1)
                            hours = 24;
                        else
                        {
                            durationTime.Add(TimeSpan.FromMinutes(1));
                            hours = durationTime.Hours;
                            minutes = durationTime.Minutes;
                        }
                    }
                    else
                    {
                        TimeSpan nextPeriodStartTime = TimeSpan.FromMinutes(periods[i + 1].StartTime);

                        // For example, a period starting at 390 followed by one at 1020 gives 630
                        // minutes, so hours = 10 and minutes = 30, and the label becomes "10h
                        // 30m".
                        var durationTime = nextPeriodStartTime - currentStartTime;

                        //Handle 00:00:00 case
                        if (durationTime.Days == 1)
                            hours = 24;
                        else
                        {
                            durationTime.Add(TimeSpan.FromMinutes(1));
                            hours = durationTime.Hours;
                            minutes = durationTime.Minutes;
                        }
                    }

                    // Each part is left out when its value is zero, so the label can be "6h ", "
                    // 30m" or a single space, but it always keeps the separating space.
                    string timeString = String.Format("{0} {1}", (hours > 0 ? $"{hours}{"h"}" : ""), (minutes > 0 ? $"{minutes}{"m"}" : ""));

                    periods[i].FormattedTimeUntilNextPeriod = timeString;

                    // The first, earliest period of a day can never be deleted, and no period of a
                    // default schedule can be. ExecuteDeletePeriodCommand checks the same rules.
                    periods[i].AllowDelete = !DirectSchedule.IsDefault && i > 0;
                }

                HasPeriods = (periods.Count > 0);
                // A day can hold at most 8 periods: with 7 periods adding is still allowed, with 8
                // it is not, and a default schedule never allows it.
                AllowAddPeriod = !DirectSchedule.IsDefault && periods.Count < 8;

                //assign new value
                Periods = new ObservableCollection<DirectSchedulePeriod>(periods);

                UpdateGauge();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(LoadPeriodsForSelectedDay), typeof(ScheduleDetailsPageViewModel).ToString(), "");
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Builds one bar per visible period that ends at the next period's start time, or at 1440
        /// for the last period. For example, starts at 0, 360 and 1080 give values 360, 1080 and
        /// 1440.
        /// </summary>
        void UpdateGauge()
        {
            try
            {   
                List<LinearPointer> pointerList = new List<LinearPointer>();
                for (int i = 0; i < Periods.Count; i++)
                {
                    //last period
                    bool isLastPeriod = (i == (Periods.Count - 1));

                    BarPointer pointer = new BarPointer
                    {
                        //Assign value to next period's StartTime - makes gauge bar the correct value
                        Value = isLastPeriod ? 1440 : Periods[i + 1].StartTime,

                    };

                    // Mode is stored as a short and is compared with the ScheduleMode values cast
                    // to int. Any mode not listed gets the default color.
                    switch (Periods[i].Mode)
                    {
                        case (int)ScheduleMode.Comfort:
                            pointer.Color = Color.FromHex("#E4385C");
                            break;
                        case (int)ScheduleMode.Eco:
                            pointer.Color = Color.FromHex("90A6CE");
                            break;
                        case (int)ScheduleMode.Away:
                            pointer.Color = Color.FromHex("85B987");
                            break;
                        default:
                            pointer.Color = Color.FromHex("868686");
                            break;
                    }

                    //apply rounded corners for last period (at the top of the gauge bar)
                    pointer.CornerRadiusType = isLastPeriod ? CornerRadiusType.End : CornerRadiusType.None;
                    pointer.CornerRadius = 6;

                    //apply bar thickness
                    pointer.Thickness = 12;

                    //Add pointer to list
                    pointerList.Add(pointer);
                }

                // After reversing, the list runs from the latest period to the earliest, so the
                // full-length bar that ends at 1440 comes first. From the example above the values
                // become 1440, 1080 and 360.
                pointerList.Reverse();

                //Apply pointers to dislay on char
                PeriodPointers = pointerList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateGauge), typeof(WifiList).ToString(), "");
            }
        }

        /// <summary>
        /// Opens the mode-and-time dialog in Edit mode for the tapped period. On a default schedule
        /// it returns early, and finally still sets CanNavigate back to true.
        /// </summary>
        async void ExecuteChangePeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //default schedule is not editable
                    if (DirectSchedule.IsDefault)
                        return;

                    DirectSchedulePeriod schedulePeriod = (DirectSchedulePeriod)obj;

                    SelectedSchedulePeriod = schedulePeriod;

                    //Build a list of used times
                    List<short> existingTimesInSchedule = Periods.Where(x => x != schedulePeriod)
                       .Select(x => x.StartTime).ToList();

                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectedSchedulePeriod", schedulePeriod);
                    param.Add("selectedDay", SelectedDay);
                    param.Add("schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Edit);
                    param.Add("existingTimesInSchedule", existingTimesInSchedule);
                    // The first-period flag comes from Periods[0], the day's earliest period after
                    // sorting.
                    param.Add("isFirstPeriod", schedulePeriod == Periods[0]);
                    await NavigationService.NavigateAsync($"DialogSchedulePeriodModeAndTime", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteChangePeriodCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Finds the matching entry in the full period list using == and changes its time and mode
        /// in place. If nothing matches, Find returns null and the assignment throws, and the
        /// exception is logged by OnNavigatedTo.
        /// </summary>
        private void UpdateSelectedPeriod(DirectSchedulePeriod selectedPeriod, short selectedTime, ScheduleMode selectedMode)
        {
            var period = DirectSchedule.DirectSchedulePeriods.Find(x => x == selectedPeriod);
            //update period
            period.StartTime = selectedTime;
            period.Mode = (short)selectedMode;

            _HasUnsavedChanges = true;

            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// Removes the day's current periods and adds back that day's entries from
        /// OriginalDirectSchedulePeriods, each passed through Clone() first. Other days are left as
        /// they are.
        /// </summary>
        private void ResetScheduleForSelectedDay(short selectedDay)
        {
            // The list is built with ToList before the removals start, so the loop below does not
            // enumerate the list it is changing.
            List<DirectSchedulePeriod> periodsForSelectedDayToRemove = DirectSchedule.DirectSchedulePeriods
                .Where(x => x.DayOfWeek == selectedDay).ToList();

            List<DirectSchedulePeriod> periodsForSelectedDayInOriginalDataToAdd = OriginalDirectSchedulePeriods
                .Where(x => x.DayOfWeek == selectedDay).ToList();

            foreach (var p in periodsForSelectedDayToRemove)
            {
                DirectSchedule.DirectSchedulePeriods.Remove(p);
            }

            foreach (var p in periodsForSelectedDayInOriginalDataToAdd)
            {
                DirectSchedule.DirectSchedulePeriods.Add(p.Clone());
            }

            _HasUnsavedChanges = true;

            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// For each target day, it clears that day and then adds a new period for each period of
        /// fromDay, with the same mode, ScheduleId and start time. If toDays contains fromDay, that
        /// day is cleared first and the query then finds nothing to copy, so the day ends up empty.
        /// </summary>
        private void CopyCurrentDayPeriodsToSelectedDays(short fromDay, List<short> toDays)
        {
            foreach (short day in toDays)
            {
                //Remove all periods from directSchedule.DirectSchedulePeriods, for the selected day
                DirectSchedule.DirectSchedulePeriods.RemoveAll(x => x.DayOfWeek == day);

                //Now get all periods to copy
                List<DirectSchedulePeriod> periodsForCurrentDayToCopy = DirectSchedule.DirectSchedulePeriods
                    .Where(x => x.DayOfWeek == fromDay).ToList();

                //Loop to insert 
                foreach (var p in periodsForCurrentDayToCopy)
                {
                    DirectSchedule.DirectSchedulePeriods.Add(
                    new DirectSchedulePeriod()
                    {
                        DayOfWeek = day,
                        Mode = p.Mode,
                        ScheduleId = p.ScheduleId,
                        StartTime = p.StartTime
                    });
                }
            }

            _HasUnsavedChanges = true;

            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// Replaces only SelectedDay's periods with that same day's periods from another schedule.
        /// An empty source day leaves the selected day with no periods.
        /// </summary>
        private void ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule(DirectSchedule copyFromDirectSchedule)
        {
            //Remove all periods from directSchedule.DirectSchedulePeriods, for the selected day
            DirectSchedule.DirectSchedulePeriods.RemoveAll(x => x.DayOfWeek == SelectedDay);

            //Now get all periods to copy
            List<DirectSchedulePeriod> periodsForSelectedDayToCopy = copyFromDirectSchedule.DirectSchedulePeriods
                .Where(x => x.DayOfWeek == SelectedDay).ToList();

            //Add the periods to the selected schedule
            foreach (var p in periodsForSelectedDayToCopy)
            {
                // Fresh instances keep the imported schedule's objects out of this schedule.
                // ScheduleId is set to this schedule's id.
                DirectSchedule.DirectSchedulePeriods.Add(
                new DirectSchedulePeriod()
                {
                    DayOfWeek = SelectedDay,
                    Mode = p.Mode,
                    ScheduleId = DirectSchedule.Id,
                    StartTime = p.StartTime
                });
            }

            _HasUnsavedChanges = true;

            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// The new period is added at the end of the full list. LoadPeriodsForSelectedDay then
        /// sorts it into place for display.
        /// </summary>
        private void InsertPeriodForSelectedDay(short selectedDay, short selectedTime, ScheduleMode selectedMode)
        { 
            //Create a new instance of a DirectSchedulePeriod and add it to the array
            var newSchedule = new DirectSchedulePeriod()
            {
                DayOfWeek = selectedDay,
                Mode = (short)selectedMode,
                ScheduleId = DirectSchedule.Id,
                StartTime = selectedTime
            };

            _HasUnsavedChanges = true;

            DirectSchedule.DirectSchedulePeriods.Add(newSchedule);

            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// Removes a period from the schedule unless the schedule is default or the period is the
        /// day's first. Returning early from inside try still runs finally, which sets CanNavigate
        /// back.
        /// </summary>
        void ExecuteDeletePeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //default schedule is not editable
                    if (DirectSchedule.IsDefault)
                        return;

                    DirectSchedulePeriod periodToDelete = (DirectSchedulePeriod)obj;

                    //first period is not deletable
                    if (periodToDelete == Periods[0])
                        return;
                  
                    // It is removed from the full list, not from Periods, and the following reload
                    // rebuilds Periods from that list.
                    DirectSchedule.DirectSchedulePeriods.Remove(periodToDelete);

                    _HasUnsavedChanges = true;

                    LoadPeriodsForSelectedDay();

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteDeletePeriodCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }           
        }

        /// <summary>
        /// Only asks for confirmation. The reset itself happens in OnNavigatedTo when the dialog
        /// returns "resetDaySchedule" as true.
        /// </summary>
        async void ExecuteResetCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectedDay", SelectedDay);
                    await NavigationService.NavigateAsync($"DialogMessageResetDaySchedule", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteResetCommand), typeof(ScheduleDetailsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Has no catch of its own, because SaveSchedulePeriods handles its exceptions through
        /// HandleError.
        /// </summary>
        async void ExecuteSaveCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await SaveSchedulePeriods();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Saves only when Connectivity reports internet access; otherwise it returns without
        /// saving or navigating. It sends all of the schedule's periods, for every day, to the API,
        /// then updates the local cache and leaves the page. Any exception, including a null
        /// SiteId, goes to HandleError with the could-not-update message.
        /// </summary>
        async Task SaveSchedulePeriods()
        {
            try
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    //Show loading dialog
                    using (var loading = _dialogs.Loading(LanguageResources.Saving))
                    {
                        Logger.LogEvent("Calling API to update schedule periods", "SaveSchedulePeriods", typeof(ScheduleDetailsPageViewModel).ToString());

                        //Call API to update periods
                        await _apiService.UpdateSchedulePeriods(new UpdateSchedulePeriodsRequest()
                        {
                            SiteId = DirectSchedule.SiteId.Value,
                            ScheduleId = DirectSchedule.Id,
                            Periods = DirectSchedule.DirectSchedulePeriods
                        });

                        Logger.LogEvent("Schedule periods updated in cloud - updating cache", "SaveSchedulePeriods", typeof(ScheduleDetailsPageViewModel).ToString());


                        //Get all schedules
                        List<DirectSchedule> schedulesCache = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));

                        if (schedulesCache == null)
                            schedulesCache = new List<DirectSchedule>();

                        //Remove the one we are changing from cache (and add it back with new change - because it might not have existed)
                        schedulesCache = schedulesCache.Where(x => x.Id != DirectSchedule.Id).ToList();

                        //Add it back with new change
                        schedulesCache.Add(DirectSchedule);

                        await BlobCache.LocalMachine.InsertObject<List<DirectSchedule>>("Schedules", schedulesCache);

                        //Also update cached Zones for the current site, since we've made a schedule change and they might change
                        List<DirectZone> zonesCache = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"{"Zones"}{DirectSchedule.SiteId.Value}").Catch(Observable.Return(new List<DirectZone>()));

                        if (zonesCache == null)
                            zonesCache = new List<DirectZone>();

                        //Only update zones using the schedule being updated
                        List<DirectZone> zonesAffected = zonesCache.Where(x => x.DirectZoneSetting.ScheduleId == DirectSchedule.Id).ToList();

                        //update the zone's property with the new schedule
                        foreach (var zone in zonesAffected)
                            zone.DirectZoneSetting.DirectSchedule = DirectSchedule;

                        await BlobCache.LocalMachine.InsertObject<List<DirectZone>>($"{"Zones"}{DirectSchedule.SiteId.Value}", zonesCache);

                        //Go back to schedules list
                        GoBack();
                    }
                }
            }
            catch (Exception e)
            {
                HandleError(e, nameof(ExecuteSaveCommand), typeof(ScheduleDetailsPageViewModel).ToString(), _dialogMessages.CouldNotUpdateSchedule);  
            }

        }
    }
}
