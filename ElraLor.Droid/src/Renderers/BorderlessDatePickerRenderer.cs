/*
 * Registers a renderer for every Xamarin.Forms DatePicker on Android. When an element is attached,
 * it strips the native control's background, keeps only italic among the font attributes and sizes
 * the text from the element's FontSize. Any failure is logged rather than thrown.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using ElraLor.Common.Utils;
using ElraLor.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DatePicker), typeof(BorderlessDatePickerRenderer))]

namespace ElraLor.Droid.Renderers
{
    public class BorderlessDatePickerRenderer : DatePickerRenderer
    {
        private bool _disposed;

        public BorderlessDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            try
            {
                base.OnElementChanged(e);
                // Setup is skipped when the element is being detached (NewElement is null) or no
                // native control exists yet.
                if (Control == null || e.NewElement == null)
                {
                    return;
                }

                Control.Background = null; //removes background line
                // Only an exact Italic value is kept. Bold, or Bold combined with Italic, fails
                // this equality test and becomes None.
                if (Element.FontAttributes == global::Xamarin.Forms.FontAttributes.Italic)
                {
                    Element.FontAttributes = global::Xamarin.Forms.FontAttributes.Italic;
                }
                else
                {
                    Element.FontAttributes = global::Xamarin.Forms.FontAttributes.None;
                }

                // Sp units make the size follow the device's font-scale setting.
                Control.SetTextSize(global::Android.Util.ComplexUnitType.Sp, this.Element.FontSize);
            }
            catch (Exception e1)
            {
                Logger.LogException(e1, "OnElementChanged", typeof(BorderlessDatePickerRenderer).ToString(), "");
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // This flag makes base.Dispose run at most once, and any exception it throws is
                // swallowed.
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                base.Dispose(disposing);
            }
            catch
            {
            }
        }
    }
}
