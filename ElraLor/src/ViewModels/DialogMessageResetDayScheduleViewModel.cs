/*
 * Backs a confirmation dialog for resetting one day's schedule. The caller passes the day as
 * "selectedDay", which is mapped to a localized weekday name and placed in the confirmation text.
 * A button tap parses its parameter as a boolean and returns that answer as "resetDaySchedule".
 * The same day goes back as "selectedDay", so the caller knows which day the answer refers to.
 */
using System;
using System.Windows.Input;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogMessageResetDayScheduleViewModel : BaseViewModel
    {
        public ICommand ButtonTappedCommand { get; set; }

        private string _MessageText;
        public string MessageText
        {
            get => _MessageText;
            set => SetProperty(ref _MessageText, value);
        }
        /// <summary>
        /// Stored as an int although it arrives as a short. It is sent back unchanged with the
        /// answer.
        /// </summary>
        private int _Day { get; set; }




        public DialogMessageResetDayScheduleViewModel(
            INavigationService navigationService
            ) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("selectedDay"))
            {
                _Day = parameters.GetValue<short>("selectedDay");

                string dayDescriiption = string.Empty;

                // A value that matches none of the Days constants leaves the name empty, so the
                // message is formatted with a blank in its placeholder.
                switch (_Day)
                {
                    case (int)Common.Constants.Days.Monday:
                        dayDescriiption = LanguageResources.Monday;
                        break;
                    case (int)Common.Constants.Days.Tuesday:
                        dayDescriiption = LanguageResources.Tuesday;
                        break;
                    case (int)Common.Constants.Days.Wednesday:
                        dayDescriiption = LanguageResources.Wednesday;
                        break;
                    case (int)Common.Constants.Days.Thursday:
                        dayDescriiption = LanguageResources.Thursday;
                        break;
                    case (int)Common.Constants.Days.Friday:
                        dayDescriiption = LanguageResources.Friday;
                        break;
                    case (int)Common.Constants.Days.Saturday:
                        dayDescriiption = LanguageResources.Saturday;
                        break;
                    case (int)Common.Constants.Days.Sunday:
                        dayDescriiption = LanguageResources.Sunday;
                        break;
                }

                MessageText = string.Format(LanguageResources.AreYourSureYouWantToResetTheDaySchedule, dayDescriiption);
            }
        }

        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    bool result = false;

                    // bool.TryParse ignores case, so "True" or "true" gives true. Any other text,
                    // such as "Yes", leaves result false and counts as declining.
                    bool.TryParse(obj.ToString(), out result);

                    NavigationParameters param = new NavigationParameters();
                    param.Add("resetDaySchedule", result);
                    param.Add("selectedDay", _Day);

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
