using System.Windows;

namespace Intel.OBRORIO.Client
{
    /// <summary>The client's start: the bootstrapper builds and shows everything.</summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new Bootstrapper().Run();
        }
    }
}
