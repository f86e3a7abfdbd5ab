using System;
using System.Diagnostics;
using System.Windows;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace Intel.OBRORIO.TitleBar
{
    /// <summary>
    /// The view model for the TitleBar module. It controls the following:
    /// - whether certain elements are enabled or not (based on whether the user is logged in or not)
    /// - handling of commands fired when specific action occur
    /// </summary>
    public class TitleBarViewModel : ValidatableModel, ITitleBarViewModel, IEOLAwareModel
    {
        private IEventAggregator _eventAggregator;
        private IAccountManagementService _accountManagement;
        private ISettingsService _settingsService;
        private bool _eulaAccepted;
        private bool _loggedIn;
        private bool _showWarning;
        private string _searchkey;
        private bool _showClearSearchButton;
        private bool _isEOL;

        /// <summary>
        /// ICommandSource
        /// </summary>
        public DelegateCommand LogOutCommand { get; private set; }
        public DelegateCommand LaunchStoreCommand { get; private set; }
        public DelegateCommand LibraryCommand { get; private set; }
        public DelegateCommand SyncLibraryCommand { get; private set; }
        public DelegateCommand SearchLibraryCommand { get; private set; }
        public DelegateCommand ClearSearchCommand { get; private set; }
        public DelegateCommand AccountSettingsCommand { get; private set; }
        public DelegateCommand CloseWarningCommand { get; private set; }

        /// <summary>
        /// Has the end user accepted the terms and conditions?
        /// </summary>
        public bool EulaAccepted
        {
            get
            {
                return _eulaAccepted;
            }
            set
            {
                // The store command also depends on EOL state and connectivity, but neither raises
                // this notification, so enablement only refreshes on EULA changes.
                SetProperty(ref _eulaAccepted, value);
                LaunchStoreCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Is the end user currently signed in to the application?
        /// </summary>
        public bool LoggedIn
        {
            get
            {
                return _loggedIn;
            }
            set
            {
                // Each command that depends on LoggedIn must be re-queried here, or bound buttons
                // keep a stale enabled state. LogOutCommand is created after LoggedIn is first
                // assigned in the constructor, so it is re-queried once it exists.
                SetProperty(ref _loggedIn, value);
                LibraryCommand.RaiseCanExecuteChanged();
                SyncLibraryCommand.RaiseCanExecuteChanged();
                SearchLibraryCommand.RaiseCanExecuteChanged();
                AccountSettingsCommand.RaiseCanExecuteChanged();
                if (LogOutCommand != null) LogOutCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Should a system warning be displayed to the end user?
        /// </summary>
        public bool ShowWarning
        {
            get
            {
                return _showWarning;
            }
            set
            {
                SetProperty(ref _showWarning, value);
            }
        }

        /// <summary>
        /// Search Key currently exposed.
        /// </summary>
        public string SearchKey
        {
            get
            {
                return _searchkey;
            }
            set
            {
                SetProperty(ref _searchkey, value);
                // Search and clear share CanSearch, so both depend on the key being non-blank.
                SearchLibraryCommand.RaiseCanExecuteChanged();
                ClearSearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Determines whether or not to show our custom clear search button.
        /// </summary>
        public bool ShowClearSearchButton
        {
            get
            {
                return _showClearSearchButton;
            }
            set
            {
                SetProperty(ref _showClearSearchButton, value);
            }
        }

        /// <summary>
        /// initializes a new instance of the TitleBarViewModel class.
        /// </summary>
        /// <param name="eventAggregator">A service maintained by the prism framework.</param>
        /// <param name="accountManagement">A service for account management.</param>
        /// <param name="settings">A service for retrieving settings.</param>
        public TitleBarViewModel(IEventAggregator eventAggregator, IAccountManagementService accountManagement,
            ISettingsService settings)
        {
            _accountManagement = accountManagement;
            _settingsService = settings;

            // Commands must exist before EulaAccepted and LoggedIn are assigned below, because
            // their setters call RaiseCanExecuteChanged on them.
            LaunchStoreCommand = new DelegateCommand(LaunchStore, CanLaunchStore);
            LibraryCommand = new DelegateCommand(GotoLibrary, IsLoggedIn);
            SyncLibraryCommand = new DelegateCommand(SyncLibrary, CanSync);
            SearchLibraryCommand = new DelegateCommand(SearchLibrary, CanSearch);
            ClearSearchCommand = new DelegateCommand(ClearSearch, CanSearch);
            AccountSettingsCommand = new DelegateCommand(GotoAccountSettings, IsLoggedIn);
            CloseWarningCommand = new DelegateCommand(CloseWarning);

            _eventAggregator = eventAggregator;
            // Subscribing before reading the stored settings means an event raised in between is
            // applied and then overwritten by the stored value.
            _eventAggregator.GetEvent<EulaAcceptedEvent>().Subscribe(EulaUpdated);
            _eventAggregator.GetEvent<LoggedInChangedEvent>().Subscribe(LoggedInChanged);
            EulaAccepted = _settingsService.IsEulaAccepted();
            LoggedIn = _settingsService.IsLoggedIn();
            // EOL is read once at construction; IsEOL's setter does not refresh SyncLibraryCommand
            // or LaunchStoreCommand.
            _isEOL = settings.IsEOL();
            // Connectivity is sampled once here; the warning does not reappear on its own if the
            // connection drops later.
            ShowWarning = !InternetAvailability.IsInternetAvailable();
            ShowClearSearchButton = false;

            // InTesting always returns true, so this command is always enabled.
            RejectEulaCommand = new DelegateCommand(RejectEula, InTesting);
            LogOutCommand = new DelegateCommand(Logout, IsLoggedIn);
            // Registers with the shared composite command so log-out can be triggered from outside
            // this view.
            ApplicationCommands.LogOutCommand.RegisterCommand(LogOutCommand);

            InitialisationChecks();
        }

        /// <summary>
        /// Perform all necessary checks required to initially load the module.
        /// </summary>
        private void InitialisationChecks()
        {
            // Asset checks need both an accepted EULA and a network connection; otherwise they are
            // skipped until the next EulaAccepted event.
            if(EulaAccepted && InternetAvailability.IsInternetAvailable())
            {
                _settingsService.CheckForEpubAssets();
            }
        }

        /// <summary>
        /// Close warning.
        /// </summary>
        private void CloseWarning()
        {
            ShowWarning = false;
        }

        /// <summary>
        /// Reject the EULA - remove all local data, and redirect to the EULA terms.
        /// </summary>
        public DelegateCommand RejectEulaCommand { get; set; }

        private bool InTesting()
        {
            return true;
        }

        /// <summary>
        /// Reject the EULA - remove all local data, and redirect to the EULA terms.
        /// </summary>
        private void RejectEula()
        {
            // The EULA flag is cleared before the account is logged out, so the store command is
            // disabled before navigation to the EULA view.
            EulaAccepted = false;
            _settingsService.RemoveEula();
            _accountManagement.Logout();
            LoggedIn = false;
            ApplicationCommands.NavigateCommand.Execute("Intel.OBRORIO.Client.EULAView");
        }

        /// <summary>
        /// Logs the user out of the application and redirects to the login page.
        /// </summary>
        private void Logout()
        {
            // Defaults to No so that pressing Enter does not log out; only an explicit Yes
            // continues.
            MessageBoxResult dialog = 
                MessageBox.Show(
                    "If you log out you must be online to login again. Are you sure you want to continue?",
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.No
                );
            if (dialog == MessageBoxResult.Yes)
            {
                _accountManagement.Logout();
                LoggedIn = false;
                ShowClearSearchButton = false;
                // Logging back in needs the network, so an offline user is sent to the no-internet
                // view instead of the login form.
                if (InternetAvailability.IsInternetAvailable()) {
                    ApplicationCommands.NavigateCommand.Execute("Intel.OBRORIO.AccountManagement.Views.LoginView");
                } else {
                    ApplicationCommands.NavigateCommand.Execute("Intel.OBRORIO.AccountManagement.Views.NoInternet");
                }
            }
        }

        /// <summary>
        /// Event listening for Logins and Logouts triggered from the AccountManagement module.
        /// </summary>
        /// <param name="loggedIn">The value of the event: true for Login, false for Logout</param>
        private void LoggedInChanged(bool loggedIn)
        {
            // Setting LoggedIn first refreshes command enablement before navigation happens.
            LoggedIn = loggedIn;
            // If we're logged in, heade to the personal library.
            if(loggedIn)
            {
                // In EOL mode only the local library is used, so a fresh login never loads from
                // the server.
                NavigateToLibrary(_isEOL ? "local" : "server");
            }
        }

        /// <summary>
        /// Check whether or not the user is logged in.
        /// </summary>
        /// <returns>true if logged in, false if not logged in.</returns>
        private bool IsLoggedIn()
        {
            return LoggedIn;
        }

        /// <summary>
        /// Can the client access the online library to fetch new files?
        /// </summary>
        /// <returns>true if logged in, false if not logged in.</returns>
        private bool CanSync()
        {
            return NotEOL && LoggedIn;
        }

        /// <summary>
        /// whether the client is currently EOL or not.
        /// </summary>
        public bool IsEOL
        {
            get
            {
                return _isEOL;
            }
            set
            {
                _isEOL = value;
            }
        }

        public bool NotEOL
        {
            get
            {
                return !_isEOL;
            }
        }

        /// <summary>
        /// Any library value other than "local" loads from the server.
        /// </summary>
        private void NavigateToLibrary(string library = "local", string searchTerm = "")
        {
            // By default, prepare to navigate to the local library with no search criteria.
            String uri = "Intel.OBRORIO.Library.Views.LibraryView";

            if (library != "local") {
                // We're going to the online library.
                UriQuery query = new UriQuery();
                query.Add("LoadFromServer", "true");
                // UriQuery's string form supplies the leading '?'. Appending a second query below
                // yields two '?' sections, for example LibraryView?LoadFromServer=true?Keyword=x,
                // but only local searches pass a term.
                uri += query;
            }

            // Whitespace-only terms are dropped, so "  " navigates to the unfiltered library.
            if (!String.IsNullOrWhiteSpace(searchTerm)) {
                UriQuery query = new UriQuery();
                query.Add("Keyword", searchTerm);
                uri += query;
            }

            ApplicationCommands.NavigateCommand.Execute(uri);
        }

        /// <summary>
        /// navigate to the library, by raising ApplicationCommands.NavigateCommand for LibraryView.
        /// this is to prevent a hard dependency on the AssetLibrary module.
        /// </summary>
        private void GotoLibrary()
        {
            // Clears any active search so the library opens unfiltered and the clear button is
            // hidden.
            ShowClearSearchButton = false;
            SearchKey = String.Empty;
            NavigateToLibrary();
        }

        /// <summary>
        /// navigate to the sync library, by raising ApplicationCommands.NavigateCommand for LibraryView w/ LoadFromServer.
        /// this is to prevent a hard dependency on the AssetLibrary module.
        /// </summary>
        private void SyncLibrary()
        {
            ShowClearSearchButton = false;
            SearchKey = String.Empty;
            NavigateToLibrary("server");
        }

        /// <summary>
        /// Perform a search of the local library against the search key.
        /// </summary>
        private void SearchLibrary()
        {
            // CanSearch already blocks blank keys; this guard covers direct calls.
            if (!String.IsNullOrWhiteSpace(SearchKey))
            {
                ShowClearSearchButton = true;
                NavigateToLibrary("local", SearchKey);
            }
        }

        /// <summary>
        /// Clear the search results.
        /// </summary>
        private void ClearSearch()
        {
            ShowClearSearchButton = false;
            SearchKey = String.Empty;
            NavigateToLibrary();
        }

        /// <summary>
        /// navigate to the account settings view by raising ApplicationCommands.NavigateCommand for AccountSettingsView.
        /// prevents a hard dependency on the AccountManagement module.
        /// </summary>
        private void GotoAccountSettings()
        {
            ShowClearSearchButton = false;
            SearchKey = String.Empty;
            ApplicationCommands.NavigateCommand.Execute("Intel.OBRORIO.AccountManagement.Views.AccountSettingsView");
        }

        /// <summary>
        /// Event triggered whenever the EULA is accepted in the AccountManagement module.
        /// </summary>
        /// <param name="accepted">The value of the event.</param>
        private void EulaUpdated(bool accepted)
        {
            // Re-running the checks lets a EULA accepted after startup trigger the asset check
            // without a restart.
            EulaAccepted = accepted;
            InitialisationChecks();
        }

        /// <summary>
        /// See CanLaunchStore for enablement rules.
        /// </summary>
        private void LaunchStore()
        {
            // Opens the store URL with the shell's default handler, outside the application.
            Process.Start(new ProcessStartInfo(ApplicationGlobals.WebStoreUrl) { UseShellExecute = true });
        }

        /// <summary>
        /// For this the client has to be online, and the EULA has been accepted.
        /// </summary>
        /// <returns>false if not ready to launch.</returns>
        private Boolean CanLaunchStore()
        {
            // Connectivity is queried live on every CanExecute evaluation, but the command is only
            // re-queried when EulaAccepted changes.
            return (NotEOL && EulaAccepted && InternetAvailability.IsInternetAvailable());
        }

        /// <summary>
        /// For this to be enabled, the user has to be logged in, and a search key entered.
        /// </summary>
        /// <returns>true if user is logged in and a search key is set.</returns>
        private Boolean CanSearch()
        {
            return (LoggedIn && !String.IsNullOrWhiteSpace(SearchKey));
        }
    }
}
