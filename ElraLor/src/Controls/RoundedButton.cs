/*
 * A Button with an extra TextAlignment and an integer Index, both plain non-bindable properties.
 */
using System;
namespace ElraLor.Controls
{
    public class RoundedButton : Xamarin.Forms.Button
    {
        public Xamarin.Forms.TextAlignment TextAlignment { get; set; }

        public int Index { get; set; }
    }
}
