// Stand-in for Microsoft.Web.Services.Security.X509.X509Certificate of WSE 1.0 (Web Services
// Enhancements), which no package registry serves. Only the members the project calls; the
// certificate work is done by System.Security.Cryptography.X509Certificates.X509Certificate2.
namespace Microsoft.Web.Services.Security.X509
{
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// An X.509 certificate with its RSA keys, key identifier and key usages.
    /// </summary>
    public class X509Certificate : System.Security.Cryptography.X509Certificates.X509Certificate
    {
        private const string SubjectKeyIdentifierOid = "2.5.29.14";

        private X509Certificate2 cert2;

        public X509Certificate(X509Certificate2 cert) : base(cert)
        {
            cert2 = cert;
        }

        public X509Certificate(byte[] rawData) : this(new X509Certificate2(rawData))
        {
        }

        /// <summary>
        /// The RSA public key of the certificate.
        /// </summary>
        public RSA PublicKey
        {
            get { return cert2.GetRSAPublicKey(); }
        }

        /// <summary>
        /// The RSA private key that goes with the certificate; null when the store holds none.
        /// </summary>
        public RSA Key
        {
            get { return cert2.HasPrivateKey ? cert2.GetRSAPrivateKey() : null; }
        }

        /// <summary>
        /// The subject key identifier extension; without one, the SHA-1 hash of the public key
        /// (RFC 5280, 4.2.1.2, method 1).
        /// </summary>
        public byte[] GetKeyIdentifier()
        {
            X509SubjectKeyIdentifierExtension ski = cert2.Extensions[SubjectKeyIdentifierOid] as X509SubjectKeyIdentifierExtension;
            if (ski != null)
            {
                return HexToBytes(ski.SubjectKeyIdentifier);
            }
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(cert2.PublicKey.EncodedKeyValue.RawData);
            }
        }

        /// <summary>
        /// True when the key usage allows key or data encipherment, or the certificate does not
        /// restrict its key usage.
        /// </summary>
        public bool SupportsDataEncryption
        {
            get { return HasUsage(X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment); }
        }

        /// <summary>
        /// True when the key usage allows signatures, or the certificate does not restrict its key
        /// usage.
        /// </summary>
        public bool SupportsDigitalSignature
        {
            get { return HasUsage(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation); }
        }

        private bool HasUsage(X509KeyUsageFlags flags)
        {
            foreach (X509Extension ext in cert2.Extensions)
            {
                X509KeyUsageExtension usage = ext as X509KeyUsageExtension;
                if (usage != null)
                {
                    return (usage.KeyUsages & flags) != 0;
                }
            }
            return true;
        }

        private static byte[] HexToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
