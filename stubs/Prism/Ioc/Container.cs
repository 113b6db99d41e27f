// Stand-in for Prism's container abstraction (Prism.Ioc) over Unity, and the page registry for navigation.
using System;
using System.Collections.Generic;
using Prism.Ioc;
using Prism.Navigation;
using Unity;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance) =>
            registry.RegisterInstance(typeof(TInterface), instance);

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        /// <summary>Makes the page reachable by name (default: its class name); its view model is found by convention.</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) =>
            RegisterForNavigation(registry, typeof(TView), null, name);

        /// <summary>Makes the page reachable by name with the given view model.</summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null) =>
            RegisterForNavigation(registry, typeof(TView), typeof(TViewModel), name);

        /// <summary>
        /// The registry argument is only returned, and the page goes into static dictionaries
        /// instead, whereas Prism itself also registers the page type with the container under that
        /// name.
        /// </summary>
        static IContainerRegistry RegisterForNavigation(IContainerRegistry registry, Type view, Type viewModel, string name)
        {
            PageRegistry.Pages[name ?? view.Name] = view;
            if (viewModel != null)
            {
                PageRegistry.ViewModels[view] = viewModel;
            }
            return registry;
        }
    }
}

namespace Prism.Navigation
{
    internal static class PageRegistry
    {
        public static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();

        public static readonly Dictionary<Type, Type> ViewModels = new Dictionary<Type, Type>();

        // Explicit mapping, else X.Views.Name -> X.ViewModels.Name + (Name ends with "View" ? "Model" : "ViewModel").
        public static Type ViewModelFor(Type view)
        {
            if (ViewModels.TryGetValue(view, out var mapped))
            {
                return mapped;
            }
            var name = view.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return view.Assembly.GetType(name);
        }
    }
}

namespace Prism.Unity
{
    internal sealed class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        public IUnityContainer Instance { get; } = new UnityContainer();

        public object Resolve(Type type) => Instance.Resolve(type);

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }
    }
}
