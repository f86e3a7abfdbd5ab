/*
 * Registers data-access and service implementations with the Unity container, configures
 * AutoMapper maps from local models to DTOs, then announces that the module has loaded. Prism
 * builds the module with the injected container and event aggregator, then calls Initialize.
 */
using System.Linq.Expressions;
using AutoMapper;
using Intel.OBRORIO.DAL;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.LocalData;
using Intel.OBRORIO.LocalData.Model;
using Intel.OBRORIO.LocalData.Repositories;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Lifetime;
using Profile = Intel.OBRORIO.LocalData.Model.Profile;

namespace Intel.OBRORIO.Services
{
    public class ServicesModule : IModule
    {
        private readonly IUnityContainer Container;

        private readonly IEventAggregator EventAggregator;

        public ServicesModule(IUnityContainer container, IEventAggregator eventAggregator)
        {
            Container = container;
            EventAggregator = eventAggregator;
        }

        #region IModule Members

        public void Initialize()
        {
            // These three registrations share one instance per container, while the later ones
            // have no lifetime manager, so each resolve creates a new instance.
            Container.RegisterType<IZentarioAPI, ZentarioAPI>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDatabaseFactory, DatabaseFactory>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDataContext, DataContext>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IProfileRepository, ProfileRepository>();
            Container.RegisterType<ILibraryRepository, LibraryRepository>();
            Container.RegisterType<IDownloadRepository, DownloadRepository>();
            Container.RegisterType<ISettingRepository, SettingRepository>();
            Container.RegisterType<Infrastructure.Services.IAccountManagementService, AccountManagementService>();
            Container.RegisterType<Infrastructure.Services.ILibraryService, LibraryService>();
            Container.RegisterType<Infrastructure.Services.ISettingsService, SettingsService>();

            // This is the static AutoMapper configuration, so the whole application uses these
            // maps.
            Mapper.Initialize(cfg =>
            {
            cfg.CreateMap<LibraryItem, ItemDto>();
            cfg.CreateMap<DownloadItem, ItemDto>();
            // Whatever the source holds, every library item mapped to a download item gets BtnName
            // "VIEW" and File set to true.
            cfg.CreateMap<LibraryItem, DownloadItem>()
                .ForMember(d => d.BtnName, opt => opt.MapFrom(s => "VIEW"))
                .ForMember(d => d.File, opt => opt.MapFrom(s => true));
            // Msisdn is mapped to MobileNumber explicitly because the names differ, while other
            // members match by name.
            cfg.CreateMap<Profile, ProfileDto>()
                .ForMember(d => d.MobileNumber, opt => opt.MapFrom(s => s.Msisdn));
            });

            // This is raised last, so the registrations and maps are already in place when any
            // subscriber handles it.
            EventAggregator.GetEvent<ModuleLoadedEvent>().Publish(1);
        }

        #endregion
    }
}
