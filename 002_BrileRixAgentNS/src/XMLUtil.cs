/*
 * Static helpers for agent XML work. They evaluate XPath text into node iterators, read attributes
 * and child nodes, read boolean attributes with error reporting, build SOAP fault documents, and
 * add a sender element carrying the agent's management URL and a source. GetNodeIterator turns
 * every failure except a thread abort into null, so callers must test its result. The sender
 * helpers come in DOM forms, which append a new element to a parent, and in a streaming form that
 * writes through a SOAPCreator.
 */
using System;
using System.Xml;
using BrileRix.Util.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework;
using BrileRix.DOM;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.XPath;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Logging;
using BrileRix.Util;
using Namespace = BrileRix.Xmlaccess.Xml.Namespace;
using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.AgentNS
{
	public class XMLUtil
	{
    private static readonly Logger Logger = Logger.GetLogger("com.brilerix.agent");
    /// <summary>
    /// Message catalogue passed to ReportError for bad-bool-attr.
    /// </summary>
    private static readonly TextManager TxtMgr = Package.Errors;
    
    public static NodeIterator GetNodeIterator (XmlNode node, String expr)
    {
        return GetNodeIterator(node, expr, (NamespaceResolver)new Namespace());
    }

    /// <summary>
    /// Compiles expr with nsResolver, wraps the containing document in a DocumentInstance,
    /// evaluates the expression with node as the context node, and returns the result as a node
    /// set.
    /// </summary>
    public static NodeIterator GetNodeIterator (XmlNode node, String expr, BrileRix.Xmlaccess.NamespaceResolver nsResolver)
    {
        try {
            XPathExpression xpr = XPathExpressionFactory.Create(expr, nsResolver);

            // XmlDocument.OwnerDocument is null, so a document passed directly must be used as is.
            XmlDocument doc = node is XmlDocument ? (XmlDocument)node : node.OwnerDocument;
            DocumentInstance instance = DocumentInstanceFactory.Create(doc, false);

            BrileRix.Xmlaccess.Intrinsics.XPathObject obj = instance.Evaluate(xpr, node);
            return obj.AsNodeSet();
        } catch (System.Threading.ThreadAbortException) {
            throw;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// A missing attribute gives false. The values true and false match case-insensitively, so TRUE
    /// gives true and False gives false. Anything else, such as yes, is reported as bad-bool-attr
    /// with the attribute name and value, and false is returned.
    /// </summary>
    public static Boolean GetBoolAttr(AgentConfig conf, XmlElement el, String name)
    {
        String val = GetAttr(el, null, name);
        if (val == null)
            return false;

        if (String.Compare(val, "true", ignoreCase: true) == 0)
            return true;

        if (String.Compare(val, "false", ignoreCase: true) == 0)
            return false;

        conf.ReportError(AgentConfig_Constants.ERROR, el, null, TxtMgr, "bad-bool-attr", name, val);
        return false;
    }

    // retrieve attribute in the given namespace, or by name if no namespace is given
    public static String GetAttr(XmlElement el, String ns, String name)
    {
        XmlNode a = null;
        // With ns null, the match is on the attribute's qualified Name, so a prefixed attribute
        // must be asked for as prefix:name. With ns, name is matched as the local name.
        if (ns == null)
        {
            a = el.GetAttributeNode(name);
        }
        else
        {
            a = el.GetAttributeNode(name, ns);
        }
        if (a == null)
            return null;

        return a.Value;
    }

    // retrieve first child of specified name
    public static XmlNode GetChild(XmlNode n, String ns, String name)
    {
        // Without ns, every child node is compared by its qualified Name, text and comment nodes
        // included, so a prefixed child matches only its full prefix:name.
        if (ns == null)
        {
            // ignore namespaces
            for (var c = n.FirstChild; c != null; c = c.NextSibling)
            {
                if (name.Equals(c.Name))
                    return c;
            }
        }
        else
        {
            // find child in specified namespace
            for (var c = n.FirstChild; c != null; c = c.NextSibling)
            {
                // With ns, both the local name and the namespace URI from NodeSupport must match.
                // The first match wins, and null is returned if none is found.
                if (name.Equals(c.LocalName) && ns.Equals(NodeSupport.GetNamespaceURI(c)))
                    return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a fresh document with a SOAP envelope and body holding one fault. A non-null detail
    /// is passed as a text node of that same document.
    /// </summary>
    public static DocumentInstance BuildFault (String faultcode, String faultstring, String actor, String detail)
    {
        XmlDocument doc  = DocumentInstanceFactory.NewDocument();
        XmlElement  env  = SOAP.CreateEnvelope(doc);
        XmlElement  body = SOAP.CreateBody(env);
        XmlElement  flt  = SOAP.CreateFault(body, faultcode, faultstring, actor, detail == null ? null : doc.CreateTextNode(detail));

        return DocumentInstanceFactory.Create(doc, false);
    }

    /// <summary>
    /// Same structure, but SOAP.CreateFaultFromThrowable derives the fault content from t.
    /// </summary>
    public static DocumentInstance BuildFault (String faultcode, String faultstring, String actor, Exception t)
    {
        XmlDocument doc  = DocumentInstanceFactory.NewDocument();
        XmlElement  env  = SOAP.CreateEnvelope(doc);
        XmlElement  body = SOAP.CreateBody(env);
        XmlElement  flt  = SOAP.CreateFaultFromThrowable(body, faultcode, faultstring, actor, t);

        return DocumentInstanceFactory.Create(doc, false);
    }

    public static XmlElement AddSenderInformation(AgentConfig conf, XmlNode parent, String source)
    {
        return AddSenderInformation(conf, parent, source, null, null);
    }

    /// <summary>
    /// With uri, the element is created namespaced as prefix:sender; without it, a plain sender
    /// element is made. The agentURL and source children are added only for non-null values, and
    /// the element is appended to parent last. parent must belong to a document, since
    /// OwnerDocument supplies the factory.
    /// </summary>
    public static XmlElement AddSenderInformation(AgentConfig conf, XmlNode parent, String source,
                                                String prefix, String uri)
    {
        XmlDocument doc = parent.OwnerDocument;
        XmlElement  sender;
        String url = conf.GetManagementURL();

        if (uri != null)
            sender = Xml_Mappings.XmlDocument.createElementNS(doc, uri, Support.ToString(prefix) + ":sender");
        else
            sender = doc.CreateElement("sender");

        if (url != null)
            SOAP.CreateString(sender, "agentURL", url, prefix, uri);

        if (source != null)
            SOAP.CreateString(sender, "source", source, prefix, uri);

        Xml_Mappings.XmlNode.appendChild(parent, sender);

        return sender;
    }

    /// <summary>
    /// The source QName is written as text with a matching xmlns declaration on the source element.
    /// The prefix is ap for the one namespace tested below and tns otherwise. For example, local
    /// name run in another namespace gives text tns:run plus xmlns:tns set to that namespace. A
    /// QName with no namespace gives just run, with no declaration.
    /// </summary>
    public static XmlElement AddSenderInformation(AgentConfig conf, XmlNode parent, QName source)
    {
        XmlDocument      doc = parent.OwnerDocument;
        XmlElement       sender = doc.CreateElement("sender");
        String           url    = conf.GetManagementURL();

        if (url != null)
            SOAP.CreateString(sender, "agentURL", url);

        if (source != null)
        {
            String ns = source.GetNamespace();
            String ln = source.GetLocalname();

            String pfx = "tns";
            if (ns != null)
            {
                if ("http://namespace.brilerix.com/amf".Equals(ns))
                    pfx = "ap";

                ln = Support.ToString(pfx) + ":" + Support.ToString(ln);
            }

            XmlElement se = SOAP.CreateString(sender, "source", ln);
            if (ns != null)
                Xml_Mappings.XmlElement.setAttribute(se, "xmlns:" + Support.ToString(pfx), ns);
        }

        Xml_Mappings.XmlNode.appendChild(parent, sender);

        return sender;
    }

    /// <summary>
    /// Streaming variant: BeginElement returns a depth that must be handed to EndElement to close
    /// sender. The agentURL child and the source QName are written only when non-null.
    /// </summary>
    public static void AddSenderInformation (AgentConfig conf, SOAPCreator cre, QName source)
    {
        int depth = cre.BeginElement("sender");
        cre.AddSOAPEncoding();

        String url = conf.GetManagementURL();
        if (url != null)
            cre.CreateString("agentURL", url);

        if (source != null)
            cre.WriteQNameElement("source", null, source);

        cre.EndElement(depth);
    }
	}
}
