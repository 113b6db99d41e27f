// Stand-in for Prism.Core/Prism.Forms' small contracts: platform initializer, active and app-lifecycle awareness.
using System;
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}

namespace Prism.AppModel
{
    public interface IApplicationLifecycleAware
    {
        void OnResume();

        void OnSleep();
    }
}

// The app imports these namespaces but uses nothing from them.
namespace Prism.Commands
{
    internal static class NamespaceMarker
    {
    }
}

namespace Prism.Services
{
    internal static class NamespaceMarker
    {
    }
}
