using System;
using BrileRix.Framework;
using BrileRix.Logging;

namespace BrileRix.Wsutility.Messaging.Messages
{
    /// <summary>
    /// A multi-value(enum like) data type that names(using static readonly instances)
    /// the different message onto memory translations supported:<br/>
    /// <see cref="MessageContentFacet.BYTES">Bytes</see> aka("byte blob");
    /// <see cref="MessageContentFacet.STRING">String</see> ;or
    /// <see cref="MessageContentFacet.DOCUMENT">Document</see>.
    /// </summary>
    public class MessageContentFacet
    {
        //
        //constants
        //
        public static readonly MessageContentFacet BYTES = new MessageContentFacet("Bytes");
        /// <summary>
        /// Each facet is a single shared instance, and the constructor is private, so callers
        /// compare facets by reference.
        /// </summary>
        public static readonly MessageContentFacet STRING = new MessageContentFacet("String");
        public static readonly MessageContentFacet DOCUMENT = new MessageContentFacet("Document");

        private const string CLASS = "MessageContentFacet";

        private string M_name;

        /// <summary>
        /// No other instances can be made; the three static values are the only facets.
        /// </summary>
        private MessageContentFacet(string name)
        {
            M_name = name;
        }

        public override string ToString()
        {
            // The name is used only for display and takes no part in comparing facets.
            return Support.ToString(CLASS) + ": name=" + Support.ToString(M_name);
        }
    }
}
