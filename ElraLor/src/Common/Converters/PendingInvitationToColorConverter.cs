using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Text colour of a site user: grey while the invitation is pending, dark otherwise.
    /// </summary>
    public class PendingInvitationToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isPending && isPending ? Color.FromHex("#FFAAAAAA") : Color.FromHex("#FF29424C");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
