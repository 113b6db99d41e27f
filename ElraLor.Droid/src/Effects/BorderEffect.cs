/*
 * Platform effect that swaps the attached native control's background for a white rounded
 * rectangle with a thin coloured outline. It restores the saved background when detached. Failures
 * on either side are written to the console rather than thrown.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using ElraLor.Common.Utils;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ElraLor.Droid.Effects
{
    public class BorderEffect : PlatformEffect
    {
        Drawable originalBackground;

        protected override void OnAttached()
        {
            try
            {
                // Saved so OnDetached can put the native background back.
                originalBackground = Control.Background;

                var shape = new GradientDrawable();
                shape.SetShape(ShapeType.Rectangle);
                shape.SetCornerRadius(getPixelSize(25));
                shape.SetColor(Xamarin.Forms.Color.White.ToAndroid());
                // Stroke width 2 is in raw pixels, unlike the corner radius, which is converted
                // from dp.
                shape.SetStroke(2, Xamarin.Forms.Color.FromHex("#FFE03676").ToAndroid());
                Control.SetBackground(shape);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        private int getPixelSize(int dp)
        {
            // Converts dp to pixels, rounding to nearest. For example, 25 dp at density 3.0 gives
            // (int)(0.5 + 75) = 75 px, and at 2.625 it gives (int)66.125 = 66.
            int pxl = (int)(0.5f + (dp * MainActivity.Instance.Resources.DisplayMetrics.Density));
            return pxl;
        }

        protected override void OnDetached()
        {
            try
            {
                Control.Background = originalBackground;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        
    }
}
