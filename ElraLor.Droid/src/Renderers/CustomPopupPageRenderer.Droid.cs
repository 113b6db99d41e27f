/*
 * Popup page renderer whose touch dispatch swallows any exception from the base renderer and
 * reports the event as not handled.
 */
using Android.Content;
using Android.Views;
using Rg.Plugins.Popup.Droid.Renderers;

namespace ElraLor.Droid.Renderers
{
    public class CustomPopupPageRenderer 
    : PopupPageRenderer
    {
		public CustomPopupPageRenderer(Context context) : base(context)
		{ }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
			try
			{
				return base.DispatchTouchEvent(e);
			}
			catch (System.Exception)
			{
				return false;
			}
		}
    }
}
