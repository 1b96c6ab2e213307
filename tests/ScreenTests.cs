/*
 * Drives the update check and update screens' view models against a deployment built by the
 * Deployment fixture, asserting on the Prism events they publish. Each test publishes a manifest,
 * builds a Unity container for an application id and certificate, subscribes to the events it
 * expects, and only then creates the screen, because creating a screen starts its work. Next turns
 * the first payload of an event into a task, and Within waits up to 30 seconds for it.
 * FailInstallLogAt swaps in a log that throws on one message, to show that the failure paths still
 * reach the asserted state.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using TordalorAppDeployInfrastructure;
using TordalorAppDeployInterfaces;
using TordalorAppDeployModels;
using Unity;
using UpdateCheckModule;
using UpdateModule;
using Xunit;

namespace AppDeploy.Tests
{
    /// <summary>
    /// The two screens' view models on the program's own container. The views are WPF and are not
    /// created here; nor is Download and install run, since it names the WPF view to navigate to.
    /// </summary>
    public class ScreenTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own Deployment, and
        /// Dispose releases it.
        /// </summary>
        private readonly Deployment _deployment = new Deployment();

        public ScreenTests()
        {
            _deployment.Register();
            var configuration = _deployment.Configuration;
            // The launch assertions below expect this entry point, installed.exe, whenever no
            // update gets installed.
            configuration.EntryPoint = "installed.exe";
            // The changed value is written back through the setter rather than changed in place,
            // so the deployment keeps the new entry point.
            _deployment.Configuration = configuration;
        }

        public void Dispose()
        {
            _deployment.Dispose();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CheckScreenOffersAnAvailableUpdate(bool required)
        {
            // With required set, MinimumVersion equals Version, so the update is mandatory and
            // SkipCommand must be disabled. Without it, MinimumVersion is null and skipping is
            // allowed.
            _deployment.Publish(new DeploymentManifest { Version = "1.0.0.0", MinimumVersion = required ? "1.0.0.0" : null });

            var screen = OfferedUpdate(_deployment.CreateContainer(Deployment.ApplicationId, Deployment.Certificate));

            Assert.Equal("Update available 1.0.0.0", screen.Title);
            Assert.True(screen.HideProgress);
            Assert.True(screen.UpdateCommand.CanExecute(null));
            Assert.True(screen.UacRestartCommand.CanExecute(null));
            Assert.Equal(!required, screen.SkipCommand.CanExecute(null));
        }

        [Theory]
        [InlineData("0.0.0.0", "", "Downloading manifest complete", null)]
        [InlineData(null, "", "Downloading manifest failed", null)]
        [InlineData(null, "", "Downloading manifest failed", "Unable to download manifest.")]
        [InlineData("1.0.0.0", "/IgnoreUpdate", "Reading configuration", null)]
        public void CheckScreenLaunchesTheCurrentEntryPoint(string version, string option, string status, string unwritableEntry)
        {
            if (version != null)
                _deployment.Publish(new DeploymentManifest { Version = version });
            var container = _deployment.CreateContainer(Deployment.ApplicationId, Deployment.Certificate, option);
            // The failing log is registered before the screen is built, so the check resolves it
            // instead of the container's own log.
            FailInstallLogAt(container, unwritableEntry);
            var launched = Next<LaunchAppEvent, string>(container);

            var screen = CheckScreen(container);

            Assert.Equal("installed.exe", Within(launched));
            Assert.Equal(status, screen.Status);
        }

        [Fact]
        public void CheckScreenClosesForAnUnregisteredApplication()
        {
            var container = _deployment.CreateContainer("Unregistered", Deployment.Certificate);
            var closed = Next<CloseEvent, object>(container);

            CheckScreen(container);

            // IsCompleted is read without waiting, so the close must already have happened by the
            // time CheckScreen returns.
            Assert.True(closed.IsCompleted);
        }

        [Fact]
        public void SkipLaunchesTheCurrentEntryPointAndInstallAsAdministratorRestarts()
        {
            _deployment.Publish(new DeploymentManifest { Version = "1.0.0.0" });
            var container = _deployment.CreateContainer(Deployment.ApplicationId, Deployment.Certificate);
            var screen = OfferedUpdate(container);
            var launched = Next<LaunchAppEvent, string>(container);
            var restarted = Next<UacRestartEvent, object>(container);

            screen.SkipCommand.Execute(null);
            screen.UacRestartCommand.Execute(null);

            // Skipping launches the configured entry point, not anything from the offered 1.0.0.0.
            Assert.Equal("installed.exe", Within(launched));
            Assert.True(restarted.IsCompleted);
        }

        [Fact]
        public void UpdateScreenInstallsAndLaunchesTheNewEntryPoint()
        {
            _deployment.Publish(new DeploymentManifest { Version = "1.0.0.0", EntryPoint = "app.exe" }, ("", "app.exe"));
            var container = _deployment.CreateContainer(Deployment.ApplicationId, Deployment.Certificate);
            OfferedUpdate(container);
            var launched = Next<LaunchAppEvent, string>(container);

            // Resolving the view model is all it takes to start the install. The test then waits
            // for the launch of the new version's entry point under
            // Applications/ApplicationId/1.0.0.0.
            container.Resolve<UpdateProgressViewModel>();

            Assert.Equal(Path.Combine(_deployment.Applications, Deployment.ApplicationId, "1.0.0.0", "app.exe"), Within(launched));
        }

        /// <summary>A failed download or install, also when its task faults because the install log cannot take its error.</summary>
        [Theory]
        [InlineData("app.exe", null)]
        [InlineData("app.exe", "Invalid digest for file [app.exe].")]
        [InlineData("missing.exe", "Unable to locate entry point.")]
        public void UpdateScreenRollsBackAFailedUpdateAndOffersTheLog(string entryPoint, string unwritableEntry)
        {
            _deployment.Publish(new DeploymentManifest { Version = "1.0.0.0", EntryPoint = entryPoint }, ("", "app.exe"));
            if (entryPoint == "app.exe")
                File.WriteAllText(Path.Combine(_deployment.Direct, "app.exe"), "tampered");
            var container = _deployment.CreateContainer(Deployment.ApplicationId, Deployment.Certificate);
            FailInstallLogAt(container, unwritableEntry);
            OfferedUpdate(container);
            var logOffered = new TaskCompletionSource<bool>();

            var screen = container.Resolve<UpdateProgressViewModel>();
            // The handler is attached right after resolving, and the test waits for the first
            // change of ViewLogCommand's availability as its sign that the failed update has been
            // rolled back.
            screen.ViewLogCommand.CanExecuteChanged += (s, e) => logOffered.TrySetResult(true);

            Within(logOffered.Task);
            Assert.Equal("Update failed trying to restore previous version", screen.Title);
            Assert.True(screen.ViewLogCommand.CanExecute(null));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_deployment.Applications, Deployment.ApplicationId)));
        }

        /// <summary>Gives the bus an install log that cannot be written when the entry comes, as when another process holds the file.</summary>
        private static void FailInstallLogAt(IUnityContainer container, string entry)
        {
            // A null entry leaves the container's own install log in place.
            if (entry != null)
                container.RegisterInstance<IInstallLogService>(new UnwritableInstallLog(entry));
        }

        private sealed class UnwritableInstallLog : IInstallLogService
        {
            private readonly string _entry;

            public UnwritableInstallLog(string entry)
            {
                _entry = entry;
            }

            public void WriteEntry(string message, bool newLog = false)
            {
                // Only an exact match with the chosen message throws; every other message is
                // silently dropped.
                if (message == _entry)
                    throw new IOException("The install log is in use by another process.");
            }

            public void DisplayLog()
            {
            }
        }

        private static UpdateCheckProgressViewModel CheckScreen(IUnityContainer container)
        {
            // Built by hand from the container's services: Unity's reflection over this class reaches
            // the WPF type of its Shield property, which Mono cannot load.
            return new UpdateCheckProgressViewModel(container.Resolve<IAppDeployBus>(), container.Resolve<IEventAggregator>(),
                container.Resolve<IRegionManager>(), container.Resolve<ILogService>());
        }

        /// <summary>The check screen once it has offered an update and brought the window forward.</summary>
        private static UpdateCheckProgressViewModel OfferedUpdate(IUnityContainer container)
        {
            // The subscription comes before CheckScreen because the screen may publish ShowEvent
            // while it is being constructed.
            var shown = Next<ShowEvent, object>(container);
            var screen = CheckScreen(container);
            Within(shown);
            return screen;
        }

        private static Task<T> Next<TEvent, T>(IUnityContainer container) where TEvent : CompositePresentationEvent<T>, new()
        {
            var received = new TaskCompletionSource<T>();
            // TrySetResult keeps only the first payload; later publishes of the same event are
            // ignored, and the subscription stays in place.
            container.Resolve<IEventAggregator>().GetEvent<TEvent>().Subscribe(payload => received.TrySetResult(payload));
            return received.Task;
        }

        private static T Within<T>(Task<T> task)
        {
            // A timeout fails the test with "timed out" rather than hanging. A faulted task makes
            // Wait throw instead.
            Assert.True(task.Wait(TimeSpan.FromSeconds(30)), "timed out");
            return task.Result;
        }
    }
}
