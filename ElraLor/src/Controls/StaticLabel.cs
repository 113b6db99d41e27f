/*
 * A Label with a bindable StaticSize value, a double that defaults to 15, read and written through
 * StaticSizeProperty.
 */
using Xamarin.Forms;

namespace ElraLor.Controls
{
    public class StaticLabel : Label
    {
        /// <summary>
        /// The default is written as 15.00 so it is stored as a double and matches the (double)
        /// cast in the getter.
        /// </summary>
        public static readonly BindableProperty StaticSizeProperty =
            BindableProperty.Create(nameof(StaticSize), typeof(double), typeof(double), 15.00);

        public double StaticSize
        {
            get => (double)GetValue(StaticSizeProperty);
            set => SetValue(StaticSizeProperty, value);
        }
    }
}
