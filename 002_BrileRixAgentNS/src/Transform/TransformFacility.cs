/*
 * Connects document transformation to agent configuration, and provides static helpers that the
 * other transform classes use to parse their elements. StartConfigSteps must run first, to create
 * the shared OutputSelectors list. ConfigReadStep then creates and registers a TransformAction for
 * each ap:transform element it finds, and those actions' OutputSelectors add themselves to the
 * list. ConfigProcessStep compiles every selector in the list before EndConfigSteps drops it. The
 * helpers report problems to AgentConfig and return null or 0 instead of throwing.
 */
using System;
using System.Xml;
using System.Xml.Xsl;

using BrileRix.Framework;
using BrileRix.Framework.Text;
using BrileRix.Util.Text;
using BrileRix.Framework.Util;
using BrileRix.DOM;

using BrileRix.System_Mappings.Xml_Mappings;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Instruments;

using Logger = BrileRix.Logging.Logger;
using ErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
using XmlNode = System.Xml.XmlNode;
using XmlElement = System.Xml.XmlElement;

namespace BrileRix.AgentNS.Transform {
    public class TransformFacility : Facility, ExtensionConfig {

        private const string CLASS_LOCAL = "TransformFacility";

        private const string FACILITY_NAME = Package.NAME;
        private const string FACILITY_DESC = "XML Document Transformation";
        private const string FACILITY_VER = "0.1";
        private static readonly string CLASS_NAME = Support.ToString (FACILITY_NAME) + "." + Support.ToString (CLASS_LOCAL);
        private static readonly string TRANSFORM_XPATH = ".//" + "ap" + ":transform";

        private static Logger Logger = Logger.GetLogger (CLASS_NAME);
        private static TextManager Errors = Package.Errors;

        /// <summary>
        /// Static, so it is shared by every facility instance; it is non-null only between
        /// StartConfigSteps and EndConfigSteps.
        /// </summary>
        private static IJList OutputSelectors;


    public TransformFacility () : base (FACILITY_NAME, FACILITY_DESC, FACILITY_VER) { }

    public override void Initialize (Backplane bp) {}

    public override void InitializationComplete () {}

    public override ExtensionConfig GetConfigurator () {
        return this;
    }

    public override string GetVersion () {
        return "1.0";
    }

    public virtual void StartConfigSteps (AgentConfig conf) {
        OutputSelectors = new JArrayList();
    }

    public virtual void EndConfigSteps (AgentConfig conf) {
        OutputSelectors = null;
    }


    public virtual void ConfigReadStep (AgentConfig newConf, XmlNode configDoc, ConfigStep step) {

        // The relative path .//ap:transform matches descendants at any depth below configDoc.
        NodeIterator ni = newConf.GetNodeIterator (configDoc, TRANSFORM_XPATH);

        XmlNode node;
        if (ni != null) {
            while ((node = ni.NextNode()) != null) {
                TransformAction a = new TransformAction (newConf, node);
                newConf.RegisterAction(a);
            }
        }

    }

    public virtual void ConfigProcessStep (AgentConfig newConf, ConfigStep step) {
        // Requires StartConfigSteps to have run first; otherwise OutputSelectors is null here.
        IJIterator itr = OutputSelectors.Iterator();
        while (itr.HasNext())
            ((OutputSelector) itr.Next()).Compile(newConf);
    }

    internal static void AddOutputSelector(OutputSelector selector) {
        // Outside configuration the list is null, and the selector is silently not recorded.
        if (OutputSelectors != null)
            OutputSelectors.Add(selector);
    }

    public virtual void ConfigurationComplete (AgentConfig newConf) { }

    public virtual void ConfigurationAbort (AgentConfig newConf) { }

    public static bool IsXPathNode (XmlNode node) {
        return BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed (node, "http://namespace.brilerix.com/amf",  "xpath");
    }

    public static XPathExpression NewXPath (AgentConfig conf, XmlElement el) {
        // An element from another namespace yields null instead of an error.
        if (!"http://namespace.brilerix.com/amf".Equals(el.NamespaceURI))
            return null;

        return conf.ParseXPathExpression (el);
    }

    /// <summary>
    /// Returns 0 when the element is not ap:xpath, lacks the mode attribute, or has a mode that
    /// fails to parse; only the last case is reported here.
    /// </summary>
    public static int ParseXPathDestMode(AgentConfig conf, XmlElement el) {
        int mode = 0;
        if (!BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed (el, "http://namespace.brilerix.com/amf",  "xpath"))
            return mode;

        string str = conf.GetRequiredAttr (el, null,  "mode",  "xpath destination update mode");
        if (str == null)
            return mode;

        try {
            mode = XPathDestinationFactory.ParseMode (str);
        } catch (XsltException exc) {
            conf.ReportError (AgentConfig_Constants.ERROR, el, null,  "{0}", exc);
        }

        return mode;
    }

    public static InputSelector NewInputSelector (AgentConfig conf, XmlNode root) {
        if (root == null)
            return null;

        return new InputSelector (conf, root);
    }

    public static bool IsTransformMethodNode (XmlNode node) {
        return BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed (node, "http://namespace.brilerix.com/amf",  "xslt");
    }

    public static XSLTTemplates NewTransform (AgentConfig conf, XmlNode node) {
        if (node == null)
            return null;

        // The stylesheet must sit in an ap:xslt child. If it is absent, GetRequiredChild reports
        // the problem and this method returns null.
        XmlNode xslNode = conf.GetRequiredChild (node, "http://namespace.brilerix.com/amf",  "xslt",  "stylesheet type");

        if (xslNode == null)
            return null;

        try {
            return ParseXSLTTransformation (xslNode);
        } catch (XsltException exc) {
            conf.ReportError (AgentConfig_Constants.ERROR, xslNode, null, Errors.GetString ("invalid-xslt-1"), exc.Message);
            return null;
        }
    }

    public static InputTransform NewInputTransform (AgentConfig conf, XmlNode node) {
        if (node == null)
            return null;

        return new InputTransform (conf, node);
    }

    /// <summary>
    /// The parent node is serialized to text and parsed again as a standalone document, so the
    /// stylesheet has its own DOM before compiling. Any parse failure surfaces as XsltException.
    /// </summary>
    public static XSLTTemplates ParseXSLTTransformation (XmlNode parent) {
        DocumentInstance xstyle;
        try {
            xstyle = DocumentInstanceFactory.Create (StringSupport.GetBytes (XMLUtils.GetNodeString (parent)), false);
        } catch (Exception exc) {
            throw new XsltException (exc.Message, null);
        }

        return XSLTFactory.NewTemplates (xstyle.GetDOM ());
    }
    }
}
