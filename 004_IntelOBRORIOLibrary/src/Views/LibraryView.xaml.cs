using System.Windows;
using System.Windows.Controls;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Library.ViewModels;

namespace Intel.OBRORIO.Library.Views
{
    /// <summary>
    /// Interaction logic for LibraryView.xaml
    /// </summary>
    public partial class LibraryView : UserControl, IView
    {

        #region Constructor

        /// <summary>
        /// The ViewModel getter casts the data context back, so the injected model must stay an
        /// ILibraryViewModel.
        /// </summary>
        public LibraryView(ILibraryViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        #endregion

        #region Properties

        public IViewModel ViewModel
        {
            get { return (ILibraryViewModel)DataContext; }
            set { DataContext = value; }
        }

        #endregion


    }
}
