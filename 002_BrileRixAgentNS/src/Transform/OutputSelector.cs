/*
 * Decides where a transform result goes in a request context: either under a named context
 * document, or at an XPath destination inside an existing document. The configuration constructor
 * reads an ap:xpath or ap:document child and registers the selector with TransformFacility, whose
 * process step later calls Compile; Compile turns an XPath that names only a document into a plain
 * document target. Store then dispatches on whichever target is set. For document targets it wraps
 * a bare node in a new document; for XPath targets it imports the node into the destination's
 * document, and OutputMode chooses between replacing a same-named child and appending.
 */
using System;
using System.Xml;

using BrileRix.Framework.Text;

using BrileRix.System_Mappings.Xml_Mappings;

using BrileRix.Framework;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Logging;
using BrileRix.Instruments;

using Logger = BrileRix.Logging.Logger;
using ErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
using XmlNode = System.Xml.XmlNode;
using XmlElement = System.Xml.XmlElement;
using XmlDocument = System.Xml.XmlDocument;


namespace BrileRix.AgentNS.Transform {

    public class OutputSelector : AgentConfigItem {
        private const string PACKAGE_NAME = "com.brilerix.agent.transform";
        private static readonly string CLASS_NAME = Support.ToString(PACKAGE_NAME) + ".OutputSelector";
        private static Logger Logger = Logger.GetLogger (CLASS_NAME);

        /// <summary>
        /// Store, GetSynopsis and ToString test OutputXPath before OutputDoc, so OutputXPath wins
        /// when both are set.
        /// </summary>
        protected internal XPathDestination OutputXPath;
        protected internal QName OutputDoc;
        /// <summary>
        /// Bit flags from XPathDestinationFactory (MODE_REPLACE, MODE_APPEND). When it is left at
        /// 0, an XPath store throws InvalidOperationException.
        /// </summary>
        protected internal int OutputMode;
        /// <summary>
        /// Filled on the first GetSynopsis call and returned unchanged afterwards.
        /// </summary>
        private string Synopsis;

    public OutputSelector (AgentConfig conf, XmlNode root) : base (conf, root) {
        Synopsis = null;
        Configure (conf, root);
        // The facility records the selector only while its selector list exists, which is during
        // configuration; Compile is run on it later.
        TransformFacility.AddOutputSelector (this);
    }

    /// <summary>
    /// The programmatic constructors skip Configure and are not registered with TransformFacility,
    /// so the facility's process step does not compile them.
    /// </summary>
    public OutputSelector (string document)
        : base (null) {
        Synopsis = null;
        // A plain string becomes a QName with a null namespace.
        OutputDoc = new QName ((string) null, document);
    }

    public OutputSelector (QName document)
        : base (null) {
        Synopsis = null;
        OutputDoc = document;
    }

    public OutputSelector (XPathDestination expr)
        : base (null) {
        Synopsis = null;
        OutputXPath = expr;
    }

    public virtual string GetSynopsis () {
        if (Synopsis == null) {
            if (OutputXPath != null) {
                Synopsis = OutputXPath.ToString ();
            } else {
                Synopsis = "document::" + Support.ToString (OutputDoc);
            }
        }

        return Synopsis;
    }

    public virtual void Store (Context ctx, XmlNode node) {
        if (node == null)
            throw new InvalidOperationException ("OutputSelector was asked to store a null Node.  Did your transformation or xpath fail?");

        if (OutputXPath != null) {
            XpathImport (ctx, node);
        } else if (OutputDoc != null) {
            // A bare node is copied into a fresh document, so the context receives a whole
            // document instance.
            XmlDocument doc = DocumentInstanceFactory.NewDocument ();
            doc.AppendChild (XMLUtils.ImportNode (node, doc));
            DocImport (ctx, DocumentInstanceFactory.Create (doc, false));
        } else {
            throw new InvalidOperationException ("OutputSelector hasn't been configured!");
        }
    }

    public virtual void Store (Context ctx, DocumentInstance inst) {
        if (inst == null)
            throw new InvalidOperationException ("OutputSelector was asked to store a null Document.  Did your transformation or xpath fail?");

        if (OutputXPath != null) {
            // For XPath targets, only the document element of the instance is inserted.
            XpathImport (ctx, inst.GetDOM ().DocumentElement);
        } else if (OutputDoc != null) {
            DocImport (ctx, inst);
        } else {
            throw new InvalidOperationException ("OutputSelector hasn't been configured!");
        }
    }

