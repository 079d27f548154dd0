/*
 * Picks the input node for a transform in one of three ways: an XPath evaluated in the context, a
 * named document from the context, or the request or response document. The request and response
 * are reached through GetContextDoc under the names "request" and "response". Configure accepts
 * one selector child and reports an error when there are none or several. Evaluate tries
 * request/response first, then XPath, then the named document, and throws if nothing was set.
 */
using System;
using System.Xml;

using BrileRix.DOM;
using BrileRix.Logging;
using BrileRix.Xmlaccess;

namespace BrileRix.AgentNS.Transform {

public class InputSelector : AgentConfigItem {

    private const string PACKAGE_NAME = "com.brilerix.agent.transform";
    private readonly static string CLASS_NAME = PACKAGE_NAME + ".InputSelector" ;
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    /// <summary>
    /// Configure is expected to set only one selector. When several are set, the checks in Evaluate
    /// decide which one wins.
    /// </summary>
    protected internal  XPathExpression InputXPath = null;
    protected internal  string InputDoc = null;
    protected internal  string Synopsis = null;
    protected internal  bool IsRequestSource;
    protected internal  bool IsResponseSource;

    public InputSelector(AgentConfig conf, XmlNode root) : base (conf, root) {
        Configure(conf, root);
    }

    /// <summary>
    /// This constructor and the next take no configuration and set just one selector.
    /// </summary>
    public InputSelector(String document) : base (null) {
        InputDoc = document;
    }

    public InputSelector(XPathExpression expr) : base (null) {
        InputXPath = expr;
    }
    public virtual string GetSynopsis() {
        // Computed once and cached. It is the XPath text, or "document::" plus the document name,
        // for example "document::request".
        if (Synopsis == null) {
        if (InputXPath != null) {
        Synopsis = InputXPath.ToString();
        }
        else {
        Synopsis = "document::" + GetContextDoc();
        }
        }
        return Synopsis;
    }

    public virtual XmlNode Evaluate(Context ctx) {
        // Request or response takes precedence even if an XPath was configured as well.
        if (IsRequestSource || IsResponseSource) {
        return GetDocumentNode(ctx);
        }
        if (InputXPath != null) {
        return GetXPathNode(ctx);
        }
        if (InputDoc != null) {
        return GetDocumentNode(ctx);
        }
        throw new InvalidOperationException("InputSelector hasn't been configured!");
    }

    /// <summary>
    /// Returns a name only for request or response selectors. It returns null for XPath and
    /// named-document selectors.
    /// </summary>
    public virtual string GetSourceDocument() {
        if (IsRequestSource || IsResponseSource) {
        return GetContextDoc();
        }
        return null;
    }

    protected internal virtual XmlNode GetXPathNode(Context ctx) {
        return ctx.ExpectNode(InputXPath);
    }

    public virtual string GetXPathString(Context ctx) {
        if (InputXPath == null) {
        throw new InvalidOperationException("Input selector is not configured as an XPath");
        }
        return ctx.ExpectString(InputXPath);
    }

    protected internal virtual XmlNode GetDocumentNode(Context ctx) {
        return GetDocumentNode(ctx, GetContextDoc());
    }
    protected internal virtual XmlNode GetDocumentNode(Context ctx, string docName) {
        // A missing document raises EmptyResultException naming it. A present document yields its
        // root element, not the document node.
        DocumentInstance doc = ctx.Get(docName);
        if (doc == null) {
        throw new EmptyResultException
            ("Input document '" + docName + "' isn't in the context");
        }
        XmlDocument d = doc.GetDOM();
        return  d.DocumentElement;
    }
    private void Configure(AgentConfig conf, XmlNode root) {
        int selectorNum = 0;
        for (XmlNode n = root.FirstChild; n != null; n = n.NextSibling) {
        if (NodeSupport.GetNodeType(n) != (short) System.Xml.XmlNodeType.Element ||
            !"http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(n))) {
        continue;
        }
        string name = n.LocalName;
        if ("xpath".Equals(name)) {
        selectorNum++;
        // Each recognised child raises the count, and a later xpath replaces an earlier one.
        InputXPath = TransformFacility.NewXPath(conf, (XmlElement) n);
        }
        else if ("document".Equals(name)) {
        selectorNum++;
        InputDoc = conf.GetRequiredAttr((XmlElement) n, null, "name", "input document");
        // The required-attribute lookup can return null, so trimming is guarded.
        if (InputDoc != null) {
        InputDoc = InputDoc.Trim();
        }
        }
        else if ("request".Equals(name)) {
        selectorNum++;
        IsRequestSource = true;
        }
        else if ("response".Equals(name)) {
        selectorNum++;
        IsResponseSource = true;
        }
        }

        // For example, an xpath and a request child give a count of 2 and an error, yet both
        // settings remain in effect.
        switch (selectorNum) {
        case 0:
        conf.ReportError(AgentConfig_Constants.ERROR, root, null,
            "An ap:xpath node selector is required for {0}", root.Name);
        break;
        case 1:
        break;
        default:
        conf.ReportError(AgentConfig_Constants.ERROR, root, null,
            "Only one of ap:xpath or ap:document is allowed as a child of {0}",
            root.Name);
        break;
        }
    }

    public virtual void CheckCanTransform(AgentConfig conf, XmlNode root) {
        string type = null;
        if (IsRequestSource) {
        type = "request";
        }
        else if (IsResponseSource) {
        type = "response";
        }
        // Request and response selectors cannot be transform targets, so the error points to the
        // document form.
        if (type != null) {
        conf.ReportError(AgentConfig_Constants.ERROR, root, null,
            "No transformation can be applied to the input selector {0}.  Use document=''{0}''",
            type);
        }
    }

    public override string ToString() {
        if (InputXPath != null) {
        return InputXPath.ToString();
        }
        return GetContextDoc();
    }

    private string GetContextDoc() {
        // If both flags are set, request is chosen.
        if (IsRequestSource) {
        return "request";
        }
        if (IsResponseSource) {
        return "response";
        }
        return InputDoc;
    }
}
}
