/*
 * Shows a Confirmation as a modal yes/no dialog and writes the answer into its Confirmed flag
 * before closing.
 */
using System.Windows;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Intel.OBRORIO.Library.Views
{
    /// <summary>
    /// Interaction logic for ConfirmationWindow.xaml
    /// </summary>
    public partial class ConfirmationWindow : Window
    {
        public ConfirmationWindow(Confirmation confirmation)
        {
            InitializeComponent();
            DataContext = confirmation;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            ((Confirmation)DataContext).Confirmed = true;
            Close();
        }

        /// <summary>
        /// Closing from the title bar runs neither handler and leaves Confirmed as it was.
        /// </summary>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            ((Confirmation)DataContext).Confirmed = false;
            Close();
        }
    }
}
