// Stand-in for Rg.Plugins.Popup's popup stack (PopupNavigation, IPopupNavigation, Popup.SendBackPressed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupAnimation
    {
    }

    public interface IPopupNavigation
    {
        /// <summary>Raised after a page left the stack, whoever removed it.</summary>
        event EventHandler<PopupPage> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        sealed class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public event EventHandler<PopupPage> Popped;

            public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

            /// <summary>
            /// The animate argument is ignored and the task completes at once, unlike
            /// Rg.Plugins.Popup, which plays the popup's appearing animation before completing.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (stack.Contains(page))
                {
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                }
                stack.Add(page);
                page.Parent = Application.Current;
                page.SendAppearing();
                page.SendAppearingAnimationBegin();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (stack.Count == 0)
                {
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                }
                return RemovePageAsync(stack[stack.Count - 1], animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                while (stack.Count > 0)
                {
                    await PopAsync(animate);
                }
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (!stack.Contains(page))
                {
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                }
                // Here too animate is ignored and nothing waits for a disappearing animation,
                // unlike Rg.Plugins.Popup, whose removal completes after it.
                page.SendDisappearingAnimationBegin();
                page.SendDisappearing();
                stack.Remove(page);
                page.Parent = null;
                Popped?.Invoke(this, page);
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>Phone hook, as Android's MainActivity calls it: the back key goes to the top popup, else to the handler.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                if (!stack[stack.Count - 1].SendBackButtonPressed())
                {
                    _ = PopupNavigation.Instance.PopAsync();
                }
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }
    }
}
