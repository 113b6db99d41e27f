// Stand-in for Prism.Forms 7.1's PageNavigationService with Prism.Plugin.Popups' popup handling: navigation by name on Xamarin.Forms' stacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Navigation
{
    internal sealed class PageNavigationService : INavigationService
    {
        // Navigations run one after another; one asked for during another (e.g. from OnNavigatingTo) waits for it.
        static Task tail = Task.CompletedTask;

        // Pages this service is removing itself; any other removal is the user's back key or app code.
        static readonly HashSet<Page> ownPops = new HashSet<Page>();

        readonly IUnityContainer container;
        readonly bool popups;

        public PageNavigationService(IUnityContainer container, bool popups)
        {
            this.container = container;
            this.popups = popups;
        }

        /// <summary>Gets the page whose view model owns this service (null for the application's own service).</summary>
        public Page Page { get; private set; }

        static Application App => Application.Current;

        public Task<INavigationResult> NavigateAsync(string name) => Navigate(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => Navigate(name, parameters, null, true);

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            return Run(() => GoBack(NavigationParameters.ForSegment(null, parameters), true));
        }

        public Task<INavigationResult> Navigate(string uri, INavigationParameters parameters, bool? modal, bool animated)
        {
            return Run(() => Forward(uri, parameters, modal, animated));
        }

        public Task<INavigationResult> ClearPopupStack(INavigationParameters parameters, bool animated)
        {
            return Run(async () =>
            {
                var p = NavigationParameters.ForSegment(null, parameters);
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await GoBackFromPopup(PopupNavigation.Instance.PopupStack.Last(), p, animated);
                }
            });
        }

        static Task<INavigationResult> Run(Func<Task> work)
        {
            var previous = tail;
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            tail = done.Task;
            return RunAfter(previous, work, done);
        }

        static async Task<INavigationResult> RunAfter(Task previous, Func<Task> work, TaskCompletionSource<bool> done)
        {
            try
            {
                await previous;
                await work();
                return new NavigationResult(null);
            }
            catch (Exception ex)
            {
                return new NavigationResult(ex);
            }
            finally
            {
                done.SetResult(true);
            }
        }

        async Task Forward(string uri, INavigationParameters parameters, bool? modal, bool animated)
        {
            var absolute = uri.StartsWith("/", StringComparison.Ordinal);
            var segments = uri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0)
            {
                throw new ArgumentException($"Nothing to navigate to in '{uri}'.");
            }
            var from = absolute ? null : Page ?? TopPage(true);
            var shown = new List<KeyValuePair<Page, NavigationParameters>>();
            List<Page> replaced = null;
            var parent = from;
            foreach (var segment in segments)
            {
                var query = segment.IndexOf('?');
                var p = NavigationParameters.ForSegment(query < 0 ? null : segment.Substring(query + 1), parameters);
                var page = CreatePage(query < 0 ? segment : segment.Substring(0, query), p);
                Each(page, true, x => Invoke<INavigatingAware>(x, a => a.OnNavigatingTo(p)));
                if (parent == null)
                {
                    replaced = await SetMainPage(page);
                }
                else
                {
                    await Push(parent, page, shown.Count == 0 ? modal : null, animated);
                }
                shown.Add(new KeyValuePair<Page, NavigationParameters>(page, p));
                parent = page;
            }
            replaced?.ForEach(Destroy);
            if (from != null)
            {
                Invoke<INavigatedAware>(from, a => a.OnNavigatedFrom(shown[0].Value));
                if (!(popups && shown[0].Key is PopupPage))
                {
                    SetActive(from, false);
                }
            }
            foreach (var pair in shown)
            {
                Each(pair.Key, true, x => Invoke<INavigatedAware>(x, a => a.OnNavigatedTo(pair.Value)));
                SetActive((pair.Key as TabbedPage)?.CurrentPage, true);
            }
        }

        Page CreatePage(string name, NavigationParameters p)
        {
            if (!PageRegistry.Pages.TryGetValue(name, out var type))
            {
                throw new KeyNotFoundException($"No page is registered for navigation as '{name}'.");
            }
            // Pages need a parameterless constructor here; Prism resolves pages through the
            // container, so their constructor dependencies get injected.
            var page = (Page)Activator.CreateInstance(type);
            Autowire(page);
            if (page is TabbedPage tabs)
            {
                var selected = p.GetValue<string>("selectedTab");
                PageRegistry.Pages.TryGetValue(selected ?? string.Empty, out var selectedType);
                var tab = tabs.Children.FirstOrDefault(c => Deepest(c).GetType() == selectedType || Deepest(c).GetType().Name == selected);
                if (tab != null)
                {
                    tabs.CurrentPage = tab;
                }
                var current = tabs.CurrentPage;
                tabs.CurrentPageChanged += (s, e) =>
                {
                    SetActive(current, false);
                    current = tabs.CurrentPage;
                    SetActive(current, true);
                };
            }
            return page;
        }

        // Gives the page (and the pages it holds) its view model, resolved with a navigation service of its own.
        void Autowire(Page page)
        {
            var viewModel = PageRegistry.ViewModelFor(page.GetType());
            if (viewModel != null)
            {
                var service = new PageNavigationService(container, popups) { Page = page };
                page.BindingContext = container.Resolve(viewModel, new DependencyOverride(typeof(INavigationService), service));
            }
            if (page is NavigationPage nav)
            {
                nav.Popped -= OnNavigationPagePopped;
                nav.Popped += OnNavigationPagePopped;
                nav.Navigation.NavigationStack.ToList().ForEach(Autowire);
            }
            else if (page is TabbedPage tabs)
            {
                tabs.Children.ToList().ForEach(Autowire);
            }
        }

        // Sets the window's root page; Android drops the modal pages with the old root. Returns the pages it replaced.
        static async Task<List<Page>> SetMainPage(Page page)
        {
            var old = App.MainPage;
            var replaced = old == null ? new List<Page>() : old.Navigation.ModalStack.Reverse().ToList();
            foreach (var modal in replaced)
            {
                await Pop(modal, () => old.Navigation.PopModalAsync(false));
            }
            App.MainPage = page;
            if (old != null)
            {
                replaced.Add(old);
            }
            return replaced;
        }

        async Task Push(Page parent, Page page, bool? modal, bool animated)
        {
            if (popups && page is PopupPage popup)
            {
                await PopupNavigation.Instance.PushAsync(popup, animated);
                return;
            }
            if (parent is PopupPage)
            {
                parent = TopPage(false);
            }
            var nav = parent as NavigationPage ?? NavigationParent(parent);
            if (modal ?? (nav == null || page is NavigationPage))
            {
                await App.MainPage.Navigation.PushModalAsync(page, animated);
            }
            else if (nav != null)
            {
                await nav.PushAsync(page, animated);
            }
            else
            {
                throw new InvalidOperationException("PushAsync needs a NavigationPage; use modal navigation.");
            }
        }

        async Task GoBack(NavigationParameters p, bool animated)
        {
            var page = Page ?? TopPage(popups) ?? throw new InvalidOperationException("There is no page to go back from.");
            if (popups && page is PopupPage popup)
            {
                await GoBackFromPopup(popup, p, animated);
                return;
            }
            Page target, removed;
            var nav = page as NavigationPage ?? NavigationParent(page);
            if (nav != null && nav.Navigation.NavigationStack.Count > 1)
            {
                var stack = nav.Navigation.NavigationStack;
                target = Deepest(stack[stack.Count - 2]);
                removed = stack[stack.Count - 1];
                Invoke<INavigatingAware>(target, a => a.OnNavigatingTo(p));
                await Pop(removed, () => nav.PopAsync(animated));
            }
            else
            {
                var modals = App.MainPage.Navigation.ModalStack;
                if (modals.Count == 0)
                {
                    throw new InvalidOperationException("There is no page to go back to.");
                }
                removed = modals[modals.Count - 1];
                target = Deepest(modals.Count > 1 ? modals[modals.Count - 2] : App.MainPage);
                Invoke<INavigatingAware>(target, a => a.OnNavigatingTo(p));
                await Pop(removed, () => App.MainPage.Navigation.PopModalAsync(animated));
            }
            Back(page, target, removed, p);
        }

        static async Task GoBackFromPopup(PopupPage popup, NavigationParameters p, bool animated)
        {
            var stack = PopupNavigation.Instance.PopupStack.ToList();
            var index = stack.IndexOf(popup);
            if (index < 0)
            {
                throw new InvalidOperationException("The popup is not shown.");
            }
            var target = index > 0 ? stack[index - 1] : TopPage(false);
            Invoke<INavigatingAware>(target, a => a.OnNavigatingTo(p));
            await Pop(popup, () => PopupNavigation.Instance.RemovePageAsync(popup, animated));
            Back(popup, target, popup, p);
        }

        static async Task Pop(Page page, Func<Task> pop)
        {
            ownPops.Add(page);
            try
            {
                await pop();
            }
            finally
            {
                ownPops.Remove(page);
            }
        }

        // The page went back to target: the hooks get the parameters, the page beneath is active again, the removed page is destroyed.
        static void Back(Page from, Page target, Page removed, INavigationParameters p)
        {
            Invoke<INavigatedAware>(from, a => a.OnNavigatedFrom(p));
            Invoke<INavigatedAware>(target, a => a.OnNavigatedTo(p));
            SetActive(target, true);
            Destroy(removed);
        }

        // Back key or app code popped a page without this service: same hooks, empty parameters.
        static void OnNavigationPagePopped(object sender, NavigationEventArgs e)
        {
            if (!ownPops.Contains(e.Page))
            {
                Back(Deepest(e.Page), Deepest(((NavigationPage)sender).CurrentPage), e.Page, new NavigationParameters());
            }
        }

        internal static void OnModalPopped(Page modal)
        {
            if (!ownPops.Contains(modal))
            {
                Back(Deepest(modal), TopPage(false), modal, new NavigationParameters());
            }
        }

        internal static void OnPopupPopped(object sender, PopupPage popup)
        {
            if (!ownPops.Contains(popup))
            {
                Back(popup, TopPage(true), popup, new NavigationParameters());
            }
        }

        static void Destroy(Page page)
        {
            if (page is NavigationPage nav)
            {
                nav.Popped -= OnNavigationPagePopped;
                nav.Navigation.NavigationStack.Reverse().ToList().ForEach(Destroy);
            }
            else if (page is TabbedPage tabs)
            {
                tabs.Children.ToList().ForEach(Destroy);
            }
            Invoke<IDestructible>(page, d => d.Destroy());
        }

        static void SetActive(Page page, bool active)
        {
            if (page != null)
            {
                Invoke<IActiveAware>(Deepest(page), a => a.IsActive = active);
            }
        }

        /// <summary>Gets the page on top: the top popup (when asked), else the current page of the top modal page or of the main page.</summary>
        internal static Page TopPage(bool withPopups)
        {
            var popupStack = PopupNavigation.Instance.PopupStack;
            if (withPopups && popupStack.Count > 0)
            {
                return popupStack[popupStack.Count - 1];
            }
            var main = App?.MainPage;
            var modals = main?.Navigation.ModalStack;
            return main == null ? null : Deepest(modals.Count > 0 ? modals[modals.Count - 1] : main);
        }

        static Page Deepest(Page page)
        {
            var child = (page as NavigationPage)?.CurrentPage ?? (page as TabbedPage)?.CurrentPage;
            return child == null ? page : Deepest(child);
        }

        // The NavigationPage a page is pushed on (a tab's, through its TabbedPage).
        static NavigationPage NavigationParent(Page page)
        {
            return page.Parent as NavigationPage ?? (page.Parent as TabbedPage)?.Parent as NavigationPage;
        }

        // The page and, for a TabbedPage, every tab (a tab's NavigationPage stands for its current page).
        static void Each(Page page, bool tabs, Action<Page> action)
        {
            action(page);
            if (tabs && page is TabbedPage tabbed)
            {
                tabbed.Children.ToList().ForEach(c => action(Deepest(c)));
            }
        }

        /// <summary>Calls the action on the page and on its view model when they implement T.</summary>
        internal static void Invoke<T>(Page page, Action<T> action)
        {
            if (page is T view)
            {
                action(view);
            }
            if (page?.BindingContext is T viewModel && !ReferenceEquals(viewModel, page))
            {
                action(viewModel);
            }
        }
    }
}
