// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity (no registry serves Prism): only the
// members this program calls.
namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}
