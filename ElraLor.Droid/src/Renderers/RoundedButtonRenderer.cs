/*
 * Button renderer for RoundedButton that scales the text by the system font scale and applies the
 * element's padding in pixels. It wires two handlers: SizeChanged sets the corner radius from the
 * button's smaller side, and LayoutChanged limits the native text to as many lines as fit, ending
 * with an ellipsis. Dispose removes both handlers. Exceptions are logged or swallowed.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Content.Res.Resources;
using static Android.Resource;

namespace ElraLor.Droid.Renderers
{
    public class RoundedButtonRenderer : ButtonRenderer
    {
        bool _disposed;

        /// <summary>
        /// Base size before font scaling; the element's own FontSize is replaced by the scaled
        /// value.
        /// </summary>
        const int defaultFontSize = 14;

        ElraLor.Controls.RoundedButton button;

        public RoundedButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            try
            {
                base.OnElementChanged(e);

                // Cleared first so that, when no native control exists, no handler is attached to
                // the previous button.
                button = null;

                if (Control != null)
                {
                    button = e.NewElement as ElraLor.Controls.RoundedButton;
                    // The element must be a RoundedButton. Any other button leaves this null, the
                    // exception that follows is logged, and no handlers get attached.
                    SetFontForAccessibility(defaultFontSize, button);

                    if (button.Padding.HorizontalThickness > 0 || button.Padding.VerticalThickness > 0)
                    {
                        // As in the entry renderer, this padding is converted from dp to pixels.
                        Control.SetPadding((int)Context.ToPixels(button.Padding.Left), (int)Context.ToPixels(button.Padding.Top), (int)Context.ToPixels(button.Padding.Right), (int)Context.ToPixels(button.Padding.Bottom));
                    }
                }

                if (e.OldElement != null)
                {
                    if (button != null)
                    {
                        button.SizeChanged -= SizeChanged;
                    }

                    if (Control != null)
                    {
                        Control.LayoutChange -= LayoutChanged;
                    }
                }

                if (e.NewElement != null)
                {
                    if (button != null)
                    {
                        button.SizeChanged += SizeChanged;
                    }

                    if (Control != null)
                    {
                        Control.LayoutChange += LayoutChanged;
                    }
                }
            }
            catch (Exception ex)
            {
				Logger.LogException(ex, nameof(OnElementChanged), typeof(RoundedButtonRenderer).ToString());
			}
        }

        protected void SetFontForAccessibility(double fontsize, ElraLor.Controls.RoundedButton button)
        {
            // Example: scale 1.3 gives 14 × 1.3 = 18.2. Scale 2.0 clamps to 1.5 for 21, and scale
            // 0.7 clamps to 0.85 for 11.9.
            var scaleFactor = Android.Content.Res.Resources.System.Configuration.FontScale;

            if (scaleFactor > 1.5)
                scaleFactor = 1.5f;
            else if (scaleFactor < 0.85)
                scaleFactor = (float)0.85;

            var newFontSize = fontsize * scaleFactor;
            // Writing the scaled size back keeps the element's FontSize in step with the native
            // text.
            button.FontSize = newFontSize;

            if (button.FontAttributes == FontAttributes.Bold)
            {
                button.FontAttributes = FontAttributes.Bold;
            }
            else
                button.FontAttributes = FontAttributes.None;
            // Dip units ignore the system font scale, so the scale applied above is not doubled.
            Control.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)newFontSize);
        }

        private void SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (Element != null)
                {
                    // Example: 200 wide by 48 high gives a radius of 48. Convert.ToInt32 rounds a
                    // fractional size to the nearest integer.
                    int value = Convert.ToInt32(Math.Min(Element.Width, Element.Height));
                    Element.CornerRadius = value;
                }
            }
            catch { }
        }

        private void LayoutChanged(object sender, Android.Views.View.LayoutChangeEventArgs e)
        {
            try
            {
                if (Control != null)
                {
                    Control.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
                    // Integer division: a 100-pixel-tall control with a 40-pixel line height
                    // allows 2 lines. A zero line height throws and is ignored by the empty catch.
                    Control.SetMaxLines((e.Bottom - e.Top) / Control.LineHeight);
                }
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed)
                {
                    return;
                }

                // Handlers are detached only on an explicit dispose; the flag then makes any later
                // call return at once.
                if (disposing)
                {
                    if (button != null)
                    {
                        button.SizeChanged -= SizeChanged;
                    }

                    if (Control != null)
                    {
                        Control.LayoutChange -= LayoutChanged;
                    }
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
