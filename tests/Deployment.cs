using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TordalorAppDeploy;
using TordalorAppDeployInterfaces;
using TordalorAppDeployModels;
using Unity;
using Xunit;

namespace AppDeploy.Tests
{
    /// <summary>
    /// A deployment folder that a test writes: the settings, the service's manifests and files
    /// (legacy by id and direct by path, each signed with the test publisher's key) and the
    /// applications directory.
    /// </summary>
    public sealed class Deployment : IDisposable
    {
        public const string ApplicationId = "App";
        /// <summary>
        /// The public half of publisher.pfx, whose private key signs the files in Publish. It is
        /// passed as the second command-line argument.
        /// </summary>
        public static readonly string Certificate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "publisher.cer");
        public static readonly EventHandler<DeploymentProgress> NoProgress = (s, e) => { };
        /// <summary>
        /// A new Guid for each fixture keeps tests from sharing folders.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public Deployment()
        {
            Directory.CreateDirectory(Root);
            Write(SettingsFile, new AppDeployConfiguration
            {
                ApplicationsDirectory = Applications,
                InstallationDirectory = Path.Combine(Root, "Install"),
                ServiceUrl = new Uri(Path.Combine(Root, "service")).AbsoluteUri,
            });
        }

        public string SettingsFile => Path.Combine(Root, "settings.xml");
        public string Applications => Path.Combine(Root, "Applications");
        public string Direct => Path.Combine(Root, "direct");

        public ApplicationConfiguration Configuration
        {
            // Each access reads or writes the XML file through a new repository, so it shows what
            // is on disk, not what a bus holds in memory.
            get => Configurations.GetConfiguration(ApplicationId);
            set => Configurations.UpdateConfiguration(value);
        }

        /// <summary>The program's own container (Bootstrapper) for this folder.</summary>
        public IUnityContainer CreateContainer(params string[] args)
        {
            // Root doubles as the log directory, so both log files land in the fixture and are
            // deleted with it. Views are discarded.
            var container = Bootstrapper.CreateContainer(args, SettingsFile, Root, view => { });
            // UpdateModule.Initialize makes this registration beside that of its WPF view, which Mono cannot load.
            container.RegisterType<IAppDeployService, TordalorAppDeployService.TordalorAppDeployService>();
            return container;
        }

        public IAppDeployBus CreateBus(params string[] args)
        {
            return CreateContainer(args).Resolve<IAppDeployBus>();
        }

        /// <summary>A bus for the registered application that has read its configuration and checked for an update.</summary>
        public async Task<IAppDeployBus> CheckedBus()
        {
            // The id and the certificate come first, as on the program's command line.
            var bus = CreateBus(ApplicationId, Certificate);
            bus.GetConfiguration();
            // Fails the test at once if the manifest cannot be fetched, so Publish must run before
            // this is called.
            Assert.True((await bus.CheckForUpdateAsync(NoProgress)).Result);
            return bus;
        }

        public void Register()
        {
            // Registers through a bus, as Main does for /Register, which writes the first
            // configuration with version 0.0.0.0.
            CreateBus(ApplicationId, Certificate).RegisterApplication();
        }

        /// <summary>Publishes a version whose files hold their own relative path.</summary>
        public void Publish(DeploymentManifest manifest, params (string path, string name)[] files)
        {
            // Replaces any DeploymentUrl the test set, pointing it at the direct folder.
            manifest.DeploymentUrl = new Uri(Direct).AbsoluteUri;
            var service = Path.Combine(Root, "service", ApplicationId);
            Write(Path.Combine(service, "DeploymentManifest.xml"), manifest);
            var applicationManifest = new ApplicationManifest();
            using (var key = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "publisher.pfx"), "").GetRSAPrivateKey())
            {
                foreach (var (path, name) in files)
                {
                    // ("data", "lib.dll") gives the bytes of "data/lib.dll", and an empty path
                    // gives "/app.exe".
                    var data = Encoding.UTF8.GetBytes($"{path}/{name}");
                    // Ids are the file's position in the list (0, 1, ...), so they are unique
                    // within one Publish.
                    var id = applicationManifest.Files.Count.ToString();
                    applicationManifest.Files.Add(new ApplicationFile { Id = id, Name = name, DestinationPath = path,
                        Digest = Convert.ToBase64String(key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) });
                    // The same bytes go to both the service and the direct folder, so legacy and
                    // direct downloads fetch identical files.
                    WriteBytes(Path.Combine(service, "files", id), data);
                    WriteBytes(Path.Combine(Direct, path, name), data);
                }
            }
            Write(Path.Combine(service, "ApplicationManifest.xml"), applicationManifest);
        }

        public void Dispose()
        {
            // The recursive delete also removes the logs, the configurations and the installs
            // written during the test.
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// A new repository for each use, so the settings file is read again every time.
        /// </summary>
        private AppConfigurationRepository Configurations => new AppConfigurationRepository(new AppDeployConfigurationRepository(SettingsFile));

        /// <summary>
        /// Creates the parent folder first, because the service, applications and direct folders do
        /// not exist until something is written into them.
        /// </summary>
        private static void Write<T>(string fileName, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (var stream = File.Create(fileName))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }

        private static void WriteBytes(string fileName, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllBytes(fileName, data);
        }
    }
}
