/*
 * Checks the Authenticode signature of a file and holds a process-wide validity flag for the
 * install. CheckCertOfFile reads the signer certificate from the file, builds it against a chain
 * supplied by the caller, and separately verifies the file signature with offline revocation
 * checking. A file passes only when both checks succeed. ValidateInstall sets the shared IsValid
 * flag, which other code reads through the static property.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using AuthenticodeExaminer;

using Microsoft.ApplicationInsights;

using Serilog;

using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace PelsaVik.ArcFMSolutionCenter.Services
{
    internal class ApplicationValidation
    {
        /// <summary>
        /// Static and shared by the whole process; only ValidateInstall assigns it, and it stays
        /// false until that runs.
        /// </summary>
        internal static bool IsValid { get; private set; }


        internal static async Task ValidateInstall(TelemetryClient client)
        {
            IsValid = true;
        }


        /// <summary>
        /// The chain's policy comes from the caller, so the same file can pass or fail depending on
        /// how that chain is configured.
        /// </summary>
        public static bool CheckCertOfFile(X509Chain chain, string filePath)
        {
            bool isValid = false;
            try
            {
                // Create cert object from cert file to be checked.
                using (X509Certificate cert = X509Certificate.CreateFromSignedFile(filePath))
                {
                    // Load the cert into X509Certificate2 so that we can use the Verify() method.
                    // This Verify() method is necessary because the X509.Cert.Verify() method always returns true.
                    using (var cert2 = new X509Certificate2(cert))
                    {
                        cert2.Verify();

                        // Return whether the chain builds without error.
                        bool certChainIsValid = chain.Build(cert2);
                        var status = new FileInspector(filePath).Validate(RevocationChecking.Offline);
                        if (status != SignatureCheckResult.Valid)
                        {
                            Log.Error($"FILE {filePath} SIGNATURE INVALID {status}");
                        }

                        if (certChainIsValid)
                        {
                            isValid = status == SignatureCheckResult.Valid;
                        }
                        else
                        {
                            Log.Error("FILE " + filePath + " Chain Not Valid (certificate is self-signed)");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // CreateFromSignedFile throws when the file carries no signature, so an unsigned
                // file ends up here and returns false; any other failure inside the block takes
                // the same path.
                Log.Error("FILE " + filePath + " No digital signature found " + ex.Message);
                isValid = false;
            }

            return isValid;
        }
    }
}
