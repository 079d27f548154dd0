using System;
using System.Text;
#region exports
using BrileRix.System_Mappings;
#endregion exports

using Std_Exception = System.Exception;
using StringBuilder = System.Text.StringBuilder;

using BrileRix.Util;
using BrileRix.Xmlaccess;
using BrileRix.Framework;
using BrileRix.Framework.Net;
using BrileRix.Framework.IO;

namespace BrileRix.Wsutility.Wsdl
{
    /// <summary>
    /// A data structure that manages a <code>wsdl:import</code> or a <code>&lt;xmlschema:import&gt;</code>.
    /// </summary>
    public class WSDLInclude : System.IComparable
    {
        /// <summary>
        /// The URl for this include.
        /// </summary>
        internal string M_uri;
        
        /// <summary>
        /// The associated WSDL document.
        ///
        /// If this is a data structure for a <code>import</code>, then this
        /// will be set; otherwise, it will be <code>null</code>.
        /// </summary>
        internal DocumentInstance M_doc;
        
        /// <summary>
        /// For importing XMLSchema as an external entity.
        /// </summary>
        internal RewindableStream M_strm;
        
        /// <summary>
        /// Set up the import object.
        /// </summary>
        /// <param name="url">URI for this import.</param>
        /// <param name="doc">The associated WSDL document.</param>
        internal WSDLInclude(JUrl url, DocumentInstance doc)
        {
            M_uri = url.ToString();
            M_doc = doc;
        }
        
        /// <summary>
        /// Special case for <code>&lt;xsd:import schemaLocation="..."/&gt;</code>.
        /// </summary>
        /// <param name="uri">URI for this import.</param>
        internal WSDLInclude(string uri)
        {
            // No document is attached here, so GetString depends on SetInputStream having been
            // called.
            M_uri = uri;
        }
        
        /// <summary>
        /// Returns the absolute URI the WSDL <code>wsdl:import</code> or
        /// <code>&lt;xmlschema:import&gt;</code> statement corresponds to.
        /// </summary>
        /// <returns>
        /// The absolute URI from the <code>location</code> or
        /// <code>schemaLocation</code> attribute of the <code>wsdl:import</code>
        /// or <code>&lt;xmlschema:import&gt;</code> statement.
        /// </returns>
        public virtual string GetAbsoluteUri()
        {
            return M_uri;
        }
        
        /// <seealso cref="Object#hashCode"/>
        public override int GetHashCode()
        {
            // The hash uses only the address, matching Equals, so imports with the same address
            // collapse to one entry in hashed sets.
            return M_uri.GetHashCode();
        }
        
        /// <seealso cref="Object#equals"/>
        public override bool Equals(object obj)
        {
            if (!(obj is WSDLInclude))
            {
                return false;
            }
            else
            {
                WSDLInclude inc = (WSDLInclude)obj;
                // Only the address is compared; the document and stream are ignored.
                return M_uri.Equals(inc.M_uri);
            }
        }
        
        /// <summary>
        /// Compares this object with the specified object for order.
        /// </summary>
        /// <seealso cref="Comparable#compareTo"/>
        public virtual int CompareTo(object obj)
        {
            // Throws when obj is not a WSDLInclude; ordering is ordinal-insensitive culture order
            // from string.CompareTo.
            WSDLInclude inc = (WSDLInclude) obj;
            return M_uri.CompareTo(inc.M_uri);
        }
        
        /// <summary>
        /// For XML schema importing.
        /// </summary>
        internal virtual JInputStream SetInputStream(JInputStream strm)
        {
            // The rewindable wrapper keeps the input so it can be read again later; ignoring close
            // stops the schema reader's close from discarding it before GetString runs.
            M_strm = new RewindableStream(strm, true);
            M_strm.SetIgnoreClose(true);
            return (JInputStream)M_strm;
        }
        
        /// <summary>
        /// For XML schema importing.
        /// </summary>
        public virtual JInputStream GetInputStream()
        {
            return M_strm;
        }
        
        public virtual string GetString()
        {
            StringBuilder buf = new StringBuilder();
            JInputStream inStrm;
            // A loaded document wins over a stream; with neither, the result is an empty string,
            // not null.
            if (M_doc != null)
            {
                inStrm = new JByteArrayInputStream(M_doc.GetSource());
            }
            else if (M_strm != null)
            {
                 // Rewind first so that repeated calls, or a read already made by the schema
                 // import, still return the whole content from its start.
                 M_strm.Rewind(true);
                 inStrm = (JInputStream)M_strm;
            }
            else
            {
                return "";
            }
            
            // The content is always decoded as UTF-8, whatever encoding the document declares.
            JInputStreamReader reader = new JInputStreamReader(inStrm, "UTF-8");
            char[] tmp = new char[4096];
            int chars;
            // Read returns -1 at end of input; each chunk holds at most 4096 characters, so a
            // 10000-character document is appended in three passes of 4096, 4096 and 1808.
            while ((chars = reader.Read(tmp, 0, 4096)) != -1)
            {
                BrileRix.System_Mappings.StringBuilder.append(buf, tmp, 0, chars);
            }
            
            return buf.ToString();
        }
    }
}
