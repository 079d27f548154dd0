// Stand-in for Microsoft.Web.Services.Security.X509.X509CertificateStore of WSE 1.0 (Web Services
// Enhancements), which no package registry serves. Only the members the project calls; a system
// store is opened through System.Security.Cryptography.X509Certificates.X509Store (on Mono, the
// user's or the machine's Mono certificate store), a file store by importing the file.
namespace Microsoft.Web.Services.Security.X509
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// A named certificate store, opened read-only.
    /// </summary>
    public class X509CertificateStore
    {
        public enum StoreLocation
        {
            Unknown,
            CurrentService,
            CurrentUser,
            CurrentUserGroupPolicy,
            LocalMachine,
            LocalMachineEnterprise,
            LocalMachineGroupPolicy,
            Services,
            Users
        }

        public enum StoreProvider
        {
            Collection,
            File,
            Memory,
            System
        }

        private StoreProvider provider;
        private StoreLocation location;
        private string storeName;
        private X509CertificateCollection certificates;

        public X509CertificateStore(StoreProvider provider, StoreLocation location, string storeName)
        {
            this.provider = provider;
            this.location = location;
            this.storeName = storeName;
        }

        /// <summary>
        /// Loads the certificates. A memory or collection store starts empty. Returns false when
        /// the store cannot be opened; an unknown location throws ArgumentException.
        /// </summary>
        public bool OpenRead()
        {
            X509Certificate2Collection found;
            try
            {
                if (provider == StoreProvider.System)
                {
                    X509Store store = new X509Store(storeName, ToSystemLocation(location));
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    try
                    {
                        // A copy: the store empties its own collection when it is closed.
                        found = new X509Certificate2Collection(store.Certificates);
                    }
                    finally
                    {
                        store.Close();
                    }
                }
                else if (provider == StoreProvider.File)
                {
                    found = new X509Certificate2Collection();
                    found.Import(storeName);
                }
                else
                {
                    found = new X509Certificate2Collection();
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
            certificates = new X509CertificateCollection();
            foreach (X509Certificate2 cert in found)
            {
                certificates.Add(new X509Certificate(cert));
            }
            return true;
        }

        /// <summary>
        /// The certificates loaded by OpenRead; InvalidOperationException before it.
        /// </summary>
        public X509CertificateCollection Certificates
        {
            get
            {
                if (certificates == null)
                {
                    throw new InvalidOperationException("The certificate store " + storeName + " is not open");
                }
                return certificates;
            }
        }

        /// <summary>
        /// The certificates whose key identifier equals keyIdentifier.
        /// </summary>
        public X509CertificateCollection FindCertificateByKeyIdentifier(byte[] keyIdentifier)
        {
            X509CertificateCollection matches = new X509CertificateCollection();
            foreach (X509Certificate cert in Certificates)
            {
                byte[] id = cert.GetKeyIdentifier();
                if (Convert.ToBase64String(id) == Convert.ToBase64String(keyIdentifier))
                {
                    matches.Add(cert);
                }
            }
            return matches;
        }

        private static System.Security.Cryptography.X509Certificates.StoreLocation ToSystemLocation(StoreLocation location)
        {
            switch (location)
            {
                case StoreLocation.CurrentService:
                case StoreLocation.CurrentUser:
                case StoreLocation.CurrentUserGroupPolicy:
                case StoreLocation.Users:
                    return System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
                case StoreLocation.LocalMachine:
                case StoreLocation.LocalMachineEnterprise:
                case StoreLocation.LocalMachineGroupPolicy:
                case StoreLocation.Services:
                    return System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine;
                default:
                    throw new ArgumentException("Unknown certificate store location " + location);
            }
        }
    }
}
