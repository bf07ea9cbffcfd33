using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Brirelor.Common.Abstractions;
using Shared.Interops;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// The check an update package must pass before it is installed.
    /// </summary>
    public static class UpdateHelper
    {
        /// <summary>
        /// True when the file carries a trusted Authenticode signature (WinVerifyTrust) and was
        /// signed by the program's publisher. Otherwise criticalResult gives the reason; hr is the
        /// result of WinVerifyTrust (S_OK when only the publisher differs).
        /// </summary>
        public static bool CheckForBrirelorSign(string path, ILogger logger, out string criticalResult, out HRESULT hr)
        {
            if (!AuthenticodeTools.WinVerifyTrust(path, out criticalResult, out hr))
            {
                logger?.LogError($"Package signature is not trusted: {path}, {criticalResult}");
                return false;
            }

            if (!IsSignedByPublisher(path, out criticalResult))
            {
                logger?.LogError($"Package is not signed by the publisher: {path}, {criticalResult}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The publisher check: the signing certificate's subject names the publisher the way the
        /// program's own signature does (CN="&lt;Product&gt; Technologies, Inc", see
        /// CertificateHelper.HasValidSignature). A file with no signature fails.
        /// </summary>
        internal static bool IsSignedByPublisher(string path, out string message)
        {
            try
            {
                var product = typeof(UpdateHelper).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
                var cert = X509Certificate.CreateFromSignedFile(path);
                if (cert.Subject.Contains($"CN=\"{product} Technologies, Inc\""))
                {
                    message = "";
                    return true;
                }

                message = "Unexpected publisher: " + cert.Subject;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return false;
        }
    }
}
