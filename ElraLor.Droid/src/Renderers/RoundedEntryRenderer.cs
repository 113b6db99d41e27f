/*
 * Entry renderers for two custom entry types. RoundedEntryRenderer gives a RoundedEntry a white
 * rounded background with a light outline, dp-based padding, centred text and a font-scaled text
 * size. BorderlessEntryRenderer removes the native background and uses a fixed size. Both trim the
 * entry's text when it loses focus and detach that handler on dispose.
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
using static Android.Resource;

namespace ElraLor.Droid.Renderers
{
    public class RoundedEntryRenderer : EntryRenderer
    {
        bool _disposed;

        ElraLor.Controls.RoundedEntry entry;

        const float defaultFontSize = 14f;

        public RoundedEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                base.OnElementChanged(e);

                // Nothing is styled when there is no native control or the renderer is being
                // detached. In that case, detaching the focus handler is left to Dispose.
                if (Control == null || e.NewElement == null) return;

                // Requires a RoundedEntry. Any other Entry leaves this null, the next line throws,
                // the exception is logged, and the default look is kept.
                entry = e.NewElement as ElraLor.Controls.RoundedEntry;

                if (entry.Padding.HorizontalThickness > 0 || entry.Padding.VerticalThickness > 0)
                {
                    // Padding is truncated to whole dp before conversion, so 10.7 dp becomes 10
                    // dp, or 20 px at density 2.0.
                    Control.SetPadding(getPixelSize((int)entry.Padding.Left), getPixelSize((int)entry.Padding.Top), getPixelSize((int)entry.Padding.Right), getPixelSize((int)entry.Padding.Bottom));
                }

                // Centres the text both horizontally and vertically in the field.
                Control.Gravity = GravityFlags.Center;

                var shape = new GradientDrawable();
                shape.SetShape(ShapeType.Rectangle);
                shape.SetCornerRadius(getPixelSize(25));
                shape.SetColor(Xamarin.Forms.Color.White.ToAndroid());
                // The corner radius is converted from 25 dp, while the stroke width of 2 is raw
                // pixels.
                shape.SetStroke(2, Xamarin.Forms.Color.FromHex("FFECECEC").ToAndroid());
                Control.SetBackground(shape);

                // Example: font scale 1.2 gives 14 × 1.2 = 16.8 dip. Scales above 1.5 or below
                // 0.85 are clamped first.
                float newFontSize = GetFontSizeForAccessibility(defaultFontSize);

                // Any value other than exactly Bold is reset to None.
                if (entry.FontAttributes == FontAttributes.Bold)
                {
                    entry.FontAttributes = FontAttributes.Bold;
                }
                else
                    entry.FontAttributes = FontAttributes.None;
                // Dip units keep the system font scale from being applied a second time.
                Control.SetTextSize(Android.Util.ComplexUnitType.Dip, newFontSize);

                // Removing before adding keeps Entry_Unfocused attached at most once to this entry
                // when the renderer is reused.
                if (e.OldElement != null && entry != null)
                {
                    entry.Unfocused -= Entry_Unfocused;
                }

                if (e.NewElement != null && entry != null)
                {
                    entry.Unfocused += Entry_Unfocused;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnElementChanged", typeof(RoundedEntryRenderer).ToString());
            }
        }

        protected float GetFontSizeForAccessibility(float fontsize)
        {
            var scaleFactor = Android.Content.Res.Resources.System.Configuration.FontScale;

            if (scaleFactor > 1.5)
                scaleFactor = 1.5f;
            else if (scaleFactor < 0.85)
                scaleFactor = 0.85f;

            float newFontSize = fontsize * scaleFactor;
            return newFontSize;
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (!e.IsFocused && entry != null)
                {
                    // Trims surrounding whitespace when focus leaves, so "  abc " becomes "abc";
                    // null text stays null.
                    entry.Text = entry.Text?.Trim();
                }
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed)
                {
                    return;
                }

                // Unsubscribes only on an explicit dispose. _disposed makes later calls return
                // immediately, and any error is swallowed.
                if (disposing)
                {
                    if (entry != null)
                    {
                        entry.Unfocused -= Entry_Unfocused;
                    }
                }

                _disposed = true;

                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        private int getPixelSize(int dp)
        {
            // Rounds dp to the nearest pixel using the main activity's display density: 25 dp at
            // density 3.0 gives 75 px.
            return (int)(0.5f + (dp * MainActivity.Instance.Resources.DisplayMetrics.Density));
        }
    }

    /// <summary>
    /// Renderer for BorderlessEntry: it clears the native background, normalises bold, sets a fixed
    /// size without font scaling, and trims text on focus loss.
    /// </summary>
    public class BorderlessEntryRenderer : EntryRenderer
    {
        bool _disposed;

        ElraLor.Controls.BorderlessEntry entry;

        public BorderlessEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {

                base.OnElementChanged(e);

                if (Control == null || e.NewElement == null) return;

                entry = e.NewElement as ElraLor.Controls.BorderlessEntry;

                // A null background removes the platform's default underline drawable.
                Control.Background = null;

                if (entry.FontAttributes == FontAttributes.Bold)
                {
                    entry.FontAttributes = FontAttributes.Bold;
                }
                else
					entry.FontAttributes = FontAttributes.None;
				// Fixed at 14 dip, so the system font scale has no effect on this entry.
				Control.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);

                if (e.OldElement != null && entry != null)
                {
                    entry.Unfocused -= Entry_Unfocused;
                }

                if (e.NewElement != null && entry != null)
                {
                    entry.Unfocused += Entry_Unfocused;
                }
            }
            catch (Exception ex)
            {
				Logger.LogException(ex, "OnElementChanged", typeof(BorderlessEntryRenderer).ToString());
            }
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (!e.IsFocused && entry != null)
                {
                    entry.Text = entry.Text?.Trim();
                }
            }
            catch
            {
                               
            }
            
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed)
                {
                    return;
                }

                if (disposing)
                {
                    if (entry != null)
                    {
                        entry.Unfocused -= Entry_Unfocused;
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
