/*
 * Backs a read-only dialog that draws a whole week of a schedule as seven linear gauges. When
 * navigation supplies a schedule, OnNavigatingTo keeps it, builds a new list from its cloned
 * periods and sets the title to the schedule name. It then calls UpdateGauges, which fills one
 * bar-pointer list per weekday property for the view to bind. GetPointersForDay turns one day's
 * periods, sorted by start minute, into bars that end at each next start or at minute 1440. The
 * close command only navigates back, guarded by CanNavigate.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Interfaces;
using ElraLor.Model;
using Prism.Navigation;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogScheduleWeeklyViewViewModel : BaseViewModel
    {
        /// <summary>
        /// Working list of every period across the week; GetPointersForDay filters it by DayOfWeek.
        /// </summary>
        private List<DirectSchedulePeriod> _DirectSchedulePeriods = new List<DirectSchedulePeriod>();
        /// <summary>
        /// One pointer list per weekday, filled in UpdateGauges from day index 0 for Mon through 6
        /// for Sun.
        /// </summary>
        private List<LinearPointer> _PeriodPointersMon = new List<LinearPointer>();
        private List<LinearPointer> _PeriodPointersTue = new List<LinearPointer>();
        private List<LinearPointer> _PeriodPointersWed = new List<LinearPointer>();
        private List<LinearPointer> _PeriodPointersThurs = new List<LinearPointer>();
        private List<LinearPointer> _PeriodPointersFri = new List<LinearPointer>();
        private List<LinearPointer> _PeriodPointersSat = new List<LinearPointer>();
        private List<LinearPointer> _PeriodPointersSun = new List<LinearPointer>();
        private DirectSchedule _DirectSchedule;
        private string _Title;
        public DialogScheduleWeeklyViewViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
           }

        public ICommand CloseCommand { get; set; }

        public DirectSchedule DirectSchedule
        {
            get { return _DirectSchedule; }
            set { SetProperty(ref _DirectSchedule, value); }
        }

        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        public List<DirectSchedulePeriod> DirectSchedulePeriods
        {
            get { return _DirectSchedulePeriods; }
            set { SetProperty(ref _DirectSchedulePeriods, value); }
        }

        #region Getters / Setters
        public List<LinearPointer> PeriodPointersMon
        {
            get { return _PeriodPointersMon; }
            set { SetProperty(ref _PeriodPointersMon, value); }
        }
        public List<LinearPointer> PeriodPointersTue
        {
            get { return _PeriodPointersTue; }
            set { SetProperty(ref _PeriodPointersTue, value); }
        }
        public List<LinearPointer> PeriodPointersWed
        {
            get { return _PeriodPointersWed; }
            set { SetProperty(ref _PeriodPointersWed, value); }
        }
        public List<LinearPointer> PeriodPointersThurs
        {
            get { return _PeriodPointersThurs; }
            set { SetProperty(ref _PeriodPointersThurs, value); }
        }
        public List<LinearPointer> PeriodPointersFri
        {
            get { return _PeriodPointersFri; }
            set { SetProperty(ref _PeriodPointersFri, value); }
        }
        public List<LinearPointer> PeriodPointersSat
        {
            get { return _PeriodPointersSat; }
            set { SetProperty(ref _PeriodPointersSat, value); }
        }
        public List<LinearPointer> PeriodPointersSun
        {
            get { return _PeriodPointersSun; }
            set { SetProperty(ref _PeriodPointersSun, value); }
        }

        #endregion

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            // Without the selectedSchedule key nothing is set, and the gauges keep their empty
            // lists.
            if (parameters.ContainsKey("selectedSchedule"))
            {
                DirectSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                // A new List is built here, so the list behind DirectSchedulePeriods is a
                // different collection object from the schedule's own.
                DirectSchedulePeriods = new List<DirectSchedulePeriod>(DirectSchedule.DirectSchedulePeriods.Clone());
                Title = DirectSchedule.ScheduleName;
                UpdateGauges();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(DialogScheduleWeeklyViewViewModel).ToString());
            }
            finally
            {
                // Reopens the CanNavigate gate each time the page is shown, so the close command
                // responds on arrival.
                CanNavigate = true;
            }
        }

        #region Commands
        private async void ExecuteCloseCommand(object obj)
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
                    Logger.LogException(ex, "ExecuteCloseCommand", typeof(DialogScheduleWeeklyViewViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion

        #region Methods        

        /// <summary>
        /// Each assignment goes through SetProperty, so the view is notified once per day. If one
        /// day throws, the error is logged and the days after it keep their previous lists.
        /// </summary>
        private void UpdateGauges()
        {
            try
            {
                PeriodPointersMon = GetPointersForDay(0);
                PeriodPointersTue = GetPointersForDay(1);
                PeriodPointersWed = GetPointersForDay(2);
                PeriodPointersThurs = GetPointersForDay(3);
                PeriodPointersFri = GetPointersForDay(4);
                PeriodPointersSat = GetPointersForDay(5);
                PeriodPointersSun = GetPointersForDay(6);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "UpdateGauges", typeof(DialogScheduleWeeklyViewViewModel).ToString());
            }            
        }

        private List<LinearPointer> GetPointersForDay(short selectedDay)
        {
            List<LinearRange> ranges = new List<LinearRange>();
            LinearGaugeAnnotationCollection anns = new LinearGaugeAnnotationCollection();
            List<LinearPointer> pointers = new List<LinearPointer>();

            // Sorting by StartTime lets each bar end where the next period begins; a day with no
            // periods returns an empty list.
            var selectedDayItems = DirectSchedulePeriods.Where(x => x.DayOfWeek == selectedDay).OrderBy(x => x.StartTime).ToList();
            for (int i = 0; i < selectedDayItems.Count(); i++)
            {
                // The last period of the day has no successor, so its bar runs to 1440, the number
                // of minutes in a day.
                bool isLastItem = i == selectedDayItems.Count() - 1;

                // Only the end Value is set, so each bar spans from the scale start to that end.
                // With periods at 360 Eco and 1080 Comfort, the bars end at 1080 and 1440, and the
                // Comfort period shows as the stretch from 1080 to 1440.
                BarPointer bar = new BarPointer()
                {
                    Value = isLastItem ? 1440 : selectedDayItems[i + 1].StartTime,
                };
                    
                // Mode is compared against ScheduleMode values cast to short; Shutdown and any
                // unrecognised value fall through to the default color.
                switch (selectedDayItems[i].Mode)
                {
                    case (short)ScheduleMode.Comfort:
                        bar.Color = Color.FromHex("#E4385C");
                        break;
                    case (short)ScheduleMode.Eco:
                        bar.Color = Color.FromHex("90A6CE");
                        break;
                    case (short)ScheduleMode.Away:
                        bar.Color = Color.FromHex("85B987");
                        break;
                    default:
                        bar.Color = Color.FromHex("868686");
                        break;
                }
                // Only the final bar rounds both ends, while the others round just the start; the
                // radius of 6 is half the thickness of 12.
                bar.CornerRadiusType = isLastItem ? CornerRadiusType.Both : CornerRadiusType.Start;
                bar.CornerRadius = 6;
                bar.Thickness = 12;

                pointers.Add(bar);
            }

            // Reversing puts the bar ending at 1440 first and the earliest-ending bar last, giving
            // [1440, 1080] for the example above.
            pointers.Reverse();
            return pointers;
        }
        #endregion
    }
}
