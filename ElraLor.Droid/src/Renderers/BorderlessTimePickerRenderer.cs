/*
 * Applies the same treatment to every Xamarin.Forms TimePicker on Android. On attach, it clears
 * the native background, reduces the font attributes to Italic or None and sets the text size in
 * scaled pixels from the element's FontSize. Exceptions during setup are logged and not
 * propagated.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using ElraLor.Common.Utils;
using ElraLor.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TimePicker), typeof(BorderlessTimePickerRenderer))]

namespace ElraLor.Droid.Renderers
{
    public class BorderlessTimePickerRenderer : TimePickerRenderer
    {
        private bool _disposed;

        public BorderlessTimePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            try
            {
                base.OnElementChanged(e);
                // An element that is being detached, or a missing native control, leaves nothing
                // to style, so the method returns early.
                if (Control == null || e.NewElement == null)
                {
                    return;
                }

                Control.Background = null; //removes background line

                // The equality test keeps plain Italic only. Bold, or Bold combined with Italic,
                // is reset to None.
                if (Element.FontAttributes == global::Xamarin.Forms.FontAttributes.Italic)
                {
                    Element.FontAttributes = global::Xamarin.Forms.FontAttributes.Italic;
                }
                else
                {
                    Element.FontAttributes = global::Xamarin.Forms.FontAttributes.None;
                }

                // FontSize is read as scaled pixels, so the text grows with the user's system font
                // scale.
                Control.SetTextSize(global::Android.Util.ComplexUnitType.Sp, this.Element.FontSize);
            }
            catch (Exception e1)
            {
                Logger.LogException(e1, "OnElementChanged", typeof(BorderlessTimePickerRenderer).ToString(), "");
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Repeated Dispose calls return here, so the base disposal happens once. Errors
                // from it are silently caught.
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
