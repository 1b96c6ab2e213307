/*
 * Builds the Unity container that both Main and the test fixture resolve from. The settings file,
 * the arguments and two log files each become one shared instance. The configuration repository
 * and the certificate manager are registered as plain types, so each resolve builds a new one. The
 * region manager looks views up through this same container by name, and its content region passes
 * each view to the caller's showView.
 */
using System;
using System.IO;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using TordalorAppDeploy;
using TordalorAppDeployInfrastructure;
using TordalorAppDeployInterfaces;
using Unity;
using VallaBex;

namespace AppDeploy
{
    /// <summary>The program's container. It touches no WPF type.</summary>
    public static class Bootstrapper
    {
        /// <param name="showView">Shows a view that the content region is given.</param>
        public static IUnityContainer CreateContainer(string[] args, string settingsFile, string logDirectory, Action<object> showView)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IAppDeployConfigurationRepository>(new AppDeployConfigurationRepository(settingsFile));
            container.RegisterInstance<ICommandLineService>(new CommandLineService(args));
            // ILogService and IInstallLogService are two separate instances, so each writes only
            // to its own file in logDirectory.
            container.RegisterInstance<ILogService>(new LogService(Path.Combine(logDirectory, "AppDeploy.log")));
            container.RegisterInstance<IInstallLogService>(new LogService(Path.Combine(logDirectory, "AppDeployInstall.log")));
            container.RegisterType<IAppConfigurationRepository, AppConfigurationRepository>();
            container.RegisterType<ICertificateManager, CertificateManager>();
            // Both screens read the same Context.
            container.RegisterSingleton<IAppDeployBus, AppDeployBus>();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // The lambda captures the container, so a view is looked up only when navigation asks
            // for it. Views registered after this line, such as by a module, are still found.
            var regionManager = new RegionManager(name => container.Resolve<object>(name));
            // The content region is the only region set up here, and every view navigated into it
            // goes straight to showView.
            regionManager.Regions[RegionNames.ContentRegion] = new Region(showView);
            container.RegisterInstance<IRegionManager>(regionManager);
            return container;
        }
    }
}
