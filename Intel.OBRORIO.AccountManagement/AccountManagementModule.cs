/*
 * Registers the account screens with the Unity container when the module loads. Six views are made
 * available for navigation, and four view-model interfaces are mapped to their classes so that a
 * view such as AccountSettingsView can receive its view model through its constructor. The view
 * models then move between these screens by passing a view Type to
 * ApplicationCommands.NavigateCommand.
 */
using System.Windows;
using Intel.OBRORIO.AccountManagement.ViewModels;
using Intel.OBRORIO.AccountManagement.Views;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Intel.OBRORIO.AccountManagement
{
    public class AccountManagementModule : ModuleBase
    {
        private readonly ISettingsService _settingService;

        public AccountManagementModule(IUnityContainer container, IRegionManager manager,
                                       IEventAggregator eventAggregator, ISettingsService settingService)
            : base(container, manager, eventAggregator)
        {
            _settingService = settingService;
        }

        protected override void InitializeModule()
        {
        }

        protected override void RegisterTypes()
        {
            Container.RegisterTypeForNavigation<LoginView>();
            Container.RegisterTypeForNavigation<AccountSettingsView>();
            Container.RegisterTypeForNavigation<Views.NoInternet>();
            Container.RegisterTypeForNavigation<ChangePasswordView>();
            Container.RegisterTypeForNavigation<UpdateAccountDetailsView>();
            Container.RegisterTypeForNavigation<SwitchUserView>();
            // No lifetime is given, so Unity's default transient lifetime applies and each resolve
            // builds a new view model, which loads its own data in its constructor.
            Container.RegisterType<ILoginViewModel, LoginViewModel>();
            Container.RegisterType<IAccountSettingsViewModel, AccountSettingsViewModel>();
            Container.RegisterType<IChangePasswordViewModel, ChangePasswordViewModel>();
            Container.RegisterType<ISwitchUserViewModel, SwitchUserViewModel>();
        }
    }
}
