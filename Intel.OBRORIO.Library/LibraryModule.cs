using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Library.ViewModels;
using Intel.OBRORIO.Library.Views;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Intel.OBRORIO.Library
{
    /// <summary>
    /// Prism module of the user's library: the library view for navigation and its view model.
    /// </summary>
    public class LibraryModule : ModuleBase
    {
        public LibraryModule(IUnityContainer container, IRegionManager manager, IEventAggregator eventAggregator)
            : base(container, manager, eventAggregator)
        {
        }

        protected override void InitializeModule()
        {
        }

        protected override void RegisterTypes()
        {
            Container.RegisterTypeForNavigation<LibraryView>();
            Container.RegisterType<ILibraryViewModel, LibraryViewModel>();
        }
    }
}
