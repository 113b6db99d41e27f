/*
 * Hides the soft keyboard for whatever view has focus in the main activity, then clears focus from
 * the window's root view. Any exception is logged instead of reaching the caller.
 */
using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(ElraLor.Droid.DependancyObjects.KeyboardHelper))]

namespace ElraLor.Droid.DependancyObjects
{
    public class KeyboardHelper : IKeyboardHelper
    {
		public void HideKeyboard()
		{
			try
			{
				var current = MainActivity.Instance;
				var inputMethodManager = MainActivity.Instance.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
				if (inputMethodManager != null && current != null)
				{
					// With no focused view the token is null, and it is still passed on.
					var token = current.CurrentFocus?.WindowToken;
					inputMethodManager.HideSoftInputFromWindow(token, Android.Views.InputMethods.HideSoftInputFlags.None);

					current.Window.DecorView.ClearFocus();
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(HideKeyboard), typeof(KeyboardHelper).ToString());
			}

		}
	}
}
