/*
 * End-to-end tests of registration, the update check, download, install and rollback against the
 * fixture's local deployment, plus tests of command-line parsing. xUnit creates a new class
 * instance for each test, so every test gets its own Deployment folder, and Dispose deletes it.
 * Most tests register first, publish a version, and then drive a bus built from the program's own
 * container.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TordalorAppDeploy;
using TordalorAppDeployModels;
using Xunit;

namespace AppDeploy.Tests
{
    public class DeploymentTests : IDisposable
    {
        private readonly Deployment _deployment = new Deployment();

        public void Dispose()
        {
            _deployment.Dispose();
        }

        [Fact]
        public void RegisterWritesTheFirstConfigurationThatTheBusReads()
        {
            _deployment.Register();

            // A second bus reads what registration wrote, so this checks the file on disk rather
            // than state held by one bus.
            var bus = _deployment.CreateBus(Deployment.ApplicationId, Deployment.Certificate);
            bus.GetConfiguration();
            var configuration = bus.Context.ApplicationConfiguration;
            Assert.Equal("0.0.0.0", configuration.CurrentVersion);
            // The application root is ApplicationsDirectory/App, and installed versions go into
            // folders beneath it.
            Assert.Equal(Path.Combine(_deployment.Applications, Deployment.ApplicationId), configuration.RootDirectory);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Deployment.Certificate)), _deployment.Configuration.SigningCertificate);
        }

        [Theory]
        [InlineData("1.0.0.0", null, true, false)]
        [InlineData("1.0.0.0", "1.0.0.0", true, true)]
        [InlineData("0.0.0.0", null, false, false)]
        public async Task CheckComparesTheOfferedVersionWithTheCurrentOne(string version, string minimumVersion, bool available, bool required)
        {
            _deployment.Register();
            _deployment.Publish(new DeploymentManifest { Version = version, MinimumVersion = minimumVersion });

            var manifest = (await _deployment.CheckedBus()).Context.DeploymentManifest;

            Assert.Equal((available, required), (manifest.UpdateAvailable, manifest.UpdateRequired));
        }

        [Fact]
        public async Task CheckFailsWhenTheManifestCannotBeFetched()
        {
            _deployment.Register();
            var bus = _deployment.CreateBus(Deployment.ApplicationId, Deployment.Certificate);
            bus.GetConfiguration();

            var result = await bus.CheckForUpdateAsync(Deployment.NoProgress);

            Assert.False(result.Result);
            Assert.Equal("Unable to download manifest.", result.Error);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task DownloadAndInstallRecordTheNewVersionAndEntryPoint(bool useLegacyService)
        {
            _deployment.Register();
            // One file at the version root and one in a subfolder cover both an empty and a
            // non-empty DestinationPath.
            _deployment.Publish(new DeploymentManifest { Version = "1.0.0.0", EntryPoint = "app.exe", UseLegacyService = useLegacyService },
                ("", "app.exe"), ("data", "lib.dll"));
            var bus = await _deployment.CheckedBus();

            Assert.True((await bus.DownloadUpdateAsync(Deployment.NoProgress)).Result);
            Assert.True((await bus.InstallUpdateAsync(Deployment.NoProgress)).Result);

            // The version folder is named after the offered version and sits under the root that
            // registration recorded.
            var installed = Path.Combine(_deployment.Applications, Deployment.ApplicationId, "1.0.0.0");
            Assert.Equal("data/lib.dll", File.ReadAllText(Path.Combine(installed, "data", "lib.dll")));
            Assert.Equal("1.0.0.0", _deployment.Configuration.CurrentVersion);
            // The entry point is stored as a full path inside the version folder.
            Assert.Equal(Path.Combine(installed, "app.exe"), _deployment.Configuration.EntryPoint);
        }

        /// <summary>
        /// In the first case, the tampered direct copy fails the digest check, because with
        /// UseLegacyService left false the direct copy is what gets downloaded. In the second case,
        /// the files are intact but install cannot find missing.exe.
        /// </summary>
        [Theory]
        [InlineData(true, "app.exe", "Invalid digest for file [lib.dll].")]
        [InlineData(false, "missing.exe", "Unable to locate entry point.")]
        public async Task RollbackLeavesNoFilesAndTheConfigurationUnchanged(bool tamper, string entryPoint, string error)
        {
            _deployment.Register();
            _deployment.Publish(new DeploymentManifest { Version = "1.0.0.0", EntryPoint = entryPoint }, ("", "app.exe"), ("data", "lib.dll"));
            if (tamper)
                File.WriteAllText(Path.Combine(_deployment.Direct, "data", "lib.dll"), "tampered");
            var bus = await _deployment.CheckedBus();

            var result = await bus.DownloadUpdateAsync(Deployment.NoProgress);
            // Install runs only after a successful download, so the expected error comes from
            // whichever step failed.
            if (result.Result)
                result = await bus.InstallUpdateAsync(Deployment.NoProgress);
            Assert.Equal(error, result.Error);
            Assert.True((await bus.RollbackUpdateAsync(Deployment.NoProgress)).Result);

            // The application root must still exist for this call, but it must be empty, and the
            // version stays at the registered 0.0.0.0.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_deployment.Applications, Deployment.ApplicationId)));
            Assert.Equal("0.0.0.0", _deployment.Configuration.CurrentVersion);
        }

        [Fact]
        public void CommandLineTakesIdAndCertificateThenSwitches()
        {
            var plain = new CommandLineService(new[] { "App", "/certs/publisher.cer" });
            // Switches may come first and use either prefix or case, and they do not shift the
            // positional values.
            var switched = new CommandLineService(new[] { "-ignoreupdate", "App", "/certs/publisher.cer", "/Register" });

            Assert.Equal(("App", "/certs/publisher.cer", false, false), (plain.ApplicationId, plain.CertificatePath, plain.IgnoreUpdate, plain.Register));
            Assert.Equal(("App", "/certs/publisher.cer", true, true), (switched.ApplicationId, switched.CertificatePath, switched.IgnoreUpdate, switched.Register));
        }
    }
}