    private void DocImport (Context ctx, DocumentInstance inst) {
        ctx.Add (OutputDoc, inst);
    }

    /// <summary>
    /// The destination element is found by evaluating OutputXPath against the context on each
    /// store, so it reflects the context's current documents.
    /// </summary>
    private void XpathImport (Context ctx, XmlNode node) {
        XmlElement el = null;
        el = ctx.Evaluate (OutputXPath);

        XmlDocument doc = el.OwnerDocument;
        XmlNode src = node;

        // A node from another document must be imported before it can be inserted into the
        // destination's document.
        if (!doc.Equals (node.OwnerDocument))
            src = XMLUtils.ImportNode (node, doc);

        // Replace mode swaps out the first child whose name matches the stored node, and appends
        // when none matches. If both mode bits are set, replace takes precedence.
        if ((OutputMode & XPathDestinationFactory.MODE_REPLACE) != 0) {
            XmlNode repl = null;
            for (repl = el.FirstChild; repl != null; repl = repl.NextSibling) {
                if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNameEqual (node, repl)) {
                    el.replaceChild (src, repl);
                    break;
                }
            }

            // repl is null here only when the loop ran to the end without finding a match.
            if (repl == null)
                el.appendChild (src);

        } else if ((OutputMode & XPathDestinationFactory.MODE_APPEND) != 0) {
            el.appendChild (src);
        } else
            throw new InvalidOperationException ("update mode wasn't specified for xpath destination on output selector");
    }

    private void Configure (AgentConfig conf, XmlNode root) {
        // count tallies both ap:xpath and ap:document children, so the switch below can demand
        // exactly one. With several, each parsed child overwrites its field, and the last one is
        // kept.
        int count = 0;
        for (XmlNode node = root.FirstChild; node != null; node = node.NextSibling) {
            if (node.NodeType != XmlNodeType.Element || !"http://namespace.brilerix.com/amf".Equals(node.NamespaceURI))
                continue;

            string name = node.LocalName;
            if ("xpath".Equals (name)) {
                count++;
                OutputXPath = conf.ParseXPathDestination ((XmlElement) node);
                // A failed parse leaves OutputMode unchanged.
                if (OutputXPath == null)
                    continue;

                OutputMode = TransformFacility.ParseXPathDestMode (conf, (XmlElement)node);
                continue;
            }

            if ("document".Equals (name)) {
                count++;
                string _name = conf.GetRequiredAttr ((XmlElement) node, null, "name", "output document");
                if (_name != null) {
                    _name = _name.Trim ();
                    // A colon marks a prefixed name, which is resolved against the namespaces in
                    // scope at the ap:document node. An unknown prefix is reported, and that name
                    // is not used.
                    if (_name.IndexOf (':') >= 0) {
                        try {
                            OutputDoc = new QName (_name, node);
                        } catch (QName.UnknownNamespaceException unnamedexc) {
                            conf.ReportError (AgentConfig_Constants.ERROR, node, unnamedexc,
                                              "Unknown prefix in document name", _name);
                            continue;
                        }
                    } else {
                        OutputDoc = new QName ((string) null, _name);
                    }
                }
                continue;
            }
        }

        switch (count) {
        case 0:
            conf.ReportError (AgentConfig_Constants.ERROR, root, null, "An ap:xpath node selector is required for {0}", root.Name);
            break;
        case 1:
            break;
        default:
            conf.ReportError (AgentConfig_Constants.ERROR, root, null, "Only one of ap:xpath or ap:document is allowed as a child of {0}", root.Name);
            break;
        }
    }

    /// <summary>
    /// Called by the facility's process step. An XPath with a document and no child steps becomes a
    /// document target, so Store passes the result to ctx.Add under that name instead of inserting
    /// it inside an element, and OutputMode is no longer consulted.
    /// </summary>
    public virtual void Compile (AgentConfig conf) {
        if ((OutputXPath != null) && OutputXPath.HasDocument() && !OutputXPath.HasChildSteps()) {
            OutputDoc = OutputXPath.GetDocument();
            OutputXPath = null;
        }
    }

    public override string ToString () {
        if (OutputXPath != null)
            return OutputXPath.ToString ();
        else if (OutputDoc != null)
            return OutputDoc.ToString ();

        return "(none)";
    }
    }
}
