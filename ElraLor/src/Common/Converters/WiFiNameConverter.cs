using System;
using System.Globalization;
using ElraLor.Resx;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Shows the Wi-Fi network name (SSID), or a prompt to enter one while it is empty.
    /// </summary>
    public class WiFiNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string) ? LanguageResources.EnterYourWifiSSID : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
