/*
 * Declares the contracts between the launcher's parts. The bus steps through reading the
 * configuration, checking, downloading, installing and rolling back. Each async step reports
 * progress through a callback and returns a TaskResult whose Error explains a false Result. The
 * other interfaces cover the deployment service, the two configuration stores, the two logs,
 * certificate checks and the parsed command line.
 */
using System;
using System.Threading.Tasks;
using TordalorAppDeployModels;

namespace TordalorAppDeployInterfaces
{
    public interface IAppDeployBus
    {
        ICommandLineService CommandLine { get; }
        /// <summary>
        /// Read ApplicationConfiguration after GetConfiguration and DeploymentManifest after
        /// CheckForUpdateAsync, as the tests do.
        /// </summary>
        DeploymentContext Context { get; }
        void GetConfiguration();
        /// <summary>
        /// A false Result carries Error text. For example, "Unable to download manifest." comes
        /// back when the service has no manifest.
        /// </summary>
        Task<TaskResult<bool>> CheckForUpdateAsync(EventHandler<DeploymentProgress> callback);
        Task<TaskResult<bool>> DownloadUpdateAsync(EventHandler<DeploymentProgress> callback);
        Task<TaskResult<bool>> InstallUpdateAsync(EventHandler<DeploymentProgress> callback);
        /// <summary>
        /// The tests expect this to succeed after a failed download or install, leaving the
        /// application root empty and the version unchanged.
        /// </summary>
        Task<TaskResult<bool>> RollbackUpdateAsync(EventHandler<DeploymentProgress> callback);
        void RegisterApplication();
        bool GetUACRequirement();
    }

    /// <summary>The deployment service: manifests and files; null for what cannot be fetched.</summary>
    public interface IAppDeployService
    {
        DeploymentManifest GetDeploymentManifest(string applicationId, string currentVersion);
        ApplicationManifest GetApplicationManifest(string applicationId);
        /// <summary>
        /// GetFile fetches by id from the service. GetFileDirectly fetches by path under the
        /// manifest's DeploymentUrl.
        /// </summary>
        byte[] GetFile(string applicationId, string fileId);
        byte[] GetFileDirectly(DeploymentManifest manifest, string destinationPath, string name);
    }

    public interface IAppConfigurationRepository
    {
        ApplicationConfiguration GetConfiguration(string applicationId);
        void UpdateConfiguration(ApplicationConfiguration configuration);
    }

    public interface IAppDeployConfigurationRepository
    {
        AppDeployConfiguration GetConfiguration();
    }

    public interface ILogService
    {
        void WriteEntry(string message);
    }

    public interface IInstallLogService
    {
        /// <param name="newLog">Starts the install log anew.</param>
        void WriteEntry(string message, bool newLog = false);
        void DisplayLog();
    }

    public interface ICertificateManager
    {
        void Open(string path);
        bool IsValidDigest(byte[] data, string digest);
    }

    public interface ICommandLineService
    {
        string ApplicationId { get; }
        string CertificatePath { get; }
        bool IgnoreUpdate { get; }
        bool Register { get; }
    }
}
