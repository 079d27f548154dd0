using System;
using System.Xml;

using BrileRix.Util;
using BrileRix.Util.Security;
using BrileRix.Xmlaccess.Xml;

using FJKey = BrileRix.Framework.Security.JKey;
using FJPrivateKey = BrileRix.Framework.Security.JPrivateKey;
using FJPublicKey = BrileRix.Framework.Security.JPublicKey;
using FJX509Certificate = BrileRix.Framework.Security.Cert.JX509Certificate;


namespace BrileRix.AgentSec.Keystore
{
    using BrileRix.Security.Util;
    using System.Xml;
    using JSystem = BrileRix.Framework.Lang.JSystem;
    using Support = BrileRix.Framework.Support;
    using IJMap = BrileRix.Framework.Util.IJMap;
    using IJIterator = BrileRix.Framework.Util.IJIterator;
    using JMap_Entry = BrileRix.Framework.Util.IJMap_Entry;
    using JHashMap = BrileRix.Framework.Util.JHashMap;
    using IJSet = BrileRix.Framework.Util.IJSet;
    using IJCollection = BrileRix.Framework.Util.IJCollection;
    using BrileRix.Util;
    using BrileRix.Xmlaccess.Xml;
    using DOM = BrileRix.Xmlaccess.Xml.DOM;

    /**
     * A base Keystore implementation for objects that want to use this class as
     * their superclass and simply override the default methods directly.
     *
     *
     * <p>Various methods in Java's Keystore class (upon which this class is based)
     * throw a KeystoreException, however this class simply chooses to not throw
     * any exceptions.
     *
     * <p>A class extending KeystoreBase is assumed to work with a FileKeystore
     * and in fact this class contains some methods and fields relevant for file-
     * based Keystores.
     *
     *@internal-api
     */
    public abstract class KeystoreBase : Keystore, Validatable
    {
        internal const String JAVA_KEYSTORE_TAG = "javaKeystore";
        internal const String MSCERT_KEYSTORE_TAG = "msKeystore";

        private const String AMF_NAMESPACE = "http://namespace.brilerix.com/amf";

        protected internal readonly static String NL =
            JSystem.GetProperty("line.separator");

        protected internal const long MILLIS_PER_SECOND = 1000;
        protected internal const long SECONDS_PER_MINUTE = 60;

        /// <summary>
        /// In seconds: 5 × 60 = 300, so five minutes; multiply by MILLIS_PER_SECOND to get 300000
        /// ms.
        /// </summary>
        protected internal const long DEFAULT_REFRESH_INTERVAL = 5 * SECONDS_PER_MINUTE;

        private static readonly String CLASS_NAME =
            "com.brilerix.agent.keystore" + ".KeystoreBase";
        private static Logging.Logger Logger = Logging.Logger.GetLogger(CLASS_NAME);
        private static BrileRix.Util.Text.TextManager Errors = Package.Errors;
        private void _AP_Init()
        {
            KsQname = null;
            KsElem = null;
            PwdsByAliases =  null;
            KeyConfigByAliases =null;
            HasBeenValidated =false;
            IsValid =false;
        }




        /**
         *@since 3.0 sp1
         */
        public static String LIST_CERTIFICATE_NAMES = "listCertificateNames";

        /**
         *@since 3.0 sp1
         */
        public static String LIST_KEY_NAMES = "listKeyNames";

        /**
         *@since 3.0 sp1
         */
        public static String LIST_NAMES = "listNames";

        protected internal QName KsQname;
        protected internal XmlElement KsElem;

        /**
         * Maps <String> alias to <String> plaintext password.
         */
        protected internal IJMap PwdsByAliases;
        /**
         * Maps <String>alias to corresp. KeyConfig.
         */
        protected internal IJMap KeyConfigByAliases;
        protected internal bool HasBeenValidated;
        protected internal bool IsValid;

        /// <summary>
        /// Uses the default keystore name and no XML element.
        /// </summary>
        protected internal KeystoreBase()
            : this(KeystoreRef.GetDefaultKeystoreQName(), null)
        {
        }

