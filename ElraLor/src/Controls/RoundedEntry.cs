/*
 * An Entry with an extra Padding, TextAlignment and integer Index, all plain non-bindable
 * properties.
 */
using System;
namespace ElraLor.Controls
{
    public class RoundedEntry : Xamarin.Forms.Entry
    {
        public Xamarin.Forms.Thickness Padding { get; set; }

        public Xamarin.Forms.TextAlignment TextAlignment { get; set; }

        public int Index { get; set; }
    }
}
