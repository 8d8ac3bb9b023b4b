/*
 * Makes a throwaway root certificate and two code-signing certificates under it with openssl, then
 * signs copies of the installer with osslsigncode. verifyHPSignature must accept only the vendor
 * copy and reject a tampered one, an unsigned one and one from another signer. The root is added
 * to the current user's Root store for the checks and removed in finally, together with the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace HPSAInstallerUWP.Tests
{
    public class ValidationTests
    {
        // A test root, a vendor and another signer under it, and signed copies of the installer.
        private const string MakeSignedCopies = @"exec 2>&1; set -e
openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 2 -subj '/CN=HPSAInstallerUWP Test Root'
for signer in vendor:Velvito-Calmelix other:Other-Company; do
  openssl req -x509 -newkey rsa:2048 -nodes -CA ca.pem -CAkey ca.key -days 2 -keyout ${signer%%:*}.key -out ${signer%%:*}.pem -subj ""/O=${signer#*:}/CN=${signer#*:}"" -addext extendedKeyUsage=codeSigning
  osslsigncode sign -certs ${signer%%:*}.pem -key ${signer%%:*}.key -ac ca.pem -in unsigned.exe -out ${signer%%:*}.exe
done";

        [Fact]
        public void VerifyHPSignatureAcceptsOnlyAnIntactVendorSignatureFromATrustedRoot()
        {
            string folder = TestSupport.NewTempFolder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HPSAInstallerUWP.exe"), Path.Combine(folder, "unsigned.exe"));
            string output;
            // Quotes are escaped for bash -c, and the script's output becomes the assertion
            // message on failure. In the loop, "vendor:Velvito-Calmelix" splits into the file stem
            // vendor and the subject name Velvito-Calmelix.
            Assert.True(TestSupport.Run("bash", "-c \"" + MakeSignedCopies.Replace("\"", "\\\"") + "\"", folder, new Dictionary<string, string>(), out output) == 0, output);
            byte[] changed = File.ReadAllBytes(Path.Combine(folder, "vendor.exe"));
            // Flipping one byte at a quarter of the file's length keeps the signature block but
            // changes the signed content.
            changed[changed.Length / 4] ^= 0xFF;
            File.WriteAllBytes(Path.Combine(folder, "changed.exe"), changed);

            X509Certificate2 root = new X509Certificate2(Path.Combine(folder, "ca.pem"));
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(root);
            try
            {
                Assert.True(InstallUtils.verifyHPSignature(Path.Combine(folder, "vendor.exe")));
                Assert.False(InstallUtils.verifyHPSignature(Path.Combine(folder, "changed.exe")));
                Assert.False(InstallUtils.verifyHPSignature(Path.Combine(folder, "unsigned.exe")));
                // Chains to the same trusted root, but the subject lacks the vendor name.
                Assert.False(InstallUtils.verifyHPSignature(Path.Combine(folder, "other.exe")));
            }
            finally
            {
                // Removed even when an assertion fails, so the test root does not stay trusted.
                store.Remove(root);
                store.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
