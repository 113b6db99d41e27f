/*
 * Label subclass with a bindable IsBold flag, default false and one-way. Nothing in this class
 * applies it to the font.
 */
using Xamarin.Forms;

namespace ElraLor.Controls
{
    public class LabelWithBindableAttributes : Label
    {
        public static readonly BindableProperty IsBoldProperty =
            BindableProperty.Create(nameof(IsBold), typeof(bool), typeof(bool), false, BindingMode.OneWay);

        public bool IsBold
        {
            get => (bool)GetValue(IsBoldProperty);
            set => SetValue(IsBoldProperty, value);
        }
    }
}