        protected internal KeystoreBase(QName qname, XmlElement elem)
        {
            // Resets every field before the arguments are assigned, so each constructor path
            // starts from the same state.
            _AP_Init();
            KsQname = qname;
            KsElem =elem;
            // Both maps are always made here, so methods of this class never need to null-check
            // them.
            PwdsByAliases = new JHashMap();
            KeyConfigByAliases = new JHashMap();
        }

        public virtual QName GetQName()
        {
            return KsQname;
        }

        /**
         * Factory method to create the appropriate derived class for the Keystore
         * type specified in the passed XmlNode.
         *
         * @param elem XML representing a &lt;keystore&gt; instance.
         * @return A derived instance of Keystore, or a default empty keystore if
         * no configuration node is given.
         *
         */

        public static Keystore NewInstance()
        {
            return NewInstance(null, null);
        }

        public static Keystore NewInstance(QName qname, XmlElement elem)
        {
            return NewInstance(qname, elem, null);
        }

        public static Keystore NewInstance(QName qname, XmlElement elem,
            Encryptor encryptor)
        {

            // A missing configuration gives an empty store instead of an error.
            if (elem == null)
            {
                return CreateDefaultInstance();
            }

            // Only the first child in the AMF namespace decides the store type; any later siblings
            // are ignored.
            XmlElement ksInnerElem =
                DOM.GetFirstChildElement(elem, AMF_NAMESPACE);

            if (ksInnerElem != null && DOM.IsNodeNamed(ksInnerElem, AMF_NAMESPACE, JAVA_KEYSTORE_TAG))
            {
                return new JavaKeystore(qname, ksInnerElem, encryptor);
            }

            if (ksInnerElem != null && DOM.IsNodeNamed(ksInnerElem, AMF_NAMESPACE, MSCERT_KEYSTORE_TAG))
            {
                return new MSCertKeystore(qname, ksInnerElem, encryptor);
            }

            // This also covers a first child named differently; with no such child the outer
            // element is reported instead.
            XmlElement badElem = ksInnerElem != null ? ksInnerElem : elem;
            throw new KeystoreConfigException("Unknown keystore style: " +
                                              Support.ToString(badElem.Name), badElem);
        }

        private static Keystore CreateDefaultInstance()
        {
            return new EmptyKeystore();
        }


        // Methods from java.security.Keystore

        /**
         * Returns the underlying _physical_ keystore, i.e. the native keystore
         * object.
         *<br><br>
         * For the default keystore, this method returns the underlying store
         * object itself.
         *
         *@return null by default.
         */
        public virtual Object GetInternalKeystoreObject()
        {
            return null;
        }

        public virtual FJKey GetKey(String alias)
        {

            FJKey key = null;

            // Keyed on KeyConfigByAliases, not PwdsByAliases: an alias known only through
            // RegisterKeyConfiguration is still looked up, with the password from its KeyConfig.
            if (KeyConfigByAliases.ContainsKey(alias))
            {
                key = GetKey(alias, GetPassword(alias));
            }

            return key;
        }

        protected internal virtual String GetPassword(String alias)
        {
            Security.Util.KeyConfig kc =
                (Security.Util.KeyConfig)KeyConfigByAliases.Get(alias);

            // A null password is passed on to GetKey(alias, pwd) as it is; whether that is
            // accepted is left to the derived store.
            return kc != null ? kc.GetPassword() : null;
        }

        /**
         * Obtain the key configuration for the specified uses tied to key
         *
         *@param alias Alias of key
         *@return The KeyConfig for the alias
         */
        protected internal virtual KeyConfig GetKeyConfiguration(String alias)
        {
            KeyConfig kc = (KeyConfig)KeyConfigByAliases.Get(alias);

            if (Logger.IsLoggable(Logging.Level.FINEST))
            {
                String msg;

                if (kc == null)
                {
                    msg = Errors.GetText("no-key-config-for-alias", alias);
                }
                else
                {
                    msg = Errors.GetText("key-config-for-alias", alias, kc);
                }

                Logger.Fine(msg);
            }

            // Callers must handle null for an unregistered alias; no fallback configuration is
            // made.
            return kc; //! no default key config
        }

        protected internal virtual IJIterator GetAliases()
        {
            return KeyConfigByAliases.KeySet().Iterator();
        }

