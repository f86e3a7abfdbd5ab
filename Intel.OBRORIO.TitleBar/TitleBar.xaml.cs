using System.Windows;
using System.Windows.Controls;
using Intel.OBRORIO.Infrastructure;

namespace Intel.OBRORIO.TitleBar
{
    /// <summary>
    /// The TitleBar container view in the client application.
    /// </summary>
    public partial class TitleBar : UserControl, IView
    {
        /// <summary>
        /// Receives its view model from the container, so the DataContext is set before any binding
        /// in the menu is evaluated.
        /// </summary>
        public TitleBar(ITitleBarViewModel viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;
        }

        /// <summary>
        /// The DataContext of the TitleBar is hosted on its ViewModel.
        /// </summary>
        public IViewModel ViewModel
        {
            // The cast means DataContext must always hold an ITitleBarViewModel; assigning any
            // other IViewModel through the setter makes this getter throw.
            get { return (ITitleBarViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// A ContextMenu opens on right-click by default; this opens it on left-click as well,
        /// anchored below the button.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
        }
    }
}
