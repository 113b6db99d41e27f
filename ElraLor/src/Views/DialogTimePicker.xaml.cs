using System;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using ElraLor.ViewModels;
using Prism.Navigation;
using System.Collections.ObjectModel;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogTimePicker : CustomPopupPage, INavigationAware
    {
        public DialogTimePicker()
        {
            InitializeComponent();
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        { }

        public virtual void OnNavigatingFrom(INavigationParameters parameters)
        { }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        { }

        /// <summary>
        /// Runs before the popup appears: it applies the optional "selectedTime" and
        /// "isQuarterHour" parameters, then fills the picker, so the flag is already set when the
        /// picker's collection is built.
        /// </summary>
        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("selectedTime"))
                {
                    TimeSpan time = parameters.GetValue<TimeSpan>("selectedTime");

                    // Only the hour and minute parts are used, each as two digits, so a TimeSpan
                    // of 1.09:05 becomes "09" and "05", and the day part is dropped.
                    ObservableCollection<Object> selecteditem = new ObservableCollection<object> { time.Hours.ToString("00"), time.Minutes.ToString("00") };

                    pickerTime.SelectedItem = selecteditem;

                    // The view model gets the same collection instance that the picker holds.
                    if (BindingContext is DialogTimePickerViewModel)
                        (BindingContext as DialogTimePickerViewModel).PickerTime = selecteditem;
                }

                if (parameters.ContainsKey("isQuarterHour"))
                {
                    pickerTime.isQuarterHour = parameters.GetValue<bool>("isQuarterHour");
                }

                // Runs even when neither parameter was passed.
                pickerTime.PopulateTimeCollection();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure skips every remaining step.
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogTimePicker).ToString(), "");
            }
        }
    }
}
