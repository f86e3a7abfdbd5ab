using System.Windows.Controls;
using Intel.OBRORIO.AccountManagement.ViewModels;
using Intel.OBRORIO.Infrastructure;

namespace Intel.OBRORIO.AccountManagement.Views
{
    /// <summary>
    /// Interaction logic for ChangePasswordView.xaml
    /// </summary>
    public partial class ChangePasswordView : UserControl, IView
    {
        public ChangePasswordView(IChangePasswordViewModel viewModel)
        {
            InitializeComponent();
            // Set through ViewModel so the XAML bindings resolve against the injected view model.
            ViewModel = viewModel;
        }

        public IViewModel ViewModel
        {
            // The cast throws InvalidCastException if DataContext holds another type.
            get { return (IChangePasswordViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
