using System.Windows.Controls;
using Intel.OBRORIO.AccountManagement.ViewModels;
using Intel.OBRORIO.Infrastructure;

namespace Intel.OBRORIO.AccountManagement.Views
{
    /// <summary>
    /// Interaction logic for UpdateAccountDetailsView.xaml
    /// </summary>
    public partial class UpdateAccountDetailsView : UserControl, IView
    {
        /// <summary>
        /// Uses the account settings view model type; each resolution gets its own instance.
        /// </summary>
        public UpdateAccountDetailsView(IAccountSettingsViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        public IViewModel ViewModel
        {
            // The cast throws InvalidCastException if DataContext holds another type.
            get { return (IAccountSettingsViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
