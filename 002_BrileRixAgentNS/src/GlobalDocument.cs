using BrileRix.AgentNS.BackplaneNS;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.System_Mappings;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System.Xml;
namespace BrileRix.AgentNS
{
    /// <summary>  
    /// Description of a document to make available to instructions in the instrumented environment.
    /// Documents are defined at the domain level, and are loaded into a specific environment only if the domain
    /// is configured for the environment.  The instructions of all of the Management Plan versions in effect in an environment
    /// have access to all of the global documents of the environment's domain.
    /// @since 3.0
    /// </summary>
    public class GlobalDocument
    {
        private static readonly string CLASS_NAME = Support.ToString(PACKAGE_NAME) +
            ".GlobalDocument";
        private static readonly TextManager TxtMgr = Package.
            Errors;
        ///////////////////////////////////////////////////////////////////////
        //	P U B L I C   S T A T I C   M E M B E R S
        ///////////////////////////////////////////////////////////////////////
        /// <summary> Name of the element containing the section.</summary>
        public const string SECTION_TAG = "globalDocuments";
        /// <summary> Name of the element containing the configuration of a document.</summary>
        public const string DOCUMENT_TAG = "globalDocument";
        /// <summary> Name of the element containing a document description.</summary>
        public const string DESCRIPTION_TAG = "description";
        /// <summary> Name of the element containing document content.</summary>
        public const string CONTENT_TAG = "content";
        /// <summary> XPath to the global documents section. </summary>
        public static readonly string SECTION_XPATH = ".//" + "ap" +
            ":" + Support.ToString(SECTION_TAG);
        /// <summary> XPath to the document elements.</summary>
        public static readonly string DOCUMENT_XPATH = "./" + "ap" +
            ":" + Support.ToString(DOCUMENT_TAG);
        ///////////////////////////////////////////////////////////////////////
        //	I N S T A N C E   M E M B E R S
        ///////////////////////////////////////////////////////////////////////
        /// <summary> Name of document.</summary>
        private string M_name;
        /// <summary> QName of document.</summary>
        private QName M_qname;
        /// <summary> Description of document.</summary>
        private string M_description;
        /// <summary> Content of document.</summary>
        private XmlDocument M_content;
        /// <summary> Node in configuration file of document definition.</summary>
        private XmlNode M_node;
        /// <summary> Construct a new global document.
        /// </summary>
        /// <param name="newConf">The configuration reader.
        /// </param>
        /// <param name="root">The &lt;globalDocument> node.
        /// </param>
        public GlobalDocument(AgentConfig newConf, XmlElement root):
			base()
        {
            // All configuration happens here, so a document whose name or content is missing still
            // gets built; the errors are reported through newConf instead of thrown.
            this.Configure(newConf, root);
        }
        /// <summary> Configure all documents.
        /// Called when configuring a domain
        /// 
        /// </summary>
        /// <param name="conf">The configuration reader.
        /// </param>
        /// <param name="confDoc">The configuration document.
        /// </param>
        public static void ConfigureAll(AgentConfig conf, XmlNode confDoc)
        {
            // The section XPath searches descendants at any depth, while DOCUMENT_XPATH only takes
            // direct children of each section, so globalDocument elements nested deeper are not
            // picked up.
            NodeIterator si = conf.GetNodeIterator(confDoc, GlobalDocument.
                SECTION_XPATH);
            if (si != null)
            {
                XmlNode sect;
                for (; ((sect = si.NextNode()) != null);)
                {
                    NodeIterator di = conf.GetNodeIterator(sect, GlobalDocument.
                        DOCUMENT_XPATH);
                    if (di != null)
                    {
                        XmlNode resource;
                        for(;((resource = di.NextNode()) != null);)
                        {
                            // The cast assumes DOCUMENT_XPATH matches only elements, which holds
                            // because it selects by element name.
                            GlobalDocument built = new GlobalDocument(conf, (XmlElement
                                )resource);
                            // Each document is registered along with its node, so duplicate names
                            // or later errors can be reported against that node.
                            conf.AddGlobalConfDocument(built, resource);
                        }
                    }
                }
            }
        }
        /// <summary> Configure this object from an XML configuration node.
        /// </summary>
        /// <param name="newConf">The configuration reader.
        /// </param>
        /// <param name="root">The configuration node.
        /// </param>
        private void Configure(AgentConfig newConf, XmlElement root)
        {

            // The node is kept until Validate finishes, because validation errors are reported
            // against the definition's location.
            M_node = root;
            M_name = newConf.GetRequiredAttr(root, null, "name", "document name");
            // A missing name is already reported by GetRequiredAttr; skipping the checks then
            // leaves M_qname null, and GetName returns null for this document.
            if((object)(M_name) != null)
            {
                newConf.CheckNCName(M_name, root, "global document name");
                M_qname = newConf.BuildDefinitionQName(M_name);
            }
            XmlNode d;

            // The description is optional; with no such child, M_description stays null.
            d = BrileRix.Xmlaccess.Xml.DOM.GetChild(root, "http://namespace.brilerix.com/amf", GlobalDocument.DESCRIPTION_TAG);
            if (d != null)
            {
                M_description = XMLUtils.GetNodeString(d);
            }
            
            XmlNode c;
            c = newConf.GetRequiredChild(root, "http://namespace.brilerix.com/amf", GlobalDocument.CONTENT_TAG,
				"document content");
            // A null result means the required child was absent and already reported, so the
            // content stays null and Validate later does nothing.
            if(c != null)
            {
                try
                {
                    // The content child's text is parsed as its own XML document, so it must be
                    // well-formed XML in its own right.
                    M_content = DocumentInstanceFactory.Create(XMLUtils.GetNodeString(c), false).
						GetDOM();
                }
                catch (System.Exception eb)
                {
                    // Any parse failure is reported under the document's name rather than
                    // propagated; M_content stays null, and the remaining documents still load.
                    newConf.ReportError(AgentConfig_Constants.ERROR, root, eb, GlobalDocument
                        .TxtMgr, "bad-globaldoc-content", new object[] { M_name });
                }
            }
        }
        /// <summary> Validate the content of the global document: we check that there are no undefined typed
        /// attributes.
        /// </summary>
        /// <param name="newConf">The configuration reader.
        /// </param>
        public virtual void Validate(AgentConfig newConf)
        {
            // Documents whose content failed to load or was missing are skipped silently, because
            // their error was reported during configuration.
            if (M_content == null)
                return ;
            try
            {
                DocumentInstance doc;
                doc = DocumentInstanceFactory.Create(M_content, false);
                // Every element in the content is visited, so an objectTypes attribute is honoured
                // at any depth.
                XPathExpression xpe = XPathExpressionFactory.Create("//*", null);
                NodeIterator it = doc.Evaluate(xpe).AsNodeSet();
                for (; ; )
                {
                    XmlElement elem = (XmlElement)it.NextNode();
                    if (elem == null)
                        break;
                    string types = elem.GetAttribute("objectTypes", "http://namespace.brilerix.com/amf");
                    if (types == null)
                        break;
                    // objectTypes holds whitespace-separated entries. "attr=type" names the type
                    // of the object referenced by attribute attr, and a bare "type" means the
                    // element's own text is the reference.
                    JStringTokenizer st = new JStringTokenizer(types);
                    while (st.HasMoreTokens())
                    {
                        string type = st.NextToken();
                        int eqPos = type.IndexOf('=');
                        string attrName;
                        string objName;
						QName dname = null;
                        if (eqPos >= 0)
                        {
                            // For example, "ref=service" gives attrName "ref", and type becomes
                            // "service".
                            attrName = StringSupport.Substring(type, 0, eqPos);
                            if (elem.GetAttributeNode(attrName) == null)
                            {
                                newConf.ReportError(AgentConfig_Constants.ERROR, M_node, null, TxtMgr,
                                    "unknown-typed-attribute", new object[] {attrName, elem.Name});
                                // An entry that names an absent attribute is reported and skipped;
                                // the other entries on the same element are still checked.
                                continue;
                            }
                            objName = elem.GetAttribute(attrName);
                            type = String.substring(type, eqPos + 1);
                        }
                        else
                        {
                            objName = XMLUtils.GetNodeString(elem);
                        }
                        try
                        {
                            // The QName is resolved against the element, so a prefix in the name
                            // is looked up in the namespaces in scope at that element.
                            dname = new QName(objName, elem);
                        }
                        catch (System.Exception)
                        {
                            newConf.ReportError(AgentConfig_Constants.ERROR, M_node, null, TxtMgr,
                                "invalid-typed-name", new object[] {objName, elem.Name});
                            // An unparsable name is reported and only this entry is skipped.
                            continue;
                        }
                        // All reports point at the globalDocument definition node, not at the
                        // element inside the content.
                        newConf.CheckObjectName(M_node, type, dname);
                    }
                }
            }
            catch (System.Xml.Xsl.XsltException)
            {
                /* They'll get an exception by now */
            }
            // The configuration node is released once validation has run.
            M_node = null;
        }
        /// <summary> Return the global doc name.</summary>
        /// <returns> Name of the global doc.
        /// </returns>
        public virtual QName GetName()
        {
            return M_qname;
        }
        /// <summary> Return the global doc description.</summary>
        /// <returns> Description.
        /// </returns>
        public virtual string GetDescription()
        {
            return M_description;
        }
        /// <summary> Return global doc content.</summary>
        /// <returns> DOM of the content.
        /// </returns>
        public virtual XmlDocument GetContent()
        {
            return M_content;
        }
        
        /// <summary>
        /// Package name.
        /// </summary>
        private const string PACKAGE_NAME = "com.brilerix.agent";
    }
}
