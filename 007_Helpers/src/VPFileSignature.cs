using System;
using System.IO;
using System.Security.Cryptography;

namespace Helpers
{
    /// <summary>
    /// Checks the RSA signature of a file (e.g. a plug-in library).
    /// Format: the signature lies in a sidecar file "&lt;file&gt;.sig" next to the file; it holds the
    /// raw RSA signature (PKCS#1 v1.5, SHA-256) over all bytes of the file.
    /// </summary>
    public static class VPFileSignature
    {
        /// <summary>
        /// Extension of the sidecar file that holds the signature.
        /// </summary>
        public const string SignatureFileExtension = ".sig";

        /// <summary>
        /// Verifies the signature of signedFile with the public key pubKey.
        /// Returns false when the check could not be done (file or signature missing);
        /// verified tells whether the signature matches.
        /// </summary>
        public static bool VerifySignedFile(string signedFile, RSAParameters pubKey, out bool verified)
        {
            verified = false;

            string signatureFile = signedFile + SignatureFileExtension;

            if (!File.Exists(signedFile) || !File.Exists(signatureFile))
            {
                return false;
            }

            byte[] fileData = File.ReadAllBytes(signedFile);
            byte[] signature = File.ReadAllBytes(signatureFile);

            using (RSA rsa = RSA.Create())
            {
                rsa.ImportParameters(pubKey);
                verified = rsa.VerifyData(fileData, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }

            return true;
        }
    }
}
