using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Date colour of a notification: pink while unread, grey once read.
    /// </summary>
    public class NotificationReadDateColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isRead && isRead ? Color.FromHex("#FFAAAAAA") : Color.FromHex("#FFE03676");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
