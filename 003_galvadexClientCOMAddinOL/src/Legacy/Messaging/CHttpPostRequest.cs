using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace galvadex.Client.COMAddin.OL.Legacy.Messaging
{
    /// <summary>
    /// Settings and helpers of the legacy HTTP requests: the proxy choice, the hook that decides
    /// on a certificate the system does not trust, certificate checks and HTML decoding.
    /// </summary>
    public static class CHttpPostRequest
    {
        /// <summary>
        /// Decides on a certificate the system does not trust, for the address being called:
        /// 0 accepts it, any other value refuses it.
        /// </summary>
        public delegate int CertificateApprovalHandler(string address, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);

        /// <summary>Whether legacy requests go through the system's proxy settings (Preferences.UserSystemProxySettings).</summary>
        public static bool useSystemProxy { get; set; }

        /// <summary>The handlers a legacy request asks about an untrusted certificate (COlState installs one).</summary>
        public static event CertificateApprovalHandler CertificateApprovalCallback;

        /// <summary>
        /// Classifies what is wrong with a server certificate: self-signed (a one-certificate chain
        /// whose root is not trusted), a host name that does not match, or a chain that is broken
        /// in another way (bad signature, revoked, expired, incomplete). True when nothing is
        /// wrong.
        /// </summary>
        public static bool ValidateCertificate(X509Chain chain, SslPolicyErrors sslPolicyErrors,
            out bool isSelfSigned, out bool isNameMismatch, out bool isRootOrAuthCorrupted)
        {
            isNameMismatch = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0;
            isSelfSigned = false;
            isRootOrAuthCorrupted = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0;

            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                var statuses = chain?.ChainStatus ?? new X509ChainStatus[0];
                var untrustedRoot = statuses.Any(s => s.Status == X509ChainStatusFlags.UntrustedRoot);
                var element = chain != null && chain.ChainElements.Count == 1 ? chain.ChainElements[0].Certificate : null;
                var selfSigned = untrustedRoot && element != null && element.Subject == element.Issuer;
                isSelfSigned = selfSigned;
                isRootOrAuthCorrupted |= statuses.Any(s => s.Status != X509ChainStatusFlags.NoError
                                                           && !(selfSigned && s.Status == X509ChainStatusFlags.UntrustedRoot));
            }
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>Turns HTML entities back into characters ("&amp;amp;" into "&amp;").</summary>
        public static string HtmlDecode(string sText)
        {
            return WebUtility.HtmlDecode(sText);
        }
    }
}
