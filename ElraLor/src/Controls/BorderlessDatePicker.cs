/*
 * DatePicker subclass that adds no members or behaviour beyond the base control.
 */
using Xamarin.Forms;

namespace ElraLor.Controls
{
    public class BorderlessDatePicker : DatePicker
    {
        public BorderlessDatePicker()
        {
        }
    }
}
