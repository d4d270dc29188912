/*
 * Loads a CA certificate that is embedded as a manifest resource and checks whether a certificate
 * chain ends at that certificate. LoadCertificateFromResources reads the whole resource stream
 * into a byte array and builds an X509Certificate2 from those bytes. IsValritraIssuedCertificate
 * compares the chain's last element with the stored certificate. Disposing the validator disposes
 * the server connection it holds.
 */
using System;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using ObleTor.Clients.Windows.Wrappers;

namespace ObleTor.Clients.Windows.Cli
{
    internal partial class CertificateValidator : IDisposable
    {
        X509Certificate2 valritraCaCertificate;
        readonly ServerConnection server;

        private static X509Certificate2 LoadCertificateFromResources(string resourceName)
        {
            // GetManifestResourceStream returns null when no resource has this name, which the
            // check below turns into an exception.
            var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            if (resourceStream == null)
                throw new Exception("Unable to load certificate from assembly");

            using (var disposer = new Disposer(resourceStream))
            {
                var resourceKey = new byte[resourceStream.Length];
                // A single Read may return fewer bytes than requested, and a short read is treated
                // as an error rather than retried.
                if (resourceStream.Read(resourceKey, 0, resourceKey.Length) != resourceStream.Length)
                    throw new Exception("Read did not read all bytes");
                return new X509Certificate2(resourceKey);
            }
        }

        static bool NoChainErrors(X509Chain chain)
        {
            return NoChainErrorsExcept(chain, X509ChainStatusFlags.NoError);
        }

        bool IsValritraIssuedCertificate(X509Certificate certificate, X509Chain chain)
        {
            // Chain elements run from the end certificate towards the root, so the last element is
            // the topmost certificate found.
            var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
            return valritraCaCertificate.Equals(root);
        }

        public void NoOperation()
        {
        }

        protected virtual void Dispose(bool explicitCall)
        {
            if (explicitCall)
                ((IDisposable)server).Dispose();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
