/*
 * Holds one agent's name and management URL and converts it to and from an agent element. Init
 * reads the element's attributes into the inherited name, the URL field and the hidden flag, and
 * PopulateDocument writes those three attributes back. GetURL, GetWsdlUrlString and IsSame all
 * read the one stored URL string.
 */
using System;
using System.Xml;
using BrileRix.Framework.Net;
using BrileRix.Xmlaccess.Xml;
using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.Metadata.Impl
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;

    /// <summary>
    /// An agent of the model: its name and management URL, read from and written to an agent
    /// element (attributes name, url, and invisible for an agent hidden from the user).
    /// </summary>
    [Serializable]
    public class AgentImpl : OmObjectImpl, OmAgent
    {
        private string MUrl;

        public AgentImpl()
        {
        }

        public AgentImpl(string name, string url) : base(name)
        {
            MUrl = url;
        }

        /// <summary>
        /// A malformed URL throws UriFormatException.
        /// </summary>
        public virtual void Init(XmlElement agElement)
        {
            SetFullName(DOM.GetAttr(agElement, null, "name"));
            MUrl = DOM.GetAttr(agElement, null, "url");
            // Only the exact lowercase text "true" hides the agent; any other value or a missing
            // attribute leaves the flag as it was.
            if ("true".Equals(DOM.GetAttr(agElement, null, "invisible")))
            {
                SetInvisibleToUser(true);
            }
            if (MUrl != null)
            {
                // The Uri is built only to check the text and is then dropped; the name and URL
                // are already stored when it throws.
                new Uri(MUrl);
            }
        }

        public virtual JUrl GetURL()
        {
            // A new JUrl is built from the stored string on each call.
            return MUrl == null ? null : new JUrl(MUrl);
        }

        public virtual void SetURL(string url)
        {
            MUrl = url;
        }

        public virtual string GetWsdlUrlString()
        {
            return MUrl;
        }

        public virtual bool IsSame(string url)
        {
            // This is an ordinal, case-sensitive match; with no stored URL nothing matches, not
            // even null.
            return MUrl != null && MUrl.Equals(url);
        }

        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, string prefix, string @namespace)
        {
            XmlElement elem = XmlMappings.XmlDocument.createElementNS(doc, @namespace, prefix + ":agent");
            if (GetFullName() != null)
            {
                XmlMappings.XmlElement.setAttribute(elem, "name", GetFullName());
            }
            if (MUrl != null)
            {
                XmlMappings.XmlElement.setAttribute(elem, "url", MUrl);
            }
            if (IsHiddenFromUser())
            {
                XmlMappings.XmlElement.setAttribute(elem, "invisible", "true");
            }
            XmlMappings.XmlNode.appendChild(parent, elem);
            return elem;
        }
    }
}
