/*
 * Empty markers naming the update screen's view and view model.
 */
using TordalorAppDeployInfrastructure;

namespace UpdateModule
{
    public interface IUpdateProgressView : IView
    {
    }

    public interface IUpdateProgressViewModel : IViewModel
    {
    }
}
