/*
 * Builds an input transform from a configuration element and runs it against a request context.
 * The constructor reads the element's ap:input or ap:inputNode child into Selector, and falls back
 * to a selector named "request" when neither is present. Evaluate and EvaluateToDocumentInstance
 * then choose the input node with Selector and pass it, with the context, to the base-class
 * overloads that take both.
 */
using System;
using System.Xml;
using System.Xml.Xsl;

using BrileRix.DOM;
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
    public class InputTransform : Transform {
        private const string PACKAGE_NAME = "com.brilerix.agent.transform";

        private static readonly string CLASS_NAME = Support.ToString(PACKAGE_NAME) + ".InputTransform";
        private static Logger Logger = Logger.GetLogger (CLASS_NAME);

        protected internal InputSelector Selector;

    public InputTransform (AgentConfig conf, XmlNode root) : base (conf, root) {
        Configure (conf, root);
    }

    /// <summary>
    /// Selector is assigned by Configure on every constructor path, including the fallback, so it
    /// is non-null here even when configuration reported errors.
    /// </summary>
    public virtual byte [] Evaluate (Context ctx) {
        return Evaluate (ctx, Selector.Evaluate (ctx));
    }

    public virtual DocumentInstance EvaluateToDocumentInstance (Context ctx) {
        return EvaluateToDocumentInstance (ctx, Selector.Evaluate (ctx));
    }

    private void Configure (AgentConfig conf, XmlNode root) {
        for (XmlNode node = root.FirstChild; node != null; node = node.NextSibling) {
            // Only element children in the amf namespace count; text, comments and elements from
            // other namespaces are skipped.
            if (node.NodeType != XmlNodeType.Element || !"http://namespace.brilerix.com/amf".Equals(node.NamespaceURI))
                continue;

            string name = node.LocalName;
            if ("input".Equals (name)) {
                // A second input specifier of either kind is reported and ignored, so the first
                // one found wins.
                if (Selector != null) {
                    conf.ReportError (AgentConfig_Constants.ERROR, root, null,
                     "only one ap:input specifier is allowed as a child of {0}", root.Name);
                } else
                    Selector = TransformFacility.NewInputSelector (conf, node);
                continue;
            }

            // ap:inputNode supplies an XPath expression directly instead of a full input selector
            // element.
            if ("inputNode".Equals (name)) {
                if (Selector != null) {
                    conf.ReportError (AgentConfig_Constants.ERROR, root, null,
                     "only one ap:input specifier is allowed as a child of {0}", root.Name);
                } else
                    Selector = new InputSelector (TransformFacility.NewXPath (conf, (XmlElement)node));
                continue;
            }
        }
        if (Selector == null)
            Selector = new InputSelector ("request");

        // Tform comes from the base class; a missing transformation is only reported, and
        // construction still completes.
        if (Tform == null) {
            conf.ReportError (AgentConfig_Constants.ERROR, root, null, "missing an ap:transformation specifier to {0}", root.Name);
        }
    }
    }
}
