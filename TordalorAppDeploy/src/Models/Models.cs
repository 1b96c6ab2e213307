/*
 * Holds the data types passed between the launcher's parts. The settings, the application
 * configuration and both manifests are plain settable classes that XmlSerializer reads and writes
 * as files. DeploymentContext gathers them for one run, together with the download directory and
 * the state used for rollback. DeploymentProgress and TaskResult carry progress reports and step
 * outcomes back to callers.
 */
using System.Collections.Generic;

namespace TordalorAppDeployModels
{
    /// <summary>The launcher's settings.</summary>
    public class AppDeployConfiguration
    {
        public string ApplicationsDirectory { get; set; }
        public string InstallationDirectory { get; set; }
        public string ServiceUrl { get; set; }
    }

    /// <summary>What is installed of one application.</summary>
    public class ApplicationConfiguration
    {
        public string ApplicationId { get; set; }
        /// <summary>
        /// The service parses this with System.Version, so it must be a version string such as
        /// 0.0.0.0. Version throws on null or on a malformed string.
        /// </summary>
        public string CurrentVersion { get; set; }
        public string RootDirectory { get; set; }
        /// <summary>
        /// Base64 of the certificate file's bytes, as the registration test checks.
        /// </summary>
        public string SigningCertificate { get; set; }
        public string EntryPoint { get; set; }
        public bool IsInstalledForAllUsers { get; set; }
    }

    /// <summary>The newest version that the deployment service offers.</summary>
    public class DeploymentManifest
    {
        public string Version { get; set; }
        /// <summary>
        /// Optional. When it is set, a current version below it makes the update required.
        /// </summary>
        public string MinimumVersion { get; set; }
        public string EntryPoint { get; set; }
        /// <summary>
        /// The tests publish every file both by id for the legacy service and by path under
        /// DeploymentUrl, so either setting installs the same files.
        /// </summary>
        public bool UseLegacyService { get; set; }
        public string DeploymentUrl { get; set; }
        /// <summary>
        /// This flag and UpdateRequired are not taken from the XML in effect, because
        /// GetDeploymentManifest overwrites both after deserialising.
        /// </summary>
        public bool UpdateAvailable { get; set; }
        public bool UpdateRequired { get; set; }
    }

    /// <summary>The files of the newest version.</summary>
    public class ApplicationManifest
    {
        /// <summary>
        /// Starts as an empty list, so a manifest without files still enumerates as empty instead
        /// of null.
        /// </summary>
        public List<ApplicationFile> Files { get; set; } = new List<ApplicationFile>();
    }

    public class ApplicationFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DestinationPath { get; set; }
        /// <summary>Base64 signature of the file by the publisher's certificate.</summary>
        public string Digest { get; set; }
    }

    public class DeploymentContext
    {
        public AppDeployConfiguration AppDeployConfiguration { get; set; }
        public ApplicationConfiguration ApplicationConfiguration { get; set; }
        public DeploymentManifest DeploymentManifest { get; set; }
        public ApplicationManifest ApplicationManifest { get; set; }
        public string DownloadDirectory { get; set; }
        /// <summary>The steps of the running update, undone in reverse order by a rollback.</summary>
        public object State { get; set; }
    }

    public class DeploymentProgress
    {
        public string Name { get; set; }
        public int Percentage { get; set; }
    }

    public class TaskResult<T>
    {
        public T Result { get; set; }
        /// <summary>
        /// The tests read this when Result is false, for example "Unable to locate entry point.".
        /// </summary>
        public string Error { get; set; }
    }
}
