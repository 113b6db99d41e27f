/*
 * Page renderer that paints a two-colour linear gradient behind the page's content. The colours
 * are copied from a GradientContentPage when it is first attached and updated when its StartColor
 * or EndColor property changes. DispatchDraw reads them on each draw. Exceptions are logged.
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
    public class GradientPageRenderer : PageRenderer
    {
        bool _disposed;

        ElraLor.Controls.GradientContentPage page;

        Xamarin.Forms.Color StartColor { get; set; }
        Xamarin.Forms.Color EndColor { get; set; }

        public GradientPageRenderer(Context context) : base(context)
        {
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            try
            {

                // The gradient runs from StartColor at the bottom-left corner (0, Height) to
                // EndColor at the top-right corner (Width, 0).
                LinearGradient gradient = new LinearGradient(0, Height, Width, 0, StartColor.ToAndroid(), EndColor.ToAndroid(), Shader.TileMode.Mirror);
                Paint paint = new Paint()
                {
                    Dither = true,
                };
                paint.SetShader(gradient);
                canvas.DrawPaint(paint);
                // The base draw runs after the fill, so child views appear on top of the gradient.
                base.DispatchDraw(canvas);

            }
            catch (Exception ex)
            {
				Logger.LogException(ex, nameof(DispatchDraw), typeof(GradientPageRenderer).ToString());
			}
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
		{
			base.OnElementChanged(e);

			// Colours are read only on the first attach. A re-targeted renderer or a null element
			// returns early and keeps the current colours.
			if (e.OldElement != null || Element == null)
			{
				return;
			}
			try
			{
				// If the page isn't a GradientContentPage, the cast gives null, the next line
				// throws, and the exception is logged.
				page = e.NewElement as ElraLor.Controls.GradientContentPage;

				StartColor = page.StartColor;
				EndColor = page.EndColor;
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(OnElementChanged), typeof(GradientPageRenderer).ToString());
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
				base.OnElementPropertyChanged(sender, e);

				if (Element == null)
				{
					return;
				}

				if (e.PropertyName == nameof(ElraLor.Controls.GradientContentPage.StartColor))
				{
					// Only the stored colour changes here; the new gradient shows when
					// DispatchDraw next runs.
					StartColor = ((ElraLor.Controls.GradientContentPage)sender).StartColor;
				}

				if (e.PropertyName == nameof(ElraLor.Controls.GradientContentPage.EndColor))
				{
					EndColor = ((ElraLor.Controls.GradientContentPage)sender).EndColor;
				}
            }
            catch(Exception ex)
            {
				Logger.LogException(ex, nameof(OnElementPropertyChanged), typeof(GradientPageRenderer).ToString());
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

                // Set before the base call so a repeated Dispose returns at once. Any exception
                // during disposal is swallowed.
                _disposed = true;

                base.Dispose(disposing);
            }
            catch
            {

            }
        }
    }
}
