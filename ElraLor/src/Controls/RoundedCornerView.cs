/*
 * A StackLayout that stores its rounded-look settings as bindable properties: fill color, corner
 * radius, a circle flag, border color and border width. Each CLR property reads and writes through
 * its BindableProperty, so values set in XAML, styles or bindings all end up in the same place.
 * Defaults are an opaque light fill, a radius of 15, no circle, and a transparent border with a
 * width of 1.
 */
using System;
using Xamarin.Forms;
namespace ElraLor.Controls
{
    public class RoundedCornerView : StackLayout
    {
        /// <summary>
        /// The hex value is in ARGB order, so the leading FF makes the fill fully opaque.
        /// </summary>
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(
          propertyName: "FillColor",
          returnType: typeof(Color),
          declaringType: typeof(Color),
          defaultValue: Color.FromHex("#FFF2F2F6"));

        /// <summary>
        /// The default has to be written as 15.0, not 15, so that it is stored as a double and the
        /// (double) cast in the getter works.
        /// </summary>
        public static readonly BindableProperty RoundedCornerRadiusProperty = BindableProperty.Create(
          propertyName: "RoundedCornerRadius",
          returnType: typeof(double),
          declaringType: typeof(double),
          defaultValue: 15.0);

        public static readonly BindableProperty MakeCircleProperty = BindableProperty.Create(
          propertyName: "MakeCircle",
          returnType: typeof(bool),
          declaringType: typeof(bool),
          defaultValue: false);

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
          propertyName: "BorderColor",
          returnType: typeof(Color),
          declaringType: typeof(Color),
          defaultValue: Color.Transparent);

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(
          propertyName: "BorderWidth",
          returnType: typeof(Int32),
          declaringType: typeof(Int32),
          defaultValue: 1);

        /// <summary>
        /// GetValue returns object, so the cast only works if the stored value really is a Color.
        /// </summary>
        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        public double RoundedCornerRadius
        {
            get => (double)GetValue(RoundedCornerRadiusProperty);
            set => SetValue(RoundedCornerRadiusProperty, value);
        }

        public bool MakeCircle
        {
            get => (bool)GetValue(MakeCircleProperty);
            set => SetValue(MakeCircleProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
    }
}
