/*
 * Backs a dialog for choosing the weekdays that one day's plan is copied to. The caller passes the
 * source day as "currentDay". That day seeds a private list, which also holds every day the user
 * toggles on, and the bound Days collection is rebuilt from that list after each change. On
 * confirm, the source day is taken out of the list, and the remaining days go back with the source
 * day as a CopyToDaysPopupResult. Cancel returns with no parameters, and both navigating commands
 * skip taps while CanNavigate is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ElraLor.Common.Validation;
using ElraLor.Interfaces;
using ElraLor.Model;
using ElraLor.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using Prism.Services;
using ElraLor.Resx;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace ElraLor.ViewModels
{
    public class DialogCopyToDayViewModel : BaseViewModel
    {
        /// <summary>
        /// Day the plan is copied from. It is set once from the navigation parameters, and a tap
        /// never toggles it off.
        /// </summary>
        private short _CurrentDay;

        public ICommand CancelCommand { get; set; }
        public ICommand CopyPlanCommand { get; set; }
        public ICommand DaySelectedCommand { get; set; }

        private ObservableCollection<Int16> _Days = new ObservableCollection<Int16>();
        public ObservableCollection<Int16> Days
        {
            get => _Days;
            set => SetProperty(ref _Days, value);
        }

        /// <summary>
        /// Working set of selected days, which includes the source day until copy. Days is rebuilt
        /// from this list rather than edited in place.
        /// </summary>
        List<Int16> _DayList = new List<Int16>();

        public DialogCopyToDayViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            CopyPlanCommand = new Command(ExecuteCopyPlanCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
            
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("currentDay"))
                {
                    _CurrentDay = parameters.GetValue<short>("currentDay");

                    // The source day is added to the selection so it appears in Days. If the
                    // parameter is absent, the list stays empty.
                    _DayList.Add(_CurrentDay);
                    Days = new ObservableCollection<Int16>(_DayList);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", this.GetType().ToString(), "");
            }
        }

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
        private async void ExecuteCopyPlanCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Example: with source day 2 and days 4 and 6 toggled on, ToDays becomes [4,
                    // 6] and FromDay is 2. The list instance itself is handed over as ToDays.
                    _DayList.Remove(_CurrentDay);
                    NavigationParameters param = new NavigationParameters();
                    param.Add("copyToDaysPopupResult", new CopyToDaysPopupResult() { ToDays = _DayList, FromDay = _CurrentDay });
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCopyPlanCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        private void ExecuteDaySelectedCommand(object obj)
        {
            try
            {
                // Toggles a day: the source day is ignored, a day already listed is removed, and
                // an unlisted one is added. Tapping 4 twice therefore leaves the selection as it
                // was.
                Int16 day = Convert.ToInt16(obj);

                if (day == _CurrentDay) return;

                if (_DayList.Contains(day))
                    _DayList.Remove(day);
                else
                    _DayList.Add(day);

                // Assigning a new collection raises the property change, so bound views pick up
                // the updated selection.
                Days = new ObservableCollection<Int16>(_DayList);

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteDaySelectedCommand", this.GetType().ToString(), "");
            }
        }
    }
}
