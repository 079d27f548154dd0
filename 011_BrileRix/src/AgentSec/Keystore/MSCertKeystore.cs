/*
 * Exposes a Windows certificate store, chosen by the name, provider and location attributes of its
 * configuration element, as a keystore whose entries are named by the aliases the base class
 * lists. Validate opens the store read-only, fills the certificates and keys tables from it, and
 * records when the load finished. Every public lookup first goes through RefreshCheck, which
 * answers nothing until a load has succeeded and reloads once the shelf life has run out.
 * Certificates that match no alias are kept as well, under their Base64 key identifier.
 * DispatchMessage turns list queries into XML from the loaded tables, while the static
 * ProcessMessageQuery opens a store that the query itself describes.
 */
namespace BrileRix.AgentSec.Keystore {
    using BrileRix = global::BrileRix;
    public class MSCertKeystore : KeystoreBase {
        /// <summary>
        /// Attribute names read from the configuration element by ReadAttrs and from the query
        /// element by ProcessMessageQuery.
        /// </summary>
        private const string PROVIDER_ATTR = "provider";
        private const string LOCATION_ATTR = "location";
        private const string NAME_ATTR = "name";
        /// <summary>
        /// The attribute is named shelfLife, and its value is a count of seconds between reloads.
        /// </summary>
        private const string REFRESH_ATTR = "shelfLife";
        /// <summary>
        /// Accepted provider values, which ConfigStringToStoreProvider compares against exactly,
        /// case included.
        /// </summary>
        public const string PROVIDER_COLLECTION = "Collection";
        public const string PROVIDER_FILE = "File";
        public const string PROVIDER_MEMORY = "Memory";
        public const string PROVIDER_SYSTEM = "System";
        /// <summary>
        /// Accepted location values, matched exactly by ConfigStringToStoreLocation; this one has
        /// the same text as PROVIDER_COLLECTION and maps to the CurrentService location.
        /// </summary>
        public const string LOCATION_CURRENT_SERVICE = "Collection";
        public const string LOCATION_CURRENT_USER = "CurrentUser";
        public const string LOCATION_CURRENT_USER_GROUP_POLICY = "CurrentUserGroupPolicy";
        public const string LOCATION_LOCAL_MACHINE = "LocalMachine";
        public const string LOCATION_LOCAL_MACHINE_ENTERPRISE = "LocalMachineEnterprise";
        public const string LOCATION_LOCAL_MACHINE_GROUP_POLICY = "LocalMachineGroupPolicy";
        public const string LOCATION_SERVICES = "Services";
        public const string LOCATION_UNKOWN = "Unkown";
        public const string LOCATION_USERS = "Users";
        /// <summary>
        /// Accepted name values, which ConfigStringToStoreName turns into Windows system store
        /// names, with UnTrustedStore becoming Disallowed.
        /// </summary>
        public const string NAME_CA_STORE = "CAStore";
        public const string NAME_MY_STORE = "MyStore";
        public const string NAME_ROOT_STORE = "RootStore";
        public const string NAME_TRUST_STORE = "TrustStore";
        public const string NAME_UNTRUSTED_STORE = "UnTrustedStore";
        private static readonly string CLASS_NAME = "com.brilerix.agent.keystore" + ".MSKeyKeystore";
        private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(MSCertKeystore.CLASS_NAME);
        private static BrileRix.Util.Text.TextManager Errors = BrileRix.AgentSec.Keystore.Package.Errors;
        /// <summary>
        /// Raw attribute strings as given in configuration. They are checked against the accepted
        /// values only when a store is opened, so a bad value surfaces at Validate and not at
        /// construction.
        /// </summary>
        private string certStoreName;
        private string certStoreLocation;
        private string certStoreProvider;
        /// <summary>
        /// Seconds between reloads. It starts at DEFAULT_REFRESH_INTERVAL and is replaced only by a
        /// shelfLife attribute that parses.
        /// </summary>
        private long _keystoreShelfLife;
        /// <summary>
        /// Time of the last successful load, set at the end of Validate; RealRefreshCheck measures
        /// the shelf life from it.
        /// </summary>
        private long _lastRefreshMillis;
        /// <summary>
        /// The keystore's own configuration element, returned by GetConfigurationNode, while the
        /// base class is given its parent instead.
        /// </summary>
        private System.Xml.XmlElement MsElem;
        /// <summary>
        /// Chains to the full constructor with no encryptor.
        /// </summary>
        public MSCertKeystore(BrileRix.Xmlaccess.Xml.QName qname, System.Xml.XmlElement elem)            : this(qname, elem, null) {
        }
        /// <summary>
        /// Store handle from the latest Validate, replaced on each reload.
        /// </summary>
        private Microsoft.Web.Services.Security.X509.X509CertificateStore certificateStore = null;
        /// <summary>
        /// Maps each alias that found a certificate, and the Base64 key identifier of each other
        /// store certificate, to a JX509Certificate. It stays null until the first Validate builds
        /// it.
        /// </summary>
        private System.Collections.Hashtable certificates = null;
        /// <summary>
        /// Maps aliases to the private keys taken from their certificates; only alias entries are
        /// ever added here.
        /// </summary>
        private System.Collections.Hashtable keys = null;
        /// <summary>
        /// The base class is built from the parent of elem, while the store attributes come from
        /// elem itself. _AP_Init must run before ReadAttrs so that the default shelf life is
        /// already in place.
        /// </summary>
        public MSCertKeystore(BrileRix.Xmlaccess.Xml.QName qname, System.Xml.XmlElement elem, BrileRix.Util.Security.Encryptor encr)            : base(qname, (System.Xml.XmlElement) elem.ParentNode) {
            this._AP_Init();
            this.MsElem = elem;
            this.ReadAttrs(elem);
            // The dump is built only when FINEST logging is on.
            if (MSCertKeystore.Logger.IsLoggable(BrileRix.Logging.Level.FINEST)) {
                System.Text.StringBuilder buf = new System.Text.StringBuilder();
                BrileRix.Framework.Lang.StringBufferSupport.SetLength(buf, 0);
                buf.Append("===========================================================").Append(KeystoreBase.NL);
                buf.Append("MSCertKeystore:").Append(KeystoreBase.NL);
                buf.Append("    full name = '").Append(this.GetQName().GetFullname()).Append("'").Append(KeystoreBase.NL);
                buf.Append("    orig name = '").Append(this.GetQName().GetOriginalName()).Append("'").Append(KeystoreBase.NL);
                buf.Append("    name      = '").Append(this.GetName()).Append("'").Append(KeystoreBase.NL);
                buf.Append("    provider  = '").Append(this.GetProvider()).Append("'").Append(KeystoreBase.NL);
                buf.Append("    location  = '").Append(this.GetLocation()).Append("'").Append(KeystoreBase.NL);
                MSCertKeystore.Logger.Log(BrileRix.Logging.Level.FINEST, buf.ToString());
            }
        }
        public virtual string GetName() {
            return this.certStoreName;
        }
        public virtual string GetLocation() {
            return this.certStoreLocation;
        }
        public virtual string GetProvider() {
            return this.certStoreProvider;
        }
        private void ReadAttrs(System.Xml.XmlElement elem) {
            this.certStoreName = KeystoreBase.IfNullEmpty(elem.GetAttribute(MSCertKeystore.NAME_ATTR));
            this.certStoreProvider = KeystoreBase.IfNullEmpty(elem.GetAttribute(MSCertKeystore.PROVIDER_ATTR));
            this.certStoreLocation = KeystoreBase.IfNullEmpty(elem.GetAttribute(MSCertKeystore.LOCATION_ATTR));
            string shelfLifeStr = KeystoreBase.IfNullEmpty(elem.GetAttribute(MSCertKeystore.REFRESH_ATTR));
            // If parsing throws, for example on a non-numeric value, the exception is ignored and
            // the shelf life keeps the default set by _AP_Init.
            try {
                this._keystoreShelfLife = global::BrileRix.Framework.Lang.JInteger.ParseInt(shelfLifeStr);
            } catch (System.Exception) {
            }
        }
        public override System.Xml.XmlElement GetConfigurationNode() {
            return this.MsElem;
        }
        /// <summary>
        /// Leaves out an empty name, provider or location, always adds the shelf life, and logs the
        /// description at CONFIG on every call as well as returning it. For example, name MyStore
        /// with a 300-second shelf life and an empty provider and location gives "name=MyStore
        /// shelfLife=300secs" after the qualified name.
        /// </summary>
        public override string ToString() {
            System.Text.StringBuilder buf = new System.Text.StringBuilder("ksName=");
            BrileRix.Framework.Lang.StringBufferSupport.Append(buf, this.GetQName());
            if (!"".Equals(this.certStoreName)) {
                buf.Append(" ").Append("name=").Append(this.certStoreName);
            }
            if (!"".Equals(this.certStoreProvider)) {
                buf.Append(" ").Append("provider=").Append(this.certStoreProvider);
            }
            if (!"".Equals(this.certStoreLocation)) {
                buf.Append(" ").Append("loc=").Append(this.certStoreLocation);
            }
            buf.Append(" ").Append("shelfLife=").Append(this._keystoreShelfLife).Append("secs");
            MSCertKeystore.Logger.Log(BrileRix.Logging.Level.CONFIG, MSCertKeystore.Errors.GetText("new-keystore", "MS KeyStore", buf));
            System.Text.StringBuilder str = new System.Text.StringBuilder();
            str.Append("(Java KeyStore: ").Append(buf).Append(")");
            return (str.ToString());
        }
        /// <summary>
        /// Gate for every public lookup: it returns false without loading until a Validate has
        /// completed, and otherwise reloads the store if the shelf life has run out. Validate sets
        /// IsValid false before opening the store, so a reload that throws leaves it false. Later
        /// lookups then answer false or null without trying again, because Validate() without force
        /// returns early once HasBeenValidated is set.
        /// </summary>
        private bool RefreshCheck() {
            lock (this) {
                if (!this.IsValid) {
                    return false;
                }
                this.RealRefreshCheck();
                return true;
            }
        }
        /// <summary>
        /// Reloads the store once the shelf life (in seconds) has passed since the last load.
        /// </summary>
        private void RealRefreshCheck() {
            // This lock is entered again by the same thread that already holds it in RefreshCheck,
            // which a Monitor allows.
            lock (this) {
                // For example, a shelf life of 300 reloads once the time since _lastRefreshMillis
                // reaches 300 × MILLIS_PER_SECOND milliseconds. The reload is forced, because
                // Validate() alone would return early.
                if (BrileRix.Framework.Lang.JSystem.CurrentTimeMillis() - this._lastRefreshMillis >= this._keystoreShelfLife * KeystoreBase.MILLIS_PER_SECOND) {
                    this.Validate(true);
                }
            }
        }
        /// <summary>
        /// True when some stored certificate, aliased or not, carries an equal public key.
        /// </summary>
        public override bool ContainsCert(BrileRix.Framework.Security.JPublicKey pubKey) {
            if (!this.RefreshCheck()) {
                return false;
            }
            return (this.GetCertificate(pubKey) != null);
        }
        /// <summary>
        /// True when an equal certificate is stored under any key, whether an alias or a Base64
        /// identifier.
        /// </summary>
        public override bool ContainsCert(BrileRix.Framework.Security.Cert.JX509Certificate cert) {
            if (!this.RefreshCheck()) {
                return false;
            }
            return (this.GetCertificateAlias(cert) != null);
        }
        /// <summary>
        /// True only for an alias that has a certificate but no private key. The keys table returns
        /// null for an absent alias, so an alias with neither still reaches the certificate check
        /// and answers false.
        /// </summary>
        public override bool IsCertificateEntry(string alias) {
            bool isValid = this.RefreshCheck();
            if (!isValid) {
                return false;
            }
            isValid = this.keys [alias] == null;
            if (!isValid) {
                return false;
            }
            return this.certificates.ContainsKey(alias);
        }
        /// <summary>
        /// GetKey runs the refresh check a second time.
        /// </summary>
        public override bool IsKeyEntry(string alias) {
            if (!this.RefreshCheck()) {
                return false;
            }
            return (this.GetKey(alias, null) != null);
        }
        /// <summary>
        /// Looks the alias up in keys only, giving null when the alias has no key or is unknown.
        /// </summary>
        public override BrileRix.Framework.Security.JKey GetKey(string alias, string pwd) {
            if (!this.RefreshCheck()) {
                return null;
            }
            return (BrileRix.Framework.Security.JKey) this.keys [alias];
        }
        /// <summary>
        /// The alias may also be a Base64 key identifier, which is how certificates that no alias
        /// matched are stored.
        /// </summary>
        public override BrileRix.Framework.Security.Cert.JX509Certificate GetCertificate(string alias) {
            if (!this.RefreshCheck()) {
                return null;
            }
            return (BrileRix.Framework.Security.Cert.JX509Certificate) this.certificates [alias];
        }
        /// <summary>
        /// A linear scan with no refresh check of its own. Validate calls it while the table holds
        /// only alias entries. It returns the first match in Hashtable order, which is unspecified.
        /// </summary>
        private BrileRix.Framework.Security.Cert.JX509Certificate GetCertificate(BrileRix.Framework.Security.JPublicKey pubKey) {
            if (pubKey == null) return null;
            System.Collections.IDictionaryEnumerator iter = this.certificates.GetEnumerator();
            while (iter.MoveNext()) {
                BrileRix.Framework.Security.Cert.JX509Certificate cert = (BrileRix.Framework.Security.Cert.JX509Certificate) iter.Value;
                if (((BrileRix.Framework.Security.Cert.JCertificate) cert).GetPublicKey().Equals(pubKey)) return cert;
            }
            return null;
        }
        /// <summary>
        /// Returns the key of the first equal entry in Hashtable order; for a certificate that no
        /// alias matched, that key is its Base64 key identifier.
        /// </summary>
        public override string GetCertificateAlias(BrileRix.Framework.Security.Cert.JX509Certificate cert) {
            if (!this.RefreshCheck()) {
                return null;
            }
            if (cert == null) return null;
            System.Collections.IDictionaryEnumerator iter = this.certificates.GetEnumerator();
            while (iter.MoveNext()) {
                if (iter.Value.Equals(cert)) return (string) iter.Key;
            }
            return null;
        }
        public override BrileRix.Framework.Security.Cert.JX509Certificate[] GetCertificateChain(string alias) {
            if (!this.RefreshCheck()) {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Finds the certificate by public key, then its table key, then the private key stored
        /// under that key. A certificate stored under its Base64 identifier has no entry in keys,
        /// so the answer for it is null.
        /// </summary>
        public override BrileRix.Framework.Security.JPrivateKey GetPrivateKey(BrileRix.Framework.Security.JPublicKey pubKey) {
            BrileRix.Framework.Security.Cert.JX509Certificate cert = this.GetCertificate(pubKey);
            if (cert != null) {
                string k = this.GetCertificateAlias(cert);
                if (k != null) {
                    return (BrileRix.Framework.Security.JPrivateKey) this.keys [k];
                }
            }
            return null;
        }
        /// <summary>
        /// Matching is exact and case-sensitive. Any other string throws ArgumentException, which
        /// OpenCertificateStore turns into a KeystoreConfigException.
        /// </summary>
        private static Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation ConfigStringToStoreLocation(string location) {
            if (location.Equals(MSCertKeystore.LOCATION_CURRENT_SERVICE)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.CurrentService;
            if (location.Equals(MSCertKeystore.LOCATION_CURRENT_USER)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.CurrentUser;
            if (location.Equals(MSCertKeystore.LOCATION_CURRENT_USER_GROUP_POLICY)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.CurrentUserGroupPolicy;
            if (location.Equals(MSCertKeystore.LOCATION_LOCAL_MACHINE)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.LocalMachine;
            if (location.Equals(MSCertKeystore.LOCATION_LOCAL_MACHINE_ENTERPRISE)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.LocalMachineEnterprise;
            if (location.Equals(MSCertKeystore.LOCATION_LOCAL_MACHINE_GROUP_POLICY)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.LocalMachineGroupPolicy;
            if (location.Equals(MSCertKeystore.LOCATION_SERVICES)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.Services;
            if (location.Equals(MSCertKeystore.LOCATION_UNKOWN)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.Unknown;
            if (location.Equals(MSCertKeystore.LOCATION_USERS)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation.Users;
            throw new System.ArgumentException("Unknown X509CertificateStore location type " + location);
        }
        private static Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreProvider ConfigStringToStoreProvider(string provider) {
            if (provider.Equals(MSCertKeystore.PROVIDER_COLLECTION)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreProvider.Collection;
            if (provider.Equals(MSCertKeystore.PROVIDER_FILE)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreProvider.File;
            if (provider.Equals(MSCertKeystore.PROVIDER_MEMORY)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreProvider.Memory;
            if (provider.Equals(MSCertKeystore.PROVIDER_SYSTEM)) return Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreProvider.System;
            throw new System.ArgumentException("Unknown X509CertificateStore provider type " + provider);
        }
        /// <summary>
        /// Returns the Windows system store name for each accepted value.
        /// </summary>
        private static string ConfigStringToStoreName(string name) {
            if (name.Equals(MSCertKeystore.NAME_CA_STORE)) return "CA";
            if (name.Equals(MSCertKeystore.NAME_MY_STORE)) return "My";
            if (name.Equals(MSCertKeystore.NAME_ROOT_STORE)) return "Root";
            if (name.Equals(MSCertKeystore.NAME_TRUST_STORE)) return "Trust";
            if (name.Equals(MSCertKeystore.NAME_UNTRUSTED_STORE)) return "Disallowed";
            throw new System.ArgumentException("Unknown X509CertificateStore name value " + name);
        }
        /// <summary>
        /// Reads the alias's unique id from its key configuration and decodes it from Base64. It
        /// returns null when the alias has no configuration or no id, and Validate then skips that
        /// alias. Bad Base64 is logged and rethrown as KeystoreRuntimeException, which aborts the
        /// whole Validate.
        /// </summary>
        private byte[] GetUniqueId(string alias) {
            BrileRix.Security.Util.KeyConfig keyConfig = this.GetKeyConfiguration(alias);
            if (keyConfig != null) {
                string id = keyConfig.GetUniqueId();
                if (id != null) {
                    try {
                        return System.Convert.FromBase64String(id);
                    } catch (System.Exception ex) {
                        string str = MSCertKeystore.Errors.GetText("invalid-uid", id, ex.Message);
                        MSCertKeystore.Logger.Log(BrileRix.Logging.Level.WARNING, str);
                        throw new BrileRix.Util.KeystoreRuntimeException(str);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Loads only the first time; later calls return at once, and reloads come from
        /// RealRefreshCheck with force.
        /// </summary>
        public override void Validate() {
            this.Validate(false);
        }
        /// <summary>
        /// Rebuilds both tables from scratch, so entries that are gone from the store disappear
        /// after a reload. Lookups see IsValid false while the load runs.
        /// </summary>
        public void Validate(bool force) {
            if (this.HasBeenValidated && !force) {
                return;
            }
            // HasBeenValidated is set before anything can throw, so Validate() does not retry a
            // failed load.
            this.HasBeenValidated = true;
            this.IsValid = false;
            // Throws KeystoreConfigException on a bad attribute or a store that will not open,
            // leaving IsValid false.
            this.certificateStore = MSCertKeystore.OpenCertificateStore(this.certStoreLocation, this.certStoreProvider, this.certStoreName);
            // The full collection is taken once here and walked in the second pass below.
            Microsoft.Web.Services.Security.X509.X509CertificateCollection certs = this.certificateStore.Certificates;
            this.certificates = new System.Collections.Hashtable();
            this.keys = new System.Collections.Hashtable();
            BrileRix.Framework.Util.IJIterator aliases = this.GetAliases();
            while (aliases.HasNext()) {
                string alias = (string) aliases.Next();
                byte[] uniqueId = this.GetUniqueId(alias);
                if (uniqueId != null) {
                    Microsoft.Web.Services.Security.X509.X509CertificateCollection certCollection;
                    string str;
                    // Of several matches (a certificate renewed for the same key), the first one
                    // that has the private key is stored as the alias's certificate, with that key
                    // below; zero or several matches are logged.
                    certCollection = this.certificateStore.FindCertificateByKeyIdentifier(uniqueId);
                    // Example: three matches whose keys are null, present and present give found =
                    // 1. If none has a key, found ends at the last index, and with no matches it
                    // stays 0.
                    int found = 0;
                    while (found < certCollection.Count - 1 && certCollection [found].Key == null) {
                        found++;
                    }
                    if (certCollection.Count > 0) {
                        this.certificates.Add(alias, new BrileRix.Framework.Security.Cert.JX509Certificate(certCollection [found]));
                    }
                    if (certCollection.Count > 1) {
                        str = MSCertKeystore.Errors.GetText("duplicate-cert-for-alias", alias, System.Convert.ToString(certCollection.Count));
                        MSCertKeystore.Logger.Log(BrileRix.Logging.Level.WARNING, str);
                    } else if (certCollection.Count == 0) {
                        str = MSCertKeystore.Errors.GetText("no-cert-for-alias", alias);
                        MSCertKeystore.Logger.Log(BrileRix.Logging.Level.WARNING, str);
                    }
                    // Still reached after zero matches, where indexing [0] throws and is logged at
                    // FINEST. Non-RSA keys also fail the cast and are logged the same way.
                    try {
                        this.keys.Add(alias, new BrileRix.Framework.Security.JPrivateKey((System.Security.Cryptography.RSA) certCollection [found].Key));
                    } catch (System.Exception ex) {
                        string trace = MSCertKeystore.Errors.GetText("cannot-access-ms-key", alias, ex.Message);
                        MSCertKeystore.Logger.Log(BrileRix.Logging.Level.FINEST, trace);
                    }
                }
            }
            // Second pass: store certificates not yet held under an alias are collected, once per
            // Base64 key identifier.
            System.Collections.Hashtable others = new System.Collections.Hashtable();
            foreach (Microsoft.Web.Services.Security.X509.X509Certificate cert in certs) {
                byte[] key = cert.GetKeyIdentifier();
                string id = System.Convert.ToBase64String(key, 0, key.Length);
                if (!others.Contains(id)) {
                    BrileRix.Framework.Security.Cert.JX509Certificate javaCert = new BrileRix.Framework.Security.Cert.JX509Certificate(cert);
                    // Checked against the table as it stands, which at this point holds only the
                    // alias entries added above.
                    if (this.GetCertificate(javaCert.GetPublicKey()) == null) {
                        others.Add(id, javaCert);
                    }
                }
            }
            System.Collections.IDictionaryEnumerator e = others.GetEnumerator();
            while (e.MoveNext()) {
                // Each is added under its identifier string, the same text WriteCertificate
                // reports as ap:identifier.
                this.certificates.Add(e.Key, e.Value);
            }
            // The shelf life is measured from the end of a successful load.
            this._lastRefreshMillis = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
            this.IsValid = true;
        }
        /// <summary>
        /// Translates the three attribute strings and opens the store read-only. An
        /// ArgumentException from an unaccepted value and an InvalidOperationException from the
        /// store are logged at SEVERE and become KeystoreConfigException. The
        /// KeystoreConfigException thrown when OpenRead returns false is caught by neither clause
        /// and leaves unchanged.
        /// </summary>
        private static Microsoft.Web.Services.Security.X509.X509CertificateStore OpenCertificateStore(string location, string provider, string name) {
            string msg;
            try {
                Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreLocation sloc = MSCertKeystore.ConfigStringToStoreLocation(location);
                Microsoft.Web.Services.Security.X509.X509CertificateStore.StoreProvider sprov = MSCertKeystore.ConfigStringToStoreProvider(provider);
                string sname = MSCertKeystore.ConfigStringToStoreName(name);
                Microsoft.Web.Services.Security.X509.X509CertificateStore store = new Microsoft.Web.Services.Security.X509.X509CertificateStore(sprov, sloc, sname);
                bool ok = store.OpenRead();
                if (ok) {
                    MSCertKeystore.Logger.Log(BrileRix.Logging.Level.INFO, "Certificate store (" + provider + "," + location + "," + name + ") has been opened successfully");
                    return store;
                } else {
                    msg = "The Open() certificate store operation returned that the store has not been opened";
                    MSCertKeystore.Logger.Log(BrileRix.Logging.Level.SEVERE, msg);
                    throw new BrileRix.Util.KeystoreConfigException(msg);
                }
            } catch (System.ArgumentException ex) {
                msg = "The X509CertificateStore validation failed because of an invalid parameter: " + ex.Message;
                MSCertKeystore.Logger.Log(BrileRix.Logging.Level.SEVERE, msg);
                throw new BrileRix.Util.KeystoreConfigException(msg, ex);
            } catch (System.InvalidOperationException ex) {
                msg = "Failed to open the certificate store: " + ex.Message;
                MSCertKeystore.Logger.Log(BrileRix.Logging.Level.SEVERE, msg);
                throw new BrileRix.Util.KeystoreConfigException(msg, ex);
            }
        }
        /// <summary>
        /// Answers a list-certificate-names or list-key-names query with this keystore's own
        /// certificates, or those of its certificates that have a key.
        /// </summary>
        public override string DispatchMessage(System.Xml.XmlNode n) {
            System.Xml.XmlNode param;
            // keysOnly is true when the query has no list-certificate-names child, so when both
            // children are present, certificate names win.
            bool keysOnly = (param = BrileRix.AgentNS.XMLUtil.GetChild(n, "http://namespace.brilerix.com/amf", KeystoreBase.LIST_CERTIFICATE_NAMES)) == null;
            // Returns null when neither query child is present or the keystore has had no
            // successful load.
            if ((param != null || BrileRix.AgentNS.XMLUtil.GetChild(n, "http://namespace.brilerix.com/amf", KeystoreBase.LIST_KEY_NAMES) != null) && this.RefreshCheck()) {
                BrileRix.Xmlaccess.Xml.XMLCreator xml = new BrileRix.Xmlaccess.Xml.XMLCreator(false);
                int lvl = xml.BeginElement(keysOnly ? "ap:KeyNames" : "ap:CertificateNames");
                foreach (System.Collections.DictionaryEntry e in this.certificates) {
                    // A key-names query writes only entries that have a private key, which can
                    // only be alias entries; a certificate-names query also includes the
                    // Base64-keyed entries.
                    if (!keysOnly || this.keys [e.Key] != null) {
                        WriteCertificate(xml, ((BrileRix.Framework.Security.Cert.JX509Certificate) e.Value).Certificate);
                    }
                }
                xml.EndElement(lvl);
                return xml.GetBuffer().ToString();
            }
            return null;
        }
        /// <summary>
        /// Handles a list-certificate-names or list-key-names query without needing a configured
        /// keystore: the store is opened from the attributes of the query element. Returns null
        /// when the query elements are absent.
        /// </summary>
        public static string ProcessMessageQuery(System.Xml.XmlNode n) {
            System.Xml.XmlNode child;
            System.Xml.XmlNode param;
            // keysOnly works as in DispatchMessage, and param ends up holding whichever query
            // child was found, checking certificate names first.
            bool keysOnly = (param = BrileRix.AgentNS.XMLUtil.GetChild(n, "http://namespace.brilerix.com/amf", KeystoreBase.LIST_CERTIFICATE_NAMES)) == null;
            if (param != null || (param = BrileRix.AgentNS.XMLUtil.GetChild(n, "http://namespace.brilerix.com/amf", KeystoreBase.LIST_KEY_NAMES)) != null) {
                // The store description must be a MSCERT_KEYSTORE_TAG child of that query element;
                // without it the answer is null.
                if ((child = BrileRix.AgentNS.XMLUtil.GetChild(param, "http://namespace.brilerix.com/amf", BrileRix.AgentSec.Keystore.MSCertKeystore.MSCERT_KEYSTORE_TAG)) != null) {
                    if (child != null) {
                        System.Xml.XmlElement kparam = (System.Xml.XmlElement) child;
                        // Attributes are read as ReadAttrs reads them, but no shelf life applies:
                        // the store is opened fresh for this one query.
                        string name = KeystoreBase.IfNullEmpty(kparam.GetAttribute(BrileRix.AgentSec.Keystore.MSCertKeystore.NAME_ATTR));
                        string provider = KeystoreBase.IfNullEmpty(kparam.GetAttribute(BrileRix.AgentSec.Keystore.MSCertKeystore.PROVIDER_ATTR));
                        string location = KeystoreBase.IfNullEmpty(kparam.GetAttribute(BrileRix.AgentSec.Keystore.MSCertKeystore.LOCATION_ATTR));
                        BrileRix.Xmlaccess.Xml.XMLCreator xml = new BrileRix.Xmlaccess.Xml.XMLCreator(false);
                        int lvl = xml.BeginElement(keysOnly ? "ap:KeyNames" : "ap:CertificateNames");
                        // An open failure becomes an error element inside the answer instead of an
                        // exception, while other exceptions still propagate.
                        try {
                            Microsoft.Web.Services.Security.X509.X509CertificateStore store = OpenCertificateStore(location, provider, name);
                            Microsoft.Web.Services.Security.X509.X509CertificateCollection coll = store.Certificates;
                            for (int i = 0; i < coll.Count;) {
                                // With keysOnly, only certificates whose store entry carries a
                                // private key are listed.
                                if (!keysOnly || coll [i].Key != null) {
                                    WriteCertificate(xml, coll [i]);
                                }
                                i++;
                            }
                        } catch (BrileRix.Util.KeystoreConfigException ex) {
                            xml.WriteElement("error", ex.Message);
                        }
                        xml.EndElement(lvl);
                        return xml.GetBuffer().ToString();
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Writes one certificate entry of a list answer.
        /// </summary>
        private static void WriteCertificate(BrileRix.Xmlaccess.Xml.XMLCreator xml, Microsoft.Web.Services.Security.X509.X509Certificate cert) {
            // Writes supportEncryption and supportSignature as true or false attributes, then the
            // subject, issuer, dates and Base64 key identifier as child elements. The identifier
            // is the same string Validate uses as the key for unaliased certificates.
            string subject = cert.GetName();
            string issuer = cert.GetIssuerName();
            string eff = cert.GetEffectiveDateString();
            string exp = cert.GetExpirationDateString();
            byte[] id = cert.GetKeyIdentifier();
            string idRep = System.Convert.ToBase64String(id, 0, id.Length);
            xml.BeginElement("ap:certificate");
            xml.AddAttr("supportEncryption", cert.SupportsDataEncryption ? "true" : "false");
            xml.AddAttr("supportSignature", cert.SupportsDigitalSignature ? "true" : "false");
            xml.WriteElement("ap:name", subject);
            xml.WriteElement("ap:issuerName", issuer);
            xml.WriteElement("ap:effectiveDate", eff);
            xml.WriteElement("ap:expirationDate", exp);
            xml.WriteElement("ap:identifier", idRep);
            xml.EndElement();
        }
        /// <summary>
        /// Sets the default shelf life, which a missing or unparsable shelfLife attribute leaves in
        /// place.
        /// </summary>
        private void _AP_Init() {
            this._keystoreShelfLife = KeystoreBase.DEFAULT_REFRESH_INTERVAL;
            this.MsElem = null;
        }
    }
}
