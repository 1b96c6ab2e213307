/*
 * Fetches the service's manifests and files with WebClient, from URLs built by joining parts with
 * slashes. Any WebException becomes null, so a missing or unreachable resource reaches callers as
 * null rather than as an error. After deserialising the deployment manifest, it sets the available
 * and required flags by comparing versions with the installed one. The settings file is read again
 * on every call, so a changed ServiceUrl takes effect without a restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using TordalorAppDeployInterfaces;
using TordalorAppDeployModels;

namespace TordalorAppDeployService
{
    /// <summary>
    /// Client of the deployment service: plain GETs (http:// or file://) under the ServiceUrl setting,
    /// {ServiceUrl}/{appId}/DeploymentManifest.xml, ApplicationManifest.xml and files/{fileId}.
    /// </summary>
    public class TordalorAppDeployService : IAppDeployService
    {
        private IAppDeployConfigurationRepository _settings;

        public TordalorAppDeployService(IAppDeployConfigurationRepository settings)
        {
            _settings = settings;
        }

        public DeploymentManifest GetDeploymentManifest(string applicationId, string currentVersion)
        {
            var manifest = Get<DeploymentManifest>(applicationId, "DeploymentManifest.xml");
            if (manifest != null)
            {
                // Both strings must parse as System.Version, which throws on null or bad input.
                // "1.0" parses, but "v1" does not.
                var current = new Version(currentVersion);
                manifest.UpdateAvailable = new Version(manifest.Version) > current;
                manifest.UpdateRequired = !String.IsNullOrEmpty(manifest.MinimumVersion) && current < new Version(manifest.MinimumVersion);
            }
            return manifest;
        }

        public ApplicationManifest GetApplicationManifest(string applicationId)
        {
            return Get<ApplicationManifest>(applicationId, "ApplicationManifest.xml");
        }

        public byte[] GetFile(string applicationId, string fileId)
        {
            return Download(Url(_settings.GetConfiguration().ServiceUrl, applicationId, "files", fileId));
        }

        public byte[] GetFileDirectly(DeploymentManifest manifest, string destinationPath, string name)
        {
            return Download(Url(manifest.DeploymentUrl, destinationPath, name));
        }

        private T Get<T>(string applicationId, string fileName) where T : class
        {
            var data = Download(Url(_settings.GetConfiguration().ServiceUrl, applicationId, fileName));
            if (data == null)
                return null;
            using (var stream = new MemoryStream(data))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        private static byte[] Download(string url)
        {
            try
            {
                using (var client = new WebClient())
                    return client.DownloadData(url);
            }
            catch (WebException)
            {
                // Only WebException is turned into null. Other exception types still reach the
                // caller.
                return null;
            }
        }

        private static string Url(params string[] parts)
        {
            // Empty parts are dropped and slashes are trimmed from both ends of each part. For
            // example, "svc/", "App", "" and "files" give "svc/App/files", and an empty
            // DestinationPath simply disappears.
            return String.Join("/", parts.Where(p => !String.IsNullOrEmpty(p)).Select(p => p.Trim('/')));
        }
    }
}
