using System;
using System.Windows.Input;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    /// <summary>
    /// Confirmation popup for resetting one day's schedule. It echoes the day back so the caller
    /// knows which day to reset.
    /// </summary>
    public class DialogMessageResetDayScheduleViewModel : BaseViewModel
    {
        public ICommand ButtonTappedCommand { get; set; }

        private string _MessageText;
        public string MessageText
        {
            get => _MessageText;
            set => SetProperty(ref _MessageText, value);
        }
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
                // Day indices are 0 for Monday through 6 for Sunday.
                _Day = parameters.GetValue<short>("selectedDay");

                string dayDescriiption = string.Empty;

                // A value outside 0 to 6 leaves the description empty, so the message is still
                // built but names no day.
                switch (_Day)
                {
                    case 0:
                        dayDescriiption = LanguageResources.Monday;
                        break;
                    case 1:
                        dayDescriiption = LanguageResources.Tuesday;
                        break;
                    case 2:
                        dayDescriiption = LanguageResources.Wednesday;
                        break;
                    case 3:
                        dayDescriiption = LanguageResources.Thursday;
                        break;
                    case 4:
                        dayDescriiption = LanguageResources.Friday;
                        break;
                    case 5:
                        dayDescriiption = LanguageResources.Saturday;
                        break;
                    case 6:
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

                    // Anything that does not parse as "true" or "false" counts as false, meaning
                    // no reset.
                    bool.TryParse(obj.ToString(), out result);

                    NavigationParameters param = new NavigationParameters();
                    param.Add("resetDaySchedule", result);
                    // The day is echoed as an int, though it is received as a short. Callers must
                    // read it back as int.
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