        /**
         * Unlike the standard Java store/keystore, which stores keys/pwds pairs
         * under an alias, we require our own <String>alias, and corresp
         * <String> pwd so that we don't have to store a KeyStore.ProtectionParameter
         * (which doesn't actually store the key itself, also we'd like to support
         * MSCertStore and the like which doesn't support KeyStore.ProtectionParameter).
         *
         */
        public virtual void RegisterKeyPassword(String alias, String pwd)
        {
            // Both maps are written so that GetKey(alias) and GetPrivateKey see the same password;
            // a second call for the same alias overwrites both entries.
            PwdsByAliases.Put(alias, pwd);
            KeyConfigByAliases.Put(alias, new KeyConfig(pwd, null));
        }
        /**
         * Similar to RegisterKeyPassword(), in that it allows key specific configuration
         *
         * @param alias The alias of this Key in the keystore
         * @param keyConf The Key Configuration corresponding to this alias
         * @see KeyConfig
         */
        public virtual void RegisterKeyConfiguration(String alias, KeyConfig keyConf)
        {
            // Both maps are written so that GetPrivateKey sees the alias with its current password.
            PwdsByAliases.Put(alias, keyConf != null ? keyConf.GetPassword() : null);
            KeyConfigByAliases.Put(alias, keyConf);
        }

        public virtual IJMap GetRegisteredKeyPasswords()
        {
            // The live map is returned, so changes a caller makes to it are seen by GetPrivateKey.
            return PwdsByAliases;
        }

        /**
         * Get a JPrivateKey corresponding to a given Java public key;
         * the Java public key (e.g. as retrieved from the public-key X509
         * certificate file of the corresponding signature verification agent)
         * must match the key in the X509 cert that's (1) in this keystore,
         * and (2) is associated w/ the returned key.
         */
        public virtual FJPrivateKey GetPrivateKey(FJPublicKey pubKey)
        {

            String pref = null;

            bool doLog = Logger.IsLoggable(Logging.Level.FINEST);

            //
            // Step 1: Get keys that the client told us were contained
            // in this keystore.
            //
            IJSet keyNamesToPwds = GetRegisteredKeyPasswords().EntrySet();

            // With no registered passwords nothing can be unlocked, so the search is skipped and
            // null is returned, as it is when no certificate matches.
            if (keyNamesToPwds == null || keyNamesToPwds.IsEmpty())
            {
                if (doLog)
                {
                    pref = Errors.GetText("no-priv-key-no-reg-keys", KsQname);

                    Logger.Finest(pref);
                }

                return null;
            }

            //
            // Step 2: "Try" to use each key name (in this keystore)
            // to find the key that matches the given pub key.
            // To do this, look up certificate by alias and get its public key.
            //
            for (IJIterator itr = keyNamesToPwds.Iterator(); itr.HasNext();)
            {
                // Aliases are tried in the map's iteration order, and the first matching
                // certificate wins, so with duplicate certificates the one chosen is not fixed.
                JMap_Entry Entry = (JMap_Entry)itr.Next();

                String keyname = (String)Entry.GetKey();
                String pwd = (String)Entry.GetValue();

                // The base GetCertificate returns null, so on a store that does not override it
                // this loop matches nothing and the method returns null.
                FJX509Certificate certForKey = GetCertificate(keyname);

                if (certForKey != null)
                {

                    FJPublicKey pubKeyFromCert = certForKey.GetPublicKey();

                    // Matching uses the key's own Equals, not KeysEqual, so two keys with equal
                    // encodings but different object types are not treated as a match here.
                    if (pubKey.Equals(pubKeyFromCert))
                    {
                        // found matching public key, now get corresp private key
                        FJKey key = GetKey(keyname, pwd);

                        // A matching certificate whose alias yields no key or a non-private key
                        // counts as a configuration error; the method throws instead of moving on
                        // to the next alias.
                        if (!(key is FJPrivateKey))
                        {
                            pref = Errors.GetText("key-not-private", keyname, KsQname);

                            Logger.Log(Logging.Level.WARNING, pref);

                            throw new KeystoreRuntimeException(pref);
                        }

                        return (FJPrivateKey)key;
                    }
                }
            }

            if (doLog)
            {
                pref = Errors.GetText("no-priv-key", KsQname);

                Logger.Finest(pref);
            }

            return null;
        }

