/*
 * A popup page that sets up a date picker from navigation parameters before it is shown. Optional
 * day limits are copied onto the picker, its item list is rebuilt, and a passed date is
 * preselected, falling back to the first item. The chosen item is then parsed back into a DateTime
 * for the view model. Any failure is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElraLor.Common.Utils;
using ElraLor.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogDatePicker : Controls.CustomPopupPage, INavigationAware
    {
        public DialogDatePicker()
        {
            InitializeComponent();
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("MaxNumOfDays"))
                {
                    var maxNumOfDays = parameters.GetValue<int>("MaxNumOfDays");
                    pickerDate.MaxNumOfDays = maxNumOfDays;
                }
                if (parameters.ContainsKey("NumOfDaysFromToday"))
                {
                    var numOfDays = parameters.GetValue<int>("NumOfDaysFromToday");
                    pickerDate.NumOfDaysFromToday = numOfDays;
                }
                   
                // Runs only after both optional limits have been assigned, and the selection logic
                // below works on the list it produces.
                pickerDate.PopulateDateCollection();   
                List<object> collection = pickerDate.ItemsSource.Cast<object>().ToList();
                if (parameters.ContainsKey("selectedDate"))
                {
                    var selecteddate = parameters.GetValue<DateTime>("selectedDate");
                    // Items are compared as formatted strings, so a passed date matches only if
                    // its day, month name and year equal an item exactly; its time of day is
                    // dropped.
                    var stringDate = selecteddate.ToString("dd MMMM yyyy");
                    if(collection.Contains(stringDate))
                    {
                        pickerDate.SelectedItem = stringDate;
                    }
                    else
                    {
                        // An empty list makes First throw, which is caught and logged below.
                        pickerDate.SelectedItem = collection.First();
                    }
                    
                    // The view model is updated only when a selectedDate parameter was passed.
                    if (this.BindingContext is DialogDatePickerViewModel viewModel)
                    {
                        viewModel.SelectedDate = Convert.ToDateTime(pickerDate.SelectedItem);
                    }
                }
            }
            catch(Exception ex)
            {
                // Logging here means a bad parameter type or empty list leaves the picker
                // unselected instead of failing navigation.
                ElraLor.Common.Utils.Logger.LogException(ex, "OnNavigatingTo", typeof(DialogDatePicker).ToString(), "");
            }
        }
    }
}
