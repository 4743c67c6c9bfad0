/*
 * Sets the TLS protocol and certificate check for ServicePointManager, process-wide.
 */
using NLog;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SecMsg.ClientLib.Utilities
{
    public static class SslHandler
    {
        private static bool _bSSLHandlerConfigured = false;
        public static void Configure()
        {
            // The flag makes later calls do nothing, so only the first call changes any settings.
            if (!_bSSLHandlerConfigured)
            {
                _bSSLHandlerConfigured = true;
                // Assignment replaces the whole protocol set, leaving TLS 1.2 as the only protocol
                // enabled.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
                {
                    // A server certificate is accepted only when the platform's checks report no
                    // errors.
                    return sslPolicyErrors == SslPolicyErrors.None;
                };
            }
        }
    }
}
