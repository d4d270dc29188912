/*
 * Decides whether a server's TLS certificate is accepted and, when it is not, lets the user accept
 * it for that server. Validate runs as the certificate callback; on refusal it stores the
 * certificate and a prompt key. AskUser must come after it: it shows that prompt through the
 * showDialog event and saves an accepted thumbprint in the settings. Validate then lets that
 * thumbprint through on the next connection.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ObleTor.Clients.Windows.Util.Properties;
using ObleTor.Clients.Windows.Wrappers;

namespace ObleTor.Clients.Windows.Cli
{
    internal partial class CertificateValidator
    {
        /// <summary>
        /// These match the WPF MessageBoxButton, MessageBoxImage and MessageBoxResult values,
        /// because the showDialog event carries ints that SimpleClient casts to those enums.
        /// </summary>
        private const int MessageBoxButtonOKCancel = 1;
        private const int MessageBoxImageWarning = 48;
        private const int MessageBoxResultOK = 1;

        private X509Certificate2 pendingCertificate;
        private string pendingPrompt;

        public CertificateValidator(ServerConnection server)
        {
            this.server = server;
            valritraCaCertificate = LoadCertificateFromResources("ObleTor.Clients.Windows.CompanyCA.cer");
        }

        private string ServerKey
        {
            // Accepted certificates are stored per scheme, host and port; the path of the server
            // address plays no part.
            get { return server.Address.GetLeftPart(UriPartial.Authority); }
        }

        static bool NoChainErrorsExcept(X509Chain chain, X509ChainStatusFlags allowed)
        {
            // Each status's flags are masked by the allowed ones. A chain whose only status is
            // UntrustedRoot passes when UntrustedRoot is allowed, while one that also has
            // NotTimeValid fails. An empty status list passes.
            return chain.ChainStatus.All(s => (s.Status & ~allowed) == X509ChainStatusFlags.NoError);
        }

        /// <summary>
        /// A certificate passes with no chain errors, or when the company CA issued it, or when
        /// the user accepted this very certificate for this server before. Anything else is
        /// refused and kept for AskUser.
        /// </summary>
        public bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Cleared first, so an AskUser call after a passing check finds nothing pending and
            // never asks about an older certificate.
            pendingCertificate = null;
            if (errors == SslPolicyErrors.None && NoChainErrors(chain))
                return true;
            var certificate2 = new X509Certificate2(certificate);
            // Only plain chain errors get the CA retry; a name mismatch together with chain errors
            // goes straight to the stored answer. The CA joins only the extra store and not the
            // trusted roots, hence UntrustedRoot is tolerated, and revocation is not checked.
            if (errors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                chain.ChainPolicy.ExtraStore.Add(valritraCaCertificate);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(certificate2);
                if (NoChainErrorsExcept(chain, X509ChainStatusFlags.UntrustedRoot) && IsValritraIssuedCertificate(certificate, chain))
                    return true;
            }
            string accepted;
            var hasAccepted = server.Application.Settings.AcceptedCertificates.TryGetValue(ServerKey, out accepted);
            // A stored thumbprint for a different certificate does not pass; it only selects the
            // identity-changed prompt below.
            if (hasAccepted && accepted == certificate2.Thumbprint)
                return true;
            pendingCertificate = certificate2;
            // The order of the checks sets priority: a changed identity wins over a name mismatch,
            // which wins over an untrusted chain.
            if (hasAccepted)
                pendingPrompt = "trustManager_identity_changed";
            else if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
                pendingPrompt = "trustManager_identity_invalid";
            else if ((errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                pendingPrompt = "trustManager_identity_untrusted";
            else
                pendingPrompt = "trustManager_identity_cannot_verify";
            return false;
        }

        /// <summary>
        /// Puts the refused certificate to the user (OK/Cancel). An accepted one is remembered for
        /// this server. With nobody to ask, the answer is Cancel.
        /// </summary>
        public bool AskUser()
        {
            var certificate = pendingCertificate;
            if (certificate == null)
                return false;
            int answer = 0;
            // answer stays 0, which is not OK, unless the callback sets it while Raise runs. It is
            // read only after the subscription is disposed.
            using (var dialog = new DialogEventSubscription(result => answer = result))
            {
                server.Application.EventBus.Raise("showDialog", true,
                    PortableCore.ResourceManager.GetString(pendingPrompt + "_message"),
                    PortableCore.ResourceManager.GetString(pendingPrompt),
                    MessageBoxButtonOKCancel, MessageBoxImageWarning, dialog);
            }
            if (answer != MessageBoxResultOK)
                return false;
            // The thumbprint replaces any earlier one for this server and is written to disk at
            // once, so the next Validate for this certificate passes without asking.
            server.Application.Settings.AcceptedCertificates[ServerKey] = certificate.Thumbprint;
            server.Application.SaveSettings();
            return true;
        }
    }
}
