/*
 * Registers the update-check view and its view model with the Unity container, then resolves the
 * view and adds it to the shell's content region, so the screen appears as soon as the module
 * initializes.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using TordalorAppDeployInfrastructure;

namespace UpdateCheckModule
{
    public class UpdateCheckModule : IModule
    {
        private IUnityContainer _container;
        private IRegionManager _regionManager;

        public UpdateCheckModule(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        /// <summary>
        /// Registration must come before Resolve, because resolving the view also builds its view
        /// model, and that constructor starts the configuration read and the update check.
        /// </summary>
        public void Initialize()
        {
            _container.RegisterType<IUpdateCheckProgressView, UpdateCheckProgress>();
            _container.RegisterType<IUpdateCheckProgressViewModel, UpdateCheckProgressViewModel>();

            IUpdateCheckProgressView updateCheckProgressView = _container.Resolve<IUpdateCheckProgressView>();
            IRegion contentRegion = _regionManager.Regions[RegionNames.ContentRegion];
            contentRegion.Add(updateCheckProgressView);
        }
    }
}
