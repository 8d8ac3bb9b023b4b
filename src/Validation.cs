using Mono.Security.Authenticode;

namespace HPSAInstallerUWP
{
    /// <summary>
    /// Checks the Authenticode signature of files the installer runs
    /// </summary>
    class Validation
    {
        // Summary:
        //     True only when the file's signature is intact, chains to a trusted root and was
        //     made by the vendor
        internal static bool VerifyHPSignature(string filePath)
        {
            AuthenticodeDeformatter deformatter = new AuthenticodeDeformatter(filePath);
            // IsTrusted() checks the chain; Reason stays 0 only when the hash and signature hold too.
            if (!deformatter.IsTrusted() || deformatter.Reason != 0)
            {
                Program.LogMessage("VerifyHPSignature: " + filePath + " is not trusted, reason: " + deformatter.Reason);
                return false;
            }
            string subject = deformatter.SigningCertificate.SubjectName.ToLowerInvariant();
            Program.LogMessage("VerifyHPSignature: " + filePath + " is signed by " + subject);
            return subject.IndexOf("ixvevo") > -1 || subject.IndexOf("velvito-calmelix") > -1;
        }
    }
}
