using System.Windows;
using Intel.OBRORIO.Infrastructure;
using Microsoft.Practices.Prism.Regions;

namespace Intel.OBRORIO.Client
{
    /// <summary>The main window: the title region above the main region, each showing its active view.</summary>
    public partial class Shell : Window
    {
        public Shell(IRegionManager regions)
        {
            InitializeComponent();
            titleRegion.DataContext = regions[RegionNames.Title];
            mainRegion.DataContext = regions[RegionNames.Main];
        }
    }
}
