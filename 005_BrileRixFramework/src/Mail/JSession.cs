/*
 * Builds a mail session from configuration properties, overriding a default host and test flag
 * when keys are present, and exposes one provider created with the session.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using BrileRix.Framework;
using BrileRix.Framework.Mail;
using BrileRix.Framework.Util;

namespace BrileRix.Framework.Mail {
    public class JSession
    {
        private JProvider _theProvider = new JProvider();
        private bool _test = false;
        private string _host = "localhost";

        private static string HOST = "mail.host";
        private static string TEST = "mail.test";

        protected JSession() {

        }

        public string Host {
            get {
                return _host;
            }
        }

        public bool IsTest {
            get {
                return _test;
            }
        }

        /// <summary>
        /// Creates a new session on every call; authenticator is not read, so both overloads behave
        /// alike.
        /// </summary>
        public static JSession GetInstance(Properties props, object authenticator)
        {
            JSession ses = new JSession();

            String host = null;
            if ((host = (String)props.Get(HOST)) != null)
                ses._host = host;

            String test = null;
            // Convert.ToBoolean accepts only true or false, ignoring case, and throws
            // FormatException otherwise.
            if ((test = (String)props.Get(TEST)) != null)
                ses._test = Convert.ToBoolean(test);

            return ses;
        }

        public static JSession GetInstance(Properties props)
        {
            return GetInstance(props, null);
        }

        /// <summary>
        /// Each call builds a fresh array around the same provider instance.
        /// </summary>
        public JProvider[] GetProviders() {
            JProvider[] providers = { _theProvider};

            return providers;
        }

        /// <summary>
        /// Debug stays false; SetDebug discards its argument.
        /// </summary>
        public bool GetDebug() { return false; }

        public void SetDebug(bool b) { }

    }
}
