using Microsoft.Practices.Prism.Commands;

namespace Intel.OBRORIO.Infrastructure
{
    /// <summary>
    /// Commands any module can raise without knowing who handles them. NavigateCommand takes a
    /// view's Type or its full name with an optional query ("Full.Name?a=b").
    /// </summary>
    public static class ApplicationCommands
    {
        public static readonly CompositeCommand NavigateCommand = new CompositeCommand();
        public static readonly CompositeCommand LogOutCommand = new CompositeCommand();
    }

    public static class RegionNames
    {
        public const string Title = "TitleRegion";
        public const string Main = "MainRegion";
    }
}
