/*
 * Registers the title bar view and its view model with the Unity container, then places the view
 * in the Title region.
 */
using Intel.OBRORIO.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Intel.OBRORIO.TitleBar
{
    /// <summary>
    /// TitleBar Module is added to the main client application.
    /// </summary>
    public class TitleBarModule : ModuleBase
    {
        public TitleBarModule(IUnityContainer container, IRegionManager manager, IEventAggregator eventAggregator)
            : base(container, manager, eventAggregator)
        {
        }

        protected override void InitializeModule()
        {
            // The region resolves TitleBar by type, so its constructor's ITitleBarViewModel must
            // already be mapped in the container.
            this.RegionManager.RegisterViewWithRegion(RegionNames.Title, typeof(TitleBar));
        }

        protected override void RegisterTypes()
        {
            this.Container.RegisterType<TitleBar>();
            // Without this mapping, Unity cannot build the interface that TitleBar's constructor
            // asks for.
            this.Container.RegisterType<ITitleBarViewModel, TitleBarViewModel>();
        }
    }
}
