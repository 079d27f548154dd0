/*
 * Holds the id, url and optional body of one HTTP message through plain get/set pairs, and writes
 * them as an http-message element into a caller-supplied XML document under a given parent.
 * PopulateDocument reads whatever the setters last stored; until a setter runs, that field is
 * null. The exception type keeps only the wrapped exception's ToString text as its message, not
 * the exception itself.
 */
using System;
using System.Xml;

using BrileRix.System_Mappings;
using XmlMappingDocument = BrileRix.System_Mappings.Xml_Mappings.XmlDocument;
using XmlMappingElement = BrileRix.System_Mappings.Xml_Mappings.XmlElement;
using XmlMappingNode = BrileRix.System_Mappings.Xml_Mappings.XmlNode;
using String = System.String;

namespace BrileRix.Wsm.Model
{
    #region ExceptionManagerLoadError
    /// <summary>Signals a problem trying to load one or more of the definitions in 
    /// an ExceptionManagerDef document.</summary>
    [Serializable()]
    public class ExceptionManagerLoadError: Exception
    {
        /// <summary>Constructor</summary>
        public ExceptionManagerLoadError(Exception cause):base(cause.ToString())
        {}

        /// <summary>Constructor</summary>
        public ExceptionManagerLoadError(String cause):base(cause)
        {}
    }
    #endregion

    /// <summary>
    /// The content of one response callout will be replaced with the
    /// text in this message.
    /// </summary>
    [Serializable()]
    public class HTTPMessageDef
    {
        private String Id;
        private String Url;
        private String Body;
        
        /// <summary>Empty constructor.</summary>
        public HTTPMessageDef()
        {
        }
        
        public virtual String GetId()
        {
            return Id;
        }
        public virtual void SetId(String value)
        {
            Id = value;
        }
        
        public virtual String GetUrl()
        {
            return Url;
        }
        public virtual void SetUrl(String value)
        {
            Url = value;
        }
        
        public virtual String GetBody()
        {
            return Body;
        }
        public virtual void SetBody(String value)
        {
            Body = value;
        }
        
        /// <summary>Serialize this object to a DOM tree.</summary>
        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
        {
            XmlElement elem = XmlMappingDocument.createElementNS(doc,
                "urn:com.brilerix.exm",
                "http-message");

            XmlMappingElement.setAttribute(elem, "id", Id);
            XmlMappingElement.setAttribute(elem, "url", Url);
            // A newline text node goes into the parent ahead of each element, so successive
            // messages appended to the same parent start on separate lines.
            XmlMappingNode.appendChild(parent, doc.CreateTextNode("\n"));
            XmlMappingNode.appendChild(parent, elem);
            // A null body skips the body child entirely, leaving only the element with its
            // attributes, while an empty string still produces an empty body element.
            if (Body != null) {
                XmlElement body = XmlMappingDocument.createElementNS(doc,
                    "urn:com.brilerix.exm",
                    "body");
                XmlMappingNode.appendChild(elem, doc.CreateTextNode("\n"));
                XmlMappingNode.appendChild(elem, body);
                // The body is added as a text node, so characters such as < and & are escaped on
                // output rather than read as markup.
                XmlText bodyData = doc.CreateTextNode(Body);
                XmlMappingNode.appendChild(body, doc.CreateTextNode("\n"));
                XmlMappingNode.appendChild(body, bodyData);
            }
            // The returned element is already attached to the parent, so callers can add further
            // children to it directly.
            return elem;
        }
    }
}
