using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using TordalorAppDeployInterfaces;

namespace TordalorAppDeploy
{
    /// <summary>Checks files against the publisher's signing certificate.</summary>
    public class CertificateManager : ICertificateManager
    {
        private X509Certificate2 _certificate;

        public void Open(string path)
        {
            _certificate = new X509Certificate2(path);
        }

        /// <summary>True when digest is the base64 RSA SHA-256 signature of data by the certificate's key.</summary>
        public bool IsValidDigest(byte[] data, string digest)
        {
            using (var key = _certificate.GetRSAPublicKey())
                return key.VerifyData(data, Convert.FromBase64String(digest), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}
