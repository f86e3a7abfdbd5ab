// Stand-in for Prism 4's module contract (Microsoft.Practices.Prism.Modularity).
namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}
