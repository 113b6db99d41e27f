/*
 * Stores both colors in bindable properties, read and written only through GetValue and SetValue,
 * so bindings and styles can set them.
 */
using Xamarin.Forms;

namespace ElraLor.Controls
{
    /// <summary>
    /// A content page with two bindable colors, both white by default, for a gradient background.
    /// </summary>
    public class GradientContentPage : ContentPage
    {

        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create("StartColor", typeof(Color), typeof(Color), Color.White, BindingMode.OneWay);
        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create("EndColor", typeof(Color), typeof(Color), Color.White, BindingMode.OneWay);

        /// <summary>
        /// The wrapper goes through the bindable property rather than a field, so code that sets
        /// StartColor directly and a binding that sets it both change the same stored value.
        /// </summary>
        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        public GradientContentPage()
        {

        }

    }
}
