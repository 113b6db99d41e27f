/*
 * Backs a dialog that lets the user pick one of four schedule modes for a schedule period.
 * OnNavigatingTo keeps the period handed in by the caller. The select command maps the pressed
 * button's number to a ScheduleMode and returns it, paired with that period, to the previous page
 * through GoBackAsync parameters. Cancel returns with no parameters. Both commands share the base
 * class's CanNavigate flag, so only one navigation runs at a time.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogSchedulePeriodModeViewModel : BaseViewModel
    {
        public DialogSchedulePeriodModeViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
        }

        public ICommand SelectModeCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        

        /// <summary>
        /// Held only to be echoed back in the result, so the caller knows which period the chosen
        /// mode belongs to; it stays null if no period was passed.
        /// </summary>
        private DirectSchedulePeriod _SelectedSchedulePeriod { get; set; }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    _SelectedSchedulePeriod = parameters.GetValue<DirectSchedulePeriod>("selectedSchedulePeriod");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogSchedulePeriodModeViewModel).ToString());
            }
        }

        #region Methods       

        /// <summary>
        /// Going back without parameters tells the caller that no mode was chosen, and the finally
        /// block reopens the CanNavigate gate even if GoBackAsync throws.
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

        private async void ExecuteSelectModeCommand(object obj)
        {
            if (CanNavigate)
            {
                // CanNavigate is cleared before the await, so repeated taps during the transition
                // are ignored rather than navigating back twice.
                CanNavigate = false;

                try
                {
                    // Convert.ToInt32 accepts both numeric and string command parameters, so a
                    // CommandParameter of "3" yields 3, which maps to Away below.
                    int buttonSelected = Convert.ToInt32(obj);

                    ScheduleMode mode = ScheduleMode.Eco;
                    switch (buttonSelected)
                    {
                        case 1:
                            mode = ScheduleMode.Eco;
                            break;
                        case 2:
                            mode = ScheduleMode.Comfort;
                            break;
                        case 3:
                            mode = ScheduleMode.Away;
                            break;
                        case 4:
                            mode = ScheduleMode.Shutdown;
                            break;
                        // Any value outside 1 to 4 throws here; the catch below logs it and the
                        // dialog stays open with no result sent.
                        default:
                            throw new Exception("Invalid override mode: " + buttonSelected);
                    }

                    EditScheduleModePopupResult popupResult = new EditScheduleModePopupResult();
                    popupResult.SelectedSchedulePeriod = _SelectedSchedulePeriod;
                    popupResult.Mode = mode;

                    NavigationParameters param = new NavigationParameters();
                    // The previous page reads the chosen mode and period under this key.
                    param.Add("editScheduleModePopupResult", popupResult);
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectModeCommand", typeof(DialogSchedulePeriodModeViewModel).ToString());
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
