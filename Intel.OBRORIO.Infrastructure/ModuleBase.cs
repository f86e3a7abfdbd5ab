using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Intel.OBRORIO.Infrastructure
{
    /// <summary>A module that registers its types, then initialises itself.</summary>
    public abstract class ModuleBase : IModule
    {
        protected ModuleBase(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            Container = container;
            RegionManager = regionManager;
            EventAggregator = eventAggregator;
        }

        protected IUnityContainer Container { get; private set; }

        protected IRegionManager RegionManager { get; private set; }

        protected IEventAggregator EventAggregator { get; private set; }

        /// <summary>
        /// Registration always runs before InitializeModule, so a module's initialisation can
        /// resolve the types it has just registered.
        /// </summary>
        public void Initialize()
        {
            RegisterTypes();
            InitializeModule();
        }

        protected abstract void RegisterTypes();

        protected abstract void InitializeModule();
    }

    public static class UnityContainerExtensions
    {
        /// <summary>Registers a view so that navigation finds it by its full type name.</summary>
        public static IUnityContainer RegisterTypeForNavigation<T>(this IUnityContainer container)
        {
            // The key is the namespace-qualified name, so navigation must ask for a name such as
            // Intel.OBRORIO.Library.Views.LibraryView.
            return container.RegisterType<object, T>(typeof(T).FullName);
        }
    }
}
