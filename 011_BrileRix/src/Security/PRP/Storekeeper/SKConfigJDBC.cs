/*
 * Reads JDBC storekeeper settings (driver, connection URL, user, password, encrypted password and
 * maximum varchar length) from AP-namespace child elements of the controller config element and
 * exposes them through getters. All parsing happens once, in the constructor. When an encryptor is
 * supplied, the constructor first fills in whichever of the plain or encrypted password is
 * missing. It then rewrites the DOM so that a plaintext password element is replaced by, or folded
 * into, an encryptedPassword element. After construction, only the URL can change, through SetUrl.
 */
using System.Xml;

using BrileRix.Logging;
using BrileRix.Framework;
using BrileRix.Util.Text;
using BrileRix.Util.Security;
using BrileRix.Framework.Lang;
using BrileRix.Xmlaccess.Xml;

using XMLConstants = BrileRix.Xmlaccess.Xml.Namespace;


namespace BrileRix.Security.PRP.Storekeeper {
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
    /**
     * A Storekeeper Configuration Data Holder class - subclass for JDBC
     * based Storekeeper.
     */
    public class SKConfigJDBC : SKConfig, BrileRix.Protocol.UserPasswordCredentials {

        /// <summary>
        /// Used only to start the pretty-printed config dump on a new line at FINEST level.
        /// </summary>
        private static readonly string NL                        = JSystem.GetProperty ("line.separator");
        private static readonly string CLASS_NAME                = (BrileRix.Security.PRP.Storekeeper.Package.NAME + ".SKConfigJDBC");
        private static BrileRix.Logging.Logger Logger          = BrileRix.Logging.Logger.GetLogger (CLASS_NAME);
        private static readonly TextManager Errors               = BrileRix.Security.PRP.Storekeeper.Package.Errors;

        public const string DRIVER_ELEM_NAME                     = "driver";
        public const string URL_ELEM_NAME                        = "urlConnection";
        public const string USER_ELEM_NAME                       = "user";
        public const string PASSWD_ELEM_NAME                     = "password";
        public const string ENCR_PASSWD_ELEM_NAME                = "encryptedPassword";
        public const string VARCHAR_MAX_ELEM_NAME                = "varcharMaxLength";
        /// <summary>
        /// Each tag is the AP prefix joined to the bare element name; the matching path fields
        /// below further prefix CFGBASE and a slash.
        /// </summary>
        public static readonly string DRIVER_TAG                 = SKConfig.AP_PFX + DRIVER_ELEM_NAME;
        public static readonly string URL_TAG                    = SKConfig.AP_PFX + URL_ELEM_NAME;
        public static readonly string USER_TAG                   = SKConfig.AP_PFX + USER_ELEM_NAME;
        public static readonly string PASSWD_TAG                 = SKConfig.AP_PFX + PASSWD_ELEM_NAME;
        public static readonly string ENCR_PASSWD_TAG            = SKConfig.AP_PFX + ENCR_PASSWD_ELEM_NAME;
        public static readonly string VARCHAR_MAX_TAG            = SKConfig.AP_PFX + VARCHAR_MAX_ELEM_NAME;

        // for path qering
        internal static readonly string DRIVER_PATH              = SKConfig.CFGBASE+"/"+ DRIVER_TAG;
        internal static readonly string URL_PATH                 = SKConfig.CFGBASE+"/"+ URL_TAG;
        internal static readonly string USER_PATH                = SKConfig.CFGBASE+"/"+ USER_TAG;
        internal static readonly string PASSWD_PATH              = SKConfig.CFGBASE+"/"+ PASSWD_TAG;
        internal static readonly string ENCR_PASSWD_PATH         = SKConfig.CFGBASE+"/"+ ENCR_PASSWD_TAG;
        internal static readonly string VARCHAR_MAX_PATH         = SKConfig.CFGBASE+"/"+ VARCHAR_MAX_TAG;


        /// <summary>
        /// Values read from the config; a string is null when its element is absent or has no text.
        /// </summary>
        private string Driver;
        private string Url;
        private string Usr;
        private string Pwd;
        private string Encpwd;
        /// <summary>
        /// Holds -1 when the varcharMaxLength element is missing or its text does not parse as an
        /// integer.
        /// </summary>
        private int VcharMax;

