/*
 * Reads the launcher's settings from an XML file, and reads and writes each application's
 * configuration as an XML file of its own. The settings file is opened again on every
 * GetConfiguration call. The application repository calls that each time it builds a path, so
 * ApplicationsDirectory is never cached. A missing file is not handled here: File.OpenRead throws
 * and the exception reaches the caller.
 */
using System.IO;
using System.Xml.Serialization;
using TordalorAppDeployInterfaces;
using TordalorAppDeployModels;

namespace TordalorAppDeploy
{
    /// <summary>The launcher's settings, read from an XML file.</summary>
    public class AppDeployConfigurationRepository : IAppDeployConfigurationRepository
    {
        private string _fileName;

        public AppDeployConfigurationRepository(string fileName)
        {
            _fileName = fileName;
        }

        public AppDeployConfiguration GetConfiguration()
        {
            using (var stream = File.OpenRead(_fileName))
                return (AppDeployConfiguration)new XmlSerializer(typeof(AppDeployConfiguration)).Deserialize(stream);
        }
    }

    /// <summary>
    /// One XML file per application, {ApplicationsDirectory}/{applicationId}.xml; an application that
    /// was never registered cannot be read.
    /// </summary>
    public class AppConfigurationRepository : IAppConfigurationRepository
    {
        /// <summary>
        /// Built once and shared by every instance of the repository.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ApplicationConfiguration));
        private IAppDeployConfigurationRepository _settings;

        public AppConfigurationRepository(IAppDeployConfigurationRepository settings)
        {
            _settings = settings;
        }

        public ApplicationConfiguration GetConfiguration(string applicationId)
        {
            using (var stream = File.OpenRead(GetFileName(applicationId)))
                return (ApplicationConfiguration)Serializer.Deserialize(stream);
        }

        public void UpdateConfiguration(ApplicationConfiguration configuration)
        {
            // The file is named after configuration.ApplicationId. For example, App under
            // ApplicationsDirectory D gives D/App.xml.
            var fileName = GetFileName(configuration.ApplicationId);
            // Creates the applications directory on the first write, so registering works when it
            // does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // File.Create truncates an existing file, so every update replaces the whole
            // configuration.
            using (var stream = File.Create(fileName))
                Serializer.Serialize(stream, configuration);
        }

        private string GetFileName(string applicationId)
        {
            return Path.Combine(_settings.GetConfiguration().ApplicationsDirectory, applicationId + ".xml");
        }
    }
}
