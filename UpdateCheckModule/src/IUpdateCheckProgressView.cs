/*
 * Empty markers naming the update-check screen's view and view model.
 */
using TordalorAppDeployInfrastructure;

namespace UpdateCheckModule
{
    public interface IUpdateCheckProgressView : IView
    {
    }

    public interface IUpdateCheckProgressViewModel : IViewModel
    {
    }
}
