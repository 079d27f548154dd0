/*
 * Keeps the persistentStore element it was initialised from. When writing, it rebuilds a copy of
 * that element in the target document under the object's current name.
 */
using System;
using System.Xml;
using BrileRix.Xmlaccess;
using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.Metadata.Impl
{
    /// <summary>
    /// The persistent store of a model: a named persistentStore element whose attributes and
    /// content are kept as read and written back unchanged.
    /// </summary>
    [Serializable]
    public class PersistenceImpl : OmObjectImpl, OmPersistence
    {
        private XmlElement MElement;

        public PersistenceImpl(string name) : base(name)
        {
        }

        public virtual void Init(DocumentInstance di, XmlElement persElem)
        {
            // The element itself is kept, not a copy.
            MElement = persElem;
        }

        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, string prefix, string @namespace)
        {
            XmlElement elem = XmlMappings.XmlDocument.createElementNS(doc, @namespace, prefix + ":persistentStore");
            if (MElement != null)
            {
                foreach (XmlAttribute attr in MElement.Attributes)
                {
                    // Only attributes without a namespace are copied, so namespace declarations,
                    // which the DOM places in the xmlns namespace, are left out.
                    if (attr.NamespaceURI.Length == 0)
                    {
                        elem.SetAttribute(attr.Name, attr.Value);
                    }
                }
                foreach (XmlNode child in MElement.ChildNodes)
                {
                    // The children belong to another document, so each one is deep-imported into
                    // doc before it can be appended.
                    elem.AppendChild(doc.ImportNode(child, true));
                }
            }
            // Set last so it overrides a copied name: a stored element with name="old" on an
            // object named "main" is written with name="main".
            XmlMappings.XmlElement.setAttribute(elem, "name", GetFullName());
            XmlMappings.XmlNode.appendChild(parent, elem);
            return elem;
        }
    }
}
