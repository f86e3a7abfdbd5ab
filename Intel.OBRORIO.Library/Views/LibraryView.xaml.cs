/*
 * Uses the library view model as its DataContext and turns the model's confirmation requests into
 * a modal ConfirmationWindow owned by the window that contains this control.
 */
using System.Windows;
using System.Windows.Controls;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Library.ViewModels;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Intel.OBRORIO.Library.Views
{
    /// <summary>
    /// Interaction logic for LibraryView.xaml
    /// </summary>
    public partial class LibraryView : UserControl, IView
    {

        #region Constructor

        public LibraryView(ILibraryViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            // Shows the confirmation the view model asks for, then hands the answer back.
            viewModel.ConfirmationInteractionRequest.Raised += (s, e) =>
            {
                // ShowDialog blocks until the window closes, so the callback below always runs
                // after the user's answer is set in the Confirmation.
                new ConfirmationWindow((Confirmation)e.Context) { Owner = Window.GetWindow(this) }.ShowDialog();
                e.Callback();
            };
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
