using System.Windows;
using System.Windows.Controls;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace Intel.OBRORIO.Client
{
    /// <summary>
    /// The licence agreement: accepting stores it, tells the other modules and goes on to the
    /// login; rejecting closes the program.
    /// </summary>
    public partial class EULAView : UserControl, IView
    {
        public EULAView(EULAViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        public IViewModel ViewModel
        {
            get { return (EULAViewModel)DataContext; }
            set { DataContext = value; }
        }
    }

    public class EULAViewModel : IViewModel
    {
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;

        public EULAViewModel(ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            AcceptCommand = new DelegateCommand(Accept);
            // Rejecting exits at once and stores nothing, so the agreement shows again on the next
            // start.
            RejectCommand = new DelegateCommand(() => Application.Current.Shutdown());
        }

        public DelegateCommand AcceptCommand { get; private set; }

        public DelegateCommand RejectCommand { get; private set; }

        private void Accept()
        {
            // Stored before the event is published, so its handlers already see the agreement
            // accepted.
            _settingsService.AcceptEula();
            _eventAggregator.GetEvent<EulaAcceptedEvent>().Publish(true);
            // The same choice as the end of FirstScreen; login and EOL state are not checked here.
            ApplicationCommands.NavigateCommand.Execute(InternetAvailability.IsInternetAvailable()
                ? "Intel.OBRORIO.AccountManagement.Views.LoginView"
                : "Intel.OBRORIO.AccountManagement.Views.NoInternet");
        }
    }
}
