/*
 * Names an email provider: a JProvider describes itself as an SMTP transport, and the nested
 * ProviderType exposes two shared labels, STORE and TRANSPORT, each printing its text.
 */
namespace BrileRix.Framework.Mail
{
    public class JProvider
    {
        internal JProvider()
        {
        }

        public override string ToString()
        {
            return "Brilerix SMTP email transport";
        }

        public class ProviderType
        {
            public static JProvider.ProviderType STORE = new JProvider.ProviderType("Store");
            private string type;
            public static JProvider.ProviderType TRANSPORT = new JProvider.ProviderType("Transport");

            /// <summary>
            /// Protected, so the only instances beyond STORE and TRANSPORT are ones that subclasses
            /// create.
            /// </summary>
            protected ProviderType(string s)
            {
                type = s;
            }

            public override string ToString()
            {
                return type;
            }
        }
    }
}
