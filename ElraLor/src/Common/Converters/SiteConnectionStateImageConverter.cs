using ElraLor.Model;
using System;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Converter that gets image icon for status of site connection.
    /// </summary>
    public class SiteConnectionStateImageConverter : IValueConverter
    {
        /// <summary>
        /// Converts value.
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => (Model.Utils.ConnectionState)value switch
        {
            Model.Utils.ConnectionState.Connected => "ic_hub_online",
            Model.Utils.ConnectionState.Disconnected => "ic_hub_offline",
            Model.Utils.ConnectionState.NotKnown => "ic_hub_noInfo",
            _ => "ic_hub_issue"
        };

        /// <summary>
        /// Method not implemented.
        /// </summary>
        public object ConvertBack (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException ();
        }
    }
}