        /**
         * A SKConfigJDBC constructor.
         *
         * @param psConfigElem the element that holds the PasswordSource config
         * @param encr the encryptor, if any (null means not to do encryption).
         * @param bp the (tt) Backplane
         */
        public SKConfigJDBC(XmlElement psConfigElem,
                            Encryptor encr, BrileRix.AgentNS.Backplane bp)
            : base (psConfigElem, encr, bp)
        {
            // Resets every field to its empty state (null, and -1 for VcharMax) before the element
            // reads below assign them.
            _AP_Init();
            if (Logger.IsLoggable (Level.FINER))
                Logger.Entering (CLASS_NAME, "init");

            string varcharmaxElemValue;
            XmlElement e;
            // Each read yields the trimmed element text, or null when the element or its text is
            // absent.
            Driver = GetElemText (DRIVER_ELEM_NAME);
            Url    = GetElemText (URL_ELEM_NAME);
            Usr    = GetElemText (USER_ELEM_NAME);
            Pwd    = GetElemText (PASSWD_ELEM_NAME);
            Encpwd = GetElemText (ENCR_PASSWD_ELEM_NAME);

            varcharmaxElemValue = GetElemText (VARCHAR_MAX_ELEM_NAME);

            // Trimmed text such as " 255 " parses to 255; text that raises FormatException, such
            // as "abc", leaves VcharMax at -1.
            try  {
                VcharMax = JInteger.ParseInt (varcharmaxElemValue);
            } catch (System.FormatException) {
                VcharMax = -1;
            }

            // The plaintext password is logged only as asterisks, never its value.
            if (Logger.IsLoggable (Level.FINER))
                Logger.Finer (Errors.GetText ("SKConfigJDBC-dump", new object[] {
                    Encryptor,
                    Controller,
                    Driver,
                    Url,
                    Usr,
                    (Pwd != null ? "********" : null),
                    Encpwd,
                    varcharmaxElemValue,
                    "" + VcharMax,
                    "prior to encrypt/decrypt section"}));

            // Without an encryptor, both password values stay exactly as read and the DOM is left
            // untouched.
            if (Encryptor != null) {
                // The plain password takes priority. If both are configured, the encrypted value
                // is recomputed from the plaintext, overriding the stored one. Otherwise the
                // plaintext is recovered by decrypting.
                if (Pwd != null) {
                    Encpwd = Encryptor.Encrypt (Pwd);
                } else if (Encpwd != null) {
                    Pwd = Encryptor.DecryptToString (Encpwd);
                }
                if (Logger.IsLoggable (Level.FINER))
                    Logger.Finer (Errors.GetText ("SKConfigJDBC-dump", new object[] {
                        Encryptor,
                        Controller,
                        Driver,
                        Url,
                        Usr,
                        (Pwd != null ? "********" : null),
                        Encpwd,
                        varcharmaxElemValue,
                        "" + VcharMax,
                        "after encrypt/decrypt, but before DOM mucking"}));

                // Both elements are looked up before any DOM change, so the branches below see the
                // original structure.
                XmlElement passwdElem = GetElem (PASSWD_ELEM_NAME);
                XmlElement encpasswdElem = GetElem (ENCR_PASSWD_ELEM_NAME);
                // The DOM is changed only when a plaintext password element exists, so the
                // plaintext does not stay in the config.
                if (passwdElem != null) {
                    if (encpasswdElem != null) {
                        // Both elements exist: drop the plaintext one and overwrite the existing
                        // encrypted element's text with the freshly computed Encpwd.
                        CtlrConfigElem.RemoveChild (passwdElem);
                        DOM.SetText (CtlrConfigElem.OwnerDocument, encpasswdElem, Encpwd);
                    } else {
                        // Only the plaintext element exists: build a new encryptedPassword element
                        // and put it at the same position via ReplaceChild.
                        e = DOM.CreateElement (CtlrConfigElem.OwnerDocument,
                        XMLConstants.AP, XMLConstants.AP_PREFIX, ENCR_PASSWD_ELEM_NAME);
                        // A text child is added only for a non-null value; otherwise the new
                        // element is left empty.
                        if (Encpwd != null) {
                            XmlText t = CtlrConfigElem.OwnerDocument.CreateTextNode (Encpwd);
                            e.AppendChild (t);
                        }
                        CtlrConfigElem.ReplaceChild (e, passwdElem);
                    }
                }
                // Prints the config after the rewrite, so the replaced password elements can be
                // checked.
                if (Logger.IsLoggable (Level.FINEST))
                    Logger.Finest (NL + new DocumentPrettyPrinter (psConfigElem).ToString ());
            }
            if (Logger.IsLoggable (Level.FINER))
                Logger.Exiting (CLASS_NAME, "init");
        }

        /** Returns the configured JDBC driver. */
        public override string GetDriver() {
            return Driver;
        }

        /** Returns the configured connection URL. */
        public override string GetUrl() {
            return Url;
        }

        /** @see BrileRix.Protocol.UserPasswordCredentials#getUserName */
        public override string GetUserName() {
            return Usr;
        }

        /** @see BrileRix.Protocol.UserPasswordCredentials#getPassword */
        public override string GetPassword () {
            // With an encryptor and only an encrypted password configured, this is the decrypted
            // value; it may be null.
            return Pwd;
        }

        /** Returns the encrypted password. */
        public virtual string GetEncryptedPassword () {
            // With an encryptor and a plaintext password configured, this is the value encrypted
            // in the constructor.
            return Encpwd;
        }

        /** Returns the configured maximum varchar length, or -1. */
        public virtual int GetVarcharMax () {
            return VcharMax;
        }
        
        /** 
	 * Setter method for the connection URL.
	 */
	public override void SetUrl(string url){
		// Changes only the in-memory value; the config DOM keeps its original urlConnection text.
		Url = url;
	}

        /// <summary>
        /// Returns null rather than an empty result when the element is missing or DOM.GetText
        /// gives null; surrounding whitespace is removed.
        /// </summary>
        private string GetElemText (string elemName) {
            string text = null;
            XmlElement elem = GetElem (elemName);
            if (elem != null) {
                text = DOM.GetText (elem);
                if (text != null)
                    text = text.Trim ();
            }
            return text;
        }

        private XmlElement GetElem (string elemName) {
            // Looks up a child of CtlrConfigElem by local name in the AP namespace; null means the
            // setting is not configured.
            return DOM.GetChildElement (CtlrConfigElem, XMLConstants.AP, elemName);
        }
        
        private void _AP_Init() {
            Driver = null;
            Url = null;
            Usr = null;
            Pwd = null;
            Encpwd = null;
            VcharMax = -1;
        }
    }
}
