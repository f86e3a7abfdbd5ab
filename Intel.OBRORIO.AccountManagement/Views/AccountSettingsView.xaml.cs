/*
 * Code-behind that receives its view model through its constructor and exposes it as ViewModel.
 * ViewModel reads and writes DataContext, so the XAML bindings and the code share one object.
 */
using System.Windows.Controls;
using Intel.OBRORIO.AccountManagement.ViewModels;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.DTO;

namespace Intel.OBRORIO.AccountManagement.Views
{
    /// <summary>
    /// Interaction logic for AccountSettingsView.xaml
    /// </summary>
    public partial class AccountSettingsView : UserControl, IView
    {
        public AccountSettingsView(IAccountSettingsViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        public IViewModel ViewModel
        {
            get { return (IAccountSettingsViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
