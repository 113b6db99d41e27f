// Stand-in for Prism.Forms 7.1's navigation contracts: the service, its extension overloads, lifecycle interfaces, result.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    public static class INavigationServiceExtensions
    {
        /// <summary>Navigates with an explicit modal choice (null lets the service infer it).</summary>
        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, string name, INavigationParameters parameters, bool? useModalNavigation, bool animated = true)
        {
            // Any other INavigationService drops useModalNavigation and animated, because only the
            // name and parameters reach it, unlike Prism, which passes all four to its platform
            // navigation service.
            return navigationService is PageNavigationService service
                ? service.Navigate(name, parameters, useModalNavigation, animated)
                : navigationService.NavigateAsync(name, parameters);
        }
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    internal sealed class NavigationResult : INavigationResult
    {
        public NavigationResult(Exception exception)
        {
            Exception = exception;
        }

        public bool Success => Exception == null;

        public Exception Exception { get; }
    }
}
