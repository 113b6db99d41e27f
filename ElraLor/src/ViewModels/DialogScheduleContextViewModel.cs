/*
 * Backs a small context menu for a schedule. When the menu opens, it sets the first item's text to
 * view or edit depending on whether the schedule is the default one. A tap on an item returns a
 * ScheduleContextResultCodes value to the page that opened it.
 */
using ElraLor.Common.Constants;
using ElraLor.Resx;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class DialogScheduleContextViewModel : BaseViewModel
    {
        #region Public properties
        /// <summary>
        /// Context item tapped command.
        /// </summary>
        public ICommand ContextItemTappedCommand { get; set; }

        private string _ContextItemOneText;
        /// <summary>
        /// Text in Context item one.
        /// </summary>
        public string ContextItemOneText
        {
            get { return _ContextItemOneText; }
            set
            {
                SetProperty(ref _ContextItemOneText, value);
            }
        }

        /// <summary>
        /// Only the default schedule gets the view text and other schedules get the edit text,
        /// though both return the same ViewEdit code.
        /// </summary>
        private bool _IsDefault;
        /// <summary>
        /// Default schedule flag.
        /// </summary>
        public bool IsDefault
        {
            get { return _IsDefault; }
            set
            {
                SetProperty(ref _IsDefault, value);
            }
        }
        #endregion

        #region Constructor
        public DialogScheduleContextViewModel(INavigationService navigationService) :
            base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
        }
        #endregion

        #region Navigation
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("isDefault"))
            {
                IsDefault = parameters.GetValue<bool>("isDefault");
                ContextItemOneText = IsDefault ? LanguageResources.ViewSchedule : LanguageResources.EditSchedule;
            }
        }
        #endregion


        #region Private Functions
        /// <summary>
        /// Closes the menu on each tap and returns the chosen action under scheduleContextResult;
        /// CanNavigate ignores a second tap until the navigation has finished.
        /// </summary>
        private async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    int result = Convert.ToInt32(obj);
                    // Stays null for an index outside 0 to 3, so the menu then closes without
                    // handing back a result code.
                    NavigationParameters param = null;

                    switch (result)
                    {
                        case 0:
                            param = new NavigationParameters() { { "scheduleContextResult", ScheduleContextResultCodes.ViewEdit } };
                            break;
                        case 1:
                            param = new NavigationParameters() { { "scheduleContextResult", ScheduleContextResultCodes.SetToZones } };
                            break;
                        case 2:
                            param = new NavigationParameters() { { "scheduleContextResult", ScheduleContextResultCodes.CopyTo } };
                            break;
                        case 3:
                            param = new NavigationParameters() { { "scheduleContextResult", ScheduleContextResultCodes.Delete } };
                            break;

                    }

                    await NavigationService.GoBackAsync(param);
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
