using System.Windows.Controls;
using Intel.OBRORIO.AccountManagement.ViewModels;
using Intel.OBRORIO.Infrastructure;

namespace Intel.OBRORIO.AccountManagement.Views
{
    /// <summary>
    /// Interaction logic for SwitchUserView.xaml
    /// </summary>
    public partial class SwitchUserView : UserControl, IView
    {
        public SwitchUserView(ISwitchUserViewModel viewModel)
        {
            InitializeComponent();
            // Set through ViewModel so the XAML bindings resolve against the injected view model.
            ViewModel = viewModel;
        }

        public IViewModel ViewModel
        {
            // The cast throws InvalidCastException if DataContext holds another type.
            get { return (ISwitchUserViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
