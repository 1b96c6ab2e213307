/*
 * Registers the update screen's view, view model and deploy service in the Unity container when
 * Prism initializes the module. The container and region manager arrive through the constructor.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using TordalorAppDeployInterfaces;
using TordalorAppDeployService;
using TordalorAppDeployInfrastructure;

namespace UpdateModule
{
  public class UpdateModule : IModule
    {
        private IUnityContainer _container;
        private IRegionManager _regionManager;


        public UpdateModule(IUnityContainer container,IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }



        public void Initialize()
        {
            _container.RegisterType<IUpdateProgressView, UpdateProgress>();
            _container.RegisterType<IUpdateProgressViewModel, UpdateProgressViewModel>();
            // RegisterType with no lifetime manager is transient, so each resolve creates a new
            // deploy service.
            _container.RegisterType<IAppDeployService, TordalorAppDeployService.TordalorAppDeployService>();
            // Naming the registration with the view's full type name lets it be resolved as object
            // by that name, which is how Prism region navigation looks up views.
            _container.RegisterType<object, UpdateProgress>(typeof(UpdateProgress).FullName);
        }
        
    }
}