        /**
         * Test whether two Keys are equal.
         *
         * @return true iff the two keys are equal; false if either are null,
         * if the encoded formats are different or if the DER bytes are different.
         * Note that the obj refs can be different but keys could still be equal.
         *
         *@since 3.0 sp1
         */
        protected internal static bool KeysEqual(FJKey k1, FJKey k2)
        {
            // Same reference, including both null, counts as equal before any null check is made.
            if (k1 == k2)
            {
                return true;
            }

            if (k1 == null || k2 == null)
            {
                return false;
            }

            if (k1.Equals(k2))
            {
                return true;
            }

            byte[] b1;
            byte[] b2;

            // A key with no encoding never equals a different object, even when both encodings are
            // null.
            if ((b1 = k1.GetEncoded()) == null)
            {
                return false;
            }

            if ((b2 = k2.GetEncoded()) == null)
            {
                return false;
            }

            // Comparing lengths first keeps the byte loop within bounds for both arrays.
            if (b1.Length != b2.Length)
            {
                return false;
            }

            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }

            // Matching bytes are not enough: format and algorithm must also be present and equal,
            // so the same bytes under two algorithm names compare unequal.
            String fmt1;

            if ((fmt1 = k1.GetFormat()) == null)
            {
                return false;
            }

            String fmt2;

            if ((fmt2 = k2.GetFormat()) == null)
            {
                return false;
            }

            if (!fmt1.Equals(fmt2))
            {
                return false;
            }

            String alg1;

            if ((alg1 = k1.GetAlgorithm()) == null)
            {
                return false;
            }

            String alg2;

            if ((alg2 = k2.GetAlgorithm()) == null)
            {
                return false;
            }

            if (!alg1.Equals(alg2))
            {
                return false;
            }

            return true;
        }

        /**
         * Test whether an X509 Certificate holds a public key what equals() pubKey.
         *
         * @return true iff both cert and pub key are not null and the cert's pub key
         * is equal (as per KeysEqual()) with the given pub key.
         *
         *@since 3.0 sp1
         */
        protected internal static bool CertHoldsKey(FJX509Certificate cert,
            FJPublicKey pubKey)
        {
            if (cert == null || pubKey == null)
            {
                return false;
            }

            // Handles an implementation whose certificate Equals accepts a public key; otherwise
            // the certificate's key is compared byte by byte.
            if (cert.Equals(pubKey))
            {
                return true;
            }

            return KeysEqual(cert.GetPublicKey(), pubKey);
        }

        /**
         * Override this method if Keystore requires this info
         *
         *
         */

        public virtual bool ContainsCert(FJPublicKey pubKey)
        {
            return false;
        }

        public virtual bool ContainsCert(FJX509Certificate cert)
        {
            return false;
        }

        public virtual bool IsCertificateEntry(String alias)
        {
            return false;
        }

        public virtual bool IsKeyEntry(String alias)
        {

            return false;
        }

        public virtual FJKey GetKey(String alias, String pwd)
        {
            return null;
        }


        public virtual FJX509Certificate GetCertificate(String alias)
        {
            return null;
        }

        public virtual String GetCertificateAlias(FJX509Certificate cert)
        {
            return null;
        }

        public virtual FJX509Certificate[] GetCertificateChain(String alias)
        {
            return null;
        }

        public virtual XmlElement GetConfigurationNode()
        {
            return null;
        }

        // Methods from amconf.Validatable

        /**
         * For Java-based Keystore this method is empty (for speed) due to the
         * lazy-initialization approach used.
         *
         *
         */
        public virtual void Validate()
        {
        }
        protected internal static String IfNullEmpty(String s)
        {
            // Turns null into "" so the result can be joined into text without a null check.
            return s == null ? "" : s;
        }


        // cert access command processing

        /**
         * Recognizes queries such as retrieveCertificateNames, etc.
         */
        public virtual String DispatchMessage(XmlNode n)
        {
            return null;
        }
    }
}
