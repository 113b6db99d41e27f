/*
 * Turns a bound bool into one of two image names, so an image source can follow whether its item
 * is selected.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElraLor.Common.Converters
{
    /// <summary>
    /// Maps IsSelected to the checked or unchecked radio button image.
    /// </summary>
    public class SelectedToRadioButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value is treated like false and gives the unselected image.
            return value is bool b && b ? "ic_radio_selected" : "ic_radio_unselected";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
