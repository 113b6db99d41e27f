/*
 * Syncfusion picker with two columns, hours and minutes, filled by PopulateTimeCollection. Set
 * isQuarterHour before the call: true gives minutes 00, 15, 30 and 45, and false gives every
 * minute from 00 to 59. Each call replaces Time, Hour and Minute and assigns Time as ItemsSource.
 * Headers is never filled here.
 */
using System.Collections.ObjectModel;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using System.Timers;

namespace ElraLor.Controls
{
    public class CustomTimePicker : SfPicker
    {
        public ObservableCollection<object> Time { get; set; }
        public ObservableCollection<string> Headers { get; set; }

        public ObservableCollection<object> Minute;
        public ObservableCollection<object> Hour;

        public bool isQuarterHour;

        public CustomTimePicker()
        {

        }

        public void PopulateTimeCollection()
        {
            Time = new ObservableCollection<object>();
            Hour = new ObservableCollection<object>();
            Minute = new ObservableCollection<object>();
            
            // Hours run from 00 to 23, padded to two digits.
            for (int i = 0; i < 24; i++)
            {
                Hour.Add(i.ToString("00"));
            }

            if (!isQuarterHour)
            {
                for (int i = 0; i < 60; i++)
                {
                    // Minutes 0 to 9 are padded by hand, so every minute reads as two digits, as
                    // the hours do.
                    if (i < 10)
                    {
                        Minute.Add("0" + i);
                    } 
                    else 
                        Minute.Add(i.ToString());
                }
            } 
            else
            {
                Minute.Add("00");
                Minute.Add("15");
                Minute.Add("30");
                Minute.Add("45");
            }
            // Column order matters: the hour column comes first and the minute column second.
            Time.Add(Hour);
            Time.Add(Minute);
            ItemsSource = Time;
        }
    }
}
