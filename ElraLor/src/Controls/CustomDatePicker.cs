/*
 * Syncfusion picker whose items are MaxNumOfDays formatted date strings, starting from the site's
 * current date shifted by NumOfDaysFromToday. Callers set both counts and then call
 * PopulateDateCollection. That method rebuilds Date, assigns it as ItemsSource and keeps the first
 * listed day in CurrentHubDate.
 */
using Microsoft.AppCenter.Crashes;
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace ElraLor.Controls
{
    public class CustomDatePicker : SfPicker
    {
        internal DateTime CurrentHubDate { get; set; }
        public int MaxNumOfDays { get; set; }
        public int NumOfDaysFromToday { get; set; }

        public ObservableCollection<object> Date { get; set; }

        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
        }
        public CustomDatePicker()
        {
        }

        public void PopulateDateCollection()
        {
            // The start day is the site's today (converted from UTC now, as the conversion expects),
            // shifted by NumOfDaysFromToday.
            CurrentHubDate = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow).Date.AddDays(NumOfDaysFromToday);

            Date = new ObservableCollection<object>();

            // Example: NumOfDaysFromToday 1 and MaxNumOfDays 3 list tomorrow and the two days
            // after it. A MaxNumOfDays of zero or less leaves the list empty.
            for (int i = 0; i < MaxNumOfDays; i++)
            {
                // Items are strings, not DateTime values, and the month name follows the current
                // culture.
                Date.Add(CurrentHubDate.AddDays(i).ToString("dd MMMM yyyy"));
            }
            ItemsSource = Date;
        }
    }
}
