/*
 * Declares a validatable keystore identified by a QName. It answers whether a certificate or
 * public key is present, classifies aliases as certificate or key entries, and returns keys,
 * certificates, chains and private keys by alias or public key. Passwords and key configurations
 * can be registered per alias.
 */
using System;
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;
using BrileRix.Framework.Security;
using BrileRix.Framework.Security.Cert;

namespace BrileRix.Security.Util {
    public interface Keystore : Validatable {
        QName               GetQName                    ();
        bool                ContainsCert                (JPublicKey pubKey);
        bool                ContainsCert                (JX509Certificate cert);
        bool                IsCertificateEntry          (String alias);
        bool                IsKeyEntry                  (String alias);
        JKey                GetKey                      (String alias, String pwd);
        /// <summary>
        /// GetKey also has an overload taking only the alias, with no password argument.
        /// </summary>
        JKey                GetKey                      (String alias);
        void                RegisterKeyPassword         (String alias, String pwd);
        void                RegisterKeyConfiguration    (String alias, KeyConfig keyConf);
        IJMap               GetRegisteredKeyPasswords   ();
        JPrivateKey         GetPrivateKey               (JPublicKey pubKey);
        JX509Certificate    GetCertificate              (String alias);
        String              GetCertificateAlias         (JX509Certificate cert);
        JX509Certificate[]  GetCertificateChain         (String alias);
        /// <summary>
        /// The underlying keystore is returned as a plain Object, so callers must cast it to use
        /// it.
        /// </summary>
        Object              GetInternalKeystoreObject   ();
        XmlElement          GetConfigurationNode        ();
    }
}
