/*
 * Runs a configured transformation as an agent action. It selects an input node from the request
 * context, transforms it either with an XSLT template or by simply wrapping it as a document, and
 * stores the result through an OutputSelector. Before storing, Notify removes any
 * ap:createContextDocument elements from the top level of the result and adds each one's first
 * child as its own named context document. A reference action skips configuration, and its
 * GetSynopsis defers to the resolved action. When Configure could not build Input or Output,
 * Notify returns a processing fault instead of running.
 */
using System;
using System.Xml;
using System.Xml.Xsl;

using BrileRix.DOM;
using BrileRix.System_Mappings.Xml_Mappings;

using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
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
    public class TransformAction : Action {
        private const string PKG_NAME = "com.brilerix.agent.transform";
        private static readonly string CLS_NAME = Support.ToString (PKG_NAME) + ".TransformAction";
        private static Logger Logger = Logger.GetLogger (CLS_NAME);

        private InputSelector Input;
        private OutputSelector Output;

        /// <summary>
        /// Stays null when there is no ap:transformation child, and EvaluateTransform treats null
        /// as the pass-through case.
        /// </summary>
        private Transform Transform;

        private string Synopsis;

        /// <summary>
        /// One parser setup, shared by all instances, used to read XSLT output bytes back into a
        /// document.
        /// </summary>
        private static readonly ParserFeatures XformParser = new ParserFeatures ();

        static TransformAction () {
            XformParser.SetBrileRixParser (true);
        }

        public TransformAction (AgentConfig conf, XmlNode root) : base (conf, root) {
            if (!IsAnyReference ())
                Configure (conf, root);
        }

        public override string GetSynopsis () {
            if (IsAnyReference ())
                return Resolve ().GetSynopsis ();

            // Built once and then cached, for example as transform, the input synopsis, to, and
            // the output synopsis joined by spaces.
            if (Synopsis == null) {
                Synopsis = "transform " + Support.ToString (Input.GetSynopsis ()) + " to "
                 + Support.ToString (Output.GetSynopsis ());
            }

            return Synopsis;
        }

    public override Result Notify (Context ctx) {
        // desc collects one or both problems. When only Output is null, desc starts as null, and
        // the concatenation yields just the output message.
        if (Input == null || Output == null) {
            string desc = null;
            if (Input == null)
                desc = "Transform input is null! ";

            if (Output == null)
                desc += "Transform output is null!";


            Exception exc = new InvalidOperationException (desc);
            return ctx.SetProcessingFault (this, "Server.InternalError", exc,
             "Transform wasn't properly configured before use.", null);
        }

        try {

            DocumentInstance doc = EvaluateTransform (ctx, Input, Transform);
            XmlElement root = doc.GetDOM().DocumentElement;

            XmlNode next = null;
            // next is read before the body runs, because removing el from root would otherwise end
            // the walk at that node.
            for (XmlNode node = root.FirstChild; node != null; node = next) {
                next = node.NextSibling;

                if (node.NodeType != XmlNodeType.Element)
                    continue;

                XmlElement el = (XmlElement) node;
                // Only direct children of the result's root element are checked; a nested
                // createContextDocument element stays in the output.
                if (!"http://namespace.brilerix.com/amf".Equals(el.NamespaceURI) || !"createContextDocument".Equals(el.LocalName))
                    continue;

                XmlAttribute refName = el.GetAttributeNode ("name");
                if (refName == null) {
                    throw new XsltException ("No name given for context document to be created.", null);
                }

                // A name with an unknown prefix raises QName.UnknownNamespaceException, which is
                // caught below as a processing fault.
                QName cxname = new QName (refName);

                // Only the first child element becomes the new document; any further children are
                // discarded along with el.
                XmlElement childDoc = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement (el, null);
                if (childDoc == null)
                    throw new XsltException (JMessageFormat.Format ("Context document {0} would be empty.", cxname), null);

                XmlDocument cxdoc = DocumentInstanceFactory.NewDocument ();

                cxdoc.appendChild (XMLUtils.ImportNode (childDoc, cxdoc));
                // The directive is removed so it does not reach the stored output.
                root.removeChild (el);
                ctx.Add (cxname, DocumentInstanceFactory.Create (cxdoc, false));
            }

            Output.Store (ctx, doc);

        } catch (EmptyResultException exc) {
            ctx.SetErrorStatus (this, "Client.InvalidDocument", exc,
             "No data for transformation.", null);
        } catch (XsltException exc) {
            return ctx.SetProcessingFault (this, "Server.UnexpectedException", exc,
             "Error executing transform action.", null);
        } catch (QName.UnknownNamespaceException exc) {
            return ctx.SetProcessingFault (this, "Server.UnexpectedException", exc,
             "Error creating context document.", null);
        }

        return Result.CONTINUE_PHASE;
    }

    private void Configure (AgentConfig conf, XmlNode root) {
        XmlNode node = conf.GetRequiredChild (root, "http://namespace.brilerix.com/amf",  "input",  "transformation input");
        if (node != null) {
            Input = new InputSelector (conf, node);
        }

        node = conf.GetRequiredChild (root, "http://namespace.brilerix.com/amf",  "output",  "transformation output");
        if (node != null) {
            Output = new OutputSelector (conf, node);
        }

        string name = null;
        for (node = root.FirstChild; node != null; node = node.NextSibling) {
            if (node.NodeType != XmlNodeType.Element || !"http://namespace.brilerix.com/amf".Equals(node.NamespaceURI) || (name = node.LocalName) == null)
                continue;

            if (name.Equals ("transformation")) {
                // The Transform is given the action element root, and the loop only checks that a
                // transformation child exists. With several such children, each builds a new
                // Transform and the last one is kept.
                Transform = new Transform (conf, root);
                continue;
            }
        }
    }

    /// <summary>
    /// At FINER logging this dumps the selected node before the transform and the document after
    /// it, and captures the XSLT trace. At other levels trace and the writers stay null and are not
    /// touched.
    /// </summary>
    public static DocumentInstance EvaluateTransform (Context ctx, InputSelector input, Transform tran) {
        IdentityTransformer trace = null;
        if (Logger.IsLoggable (Level.FINER))
            trace = XSLTFactory.NewIdentityTransformer ();

        XmlNode selectedNode = input.Evaluate (ctx);

        if (Logger.IsLoggable (Level.FINER)) {
            try {
                Logger.Log (Level.FINER, "Selected node before transform:\n{0}\n", StringSupport.CreateString (trace.TransformToBytes (selectedNode)));
            } catch (Exception exc) {
                Logger.Log (Level.SEVERE, "Failed to transform node for log: {0}", exc.ToString ());
            }
        }

        DocumentInstance transformed = null;
        // Native xml transform (i.e. no ap:xslt)
        if (tran == null) {
            XmlDocument doc;
            // A selected document is passed on directly; any other node is imported into a new
            // document and becomes its root.
            if (selectedNode is XmlDocument) {
                doc = (XmlDocument) selectedNode;
            } else {
                doc = DocumentInstanceFactory.NewDocument ();
                selectedNode = XMLUtils.ImportNode (selectedNode, doc);
                doc.appendChild (selectedNode);
            }
            transformed = DocumentInstanceFactory.Create (doc, false);
        } else {
            // XSLT template:
            byte[] results = null;
            JPrintWriter pw = null;
            JStringWriter sw = null;
            if (Logger.IsLoggable (Level.FINER)) {
                sw = new JStringWriter ();
                pw = new JPrintWriter (sw, true);
            }
            // pw is null unless FINER logging is enabled.
            results = tran.Evaluate (ctx, selectedNode, pw);
            if (Logger.IsLoggable (Level.FINER)) {
                Logger.Log (Level.FINER, "XSLT trace:\n{0}", sw.ToString ());
            }

            try {
                // A parse failure is logged together with the raw output and rethrown as
                // XsltException, which Notify turns into a Server.UnexpectedException fault.
                transformed = DocumentInstanceFactory.Create (results, null, false, XformParser);
            } catch (Exception exc) {
                Logger.Log (Level.SEVERE, "Unable to create document instance for transform output: {0}", exc.ToString ());
                Logger.Log (Level.SEVERE, "The output of the transform is:");
                Logger.Log (Level.SEVERE, StringSupport.CreateString (results));
                throw new XsltException ("Transformation failed to produce valid XML: " + Support.ToString(exc.ToString()), null);

            }
        }

        if (Logger.IsLoggable (Level.FINER)) {
            try {
                Logger.Log (Level.FINER, "Selected node after transform:\n{0}\n", StringSupport.CreateString (trace.TransformToBytes (transformed.GetDOM ())));
            } catch (Exception exc) {
                Logger.Log (Level.SEVERE, "Failed to transform node for log: {0}", exc.ToString ());
            }
        }
        return transformed;
    }
    }
}
