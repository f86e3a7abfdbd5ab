using System;
using System.IO;
using Intel.OBRORIO.AccountManagement;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Intel.OBRORIO.Library;
using Intel.OBRORIO.Services;
using Intel.OBRORIO.TitleBar;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Intel.OBRORIO.Client
{
    /// <summary>
    /// Builds the Unity container with the Prism services, shows the shell, loads the modules
    /// (services first), handles navigation, and opens the first screen.
    /// </summary>
    public class Bootstrapper
    {
        public void Run()
        {
            var container = new UnityContainer();
            var events = new EventAggregator();
            var regions = new RegionManager(container);
            Directory.CreateDirectory(ApplicationGlobals.BaseDataDirectory);
            container.RegisterInstance<IEventAggregator>(events);
            container.RegisterInstance<IRegionManager>(regions);
            container.RegisterInstance<ILoggerFacade>(new TextLogger(File.AppendText(Path.Combine(ApplicationGlobals.BaseDataDirectory, "OBRORIO.log"))));

            var shell = new Shell(regions);
            App.Current.MainWindow = shell;
            shell.Show();

            // A view's Type or its full name with an optional query navigates the main region.
            ApplicationCommands.NavigateCommand.RegisterCommand(new DelegateCommand<object>(target =>
                regions.RequestNavigate(RegionNames.Main, target is Type type ? type.FullName : (string)target)));
            container.RegisterTypeForNavigation<EULAView>();

            new ServicesModule(container, events).Initialize();
            container.Resolve<AccountManagementModule>().Initialize();
            container.Resolve<TitleBarModule>().Initialize();
            container.Resolve<LibraryModule>().Initialize();

            ApplicationCommands.NavigateCommand.Execute(FirstScreen(container.Resolve<ISettingsService>()));
        }

        /// <summary>
        /// The EULA until it is accepted; then the library of a logged-in user; else, at end of life,
        /// the choice among the local profiles; else the login (online only).
        /// </summary>
        private static string FirstScreen(ISettingsService settings)
        {
            if (!settings.IsEulaAccepted())
            {
                return typeof(EULAView).FullName;
            }
            if (settings.IsLoggedIn())
            {
                return "Intel.OBRORIO.Library.Views.LibraryView";
            }
            if (settings.IsEOL())
            {
                return "Intel.OBRORIO.AccountManagement.Views.SwitchUserView";
            }
            return InternetAvailability.IsInternetAvailable()
                ? "Intel.OBRORIO.AccountManagement.Views.LoginView"
                : "Intel.OBRORIO.AccountManagement.Views.NoInternet";
        }
    }
}
