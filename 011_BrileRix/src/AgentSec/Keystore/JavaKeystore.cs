using System;
using System.Xml;
using FJKey = BrileRix.Framework.Security.JKey;
using FJPublicKey = BrileRix.Framework.Security.JPublicKey;
using FJX509Certificate = BrileRix.Framework.Security.Cert.JX509Certificate;

using BrileRix.Util.Security;
using QName = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.AgentSec.Keystore
{

        /// <summary>  An implementation of the Keystore interface that wraps a java.security.Keystore instance
        /// (hereafter "physical" keystore). This keystore style is not supported on the .Net platform.
        /// </summary>
        /// <internal-api>
        /// </internal-api>
        public class JavaKeystore : KeystoreBase

        {

            /// <summary>  Constructor</summary>
            public JavaKeystore(QName qname, XmlElement elem): this(qname, elem, null)
            {
            }
            /// <summary>  Constructor</summary>
            /// <exception cref="SystemException">Always, since the Java keystore is not supported on the .Net platform.</exception>
            public JavaKeystore(QName qname, XmlElement elem, Encryptor encr)
            {
                // Every construction ends here, so a JavaKeystore instance never exists; the
                // two-argument constructor also reaches this through chaining, and NewInstance
                // lets this exception escape for a javaKeystore element.
                throw new SystemException("Java keystore is not support on the .Net platform");

            }

            /// <returns>null.
            /// </returns>
            public override XmlElement GetConfigurationNode()
            {

                // Kept only to satisfy the base signature; no instance can reach it, since the
                // constructor always throws.
                return null;

            }


            /// <summary>  Processes a keystore message query.
            /// </summary>
            /// <returns> the result string of the query, null if the query is not processed.
            /// </returns>
            /// <seealso cref="KeystoreBase.DispatchMessage">
            /// </seealso>
            public static String ProcessMessageQuery(System.Xml.XmlNode n)
            {
                // Static and never dispatched to, so returning null means "query not processed"
                // for every caller.
                return null;
            }
        }
}
