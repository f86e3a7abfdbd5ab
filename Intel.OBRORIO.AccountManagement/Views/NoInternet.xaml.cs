using System.Windows.Controls;

namespace Intel.OBRORIO.AccountManagement.Views
{
    /// <summary>
    /// Interaction logic for NoInternet.xaml: shown instead of the login when the client is offline.
    /// </summary>
    public partial class NoInternet : UserControl
    {
        public NoInternet()
        {
            InitializeComponent();
        }
    }
}
