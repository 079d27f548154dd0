/*
 * Wraps an XSLT stylesheet declared in the agent configuration and applies it to XML input. The
 * constructor finds the transformation element, either the given node itself or a required child
 * of it. It then parses that element's xslt child into reusable templates and records the
 * stylesheet's output encoding. Each evaluation builds a fresh transformer that applies the
 * omit-XML-declaration flag and runs it through the context to produce bytes.
 * EvaluateToDocumentInstance parses those bytes into a document and turns parse or IO failures
 * into XSLT exceptions.
 */
namespace BrileRix.AgentNS.Transform {
    using Level=BrileRix.Logging.Level;
    using IO=BrileRix.Framework.IO;
    using P=BrileRix.Framework.Support;
    using Logger=BrileRix.Logging.Logger;
    using ErrorList=BrileRix.Xmlaccess.Utils.ErrorList;
    using Xml=BrileRix.Xmlaccess.Xml;

    ///<summary>
    ///Description of a transform extension
    ///</summary>
    public class Transform:AgentConfigItem {
        const string PACKAGE_NAME="com.brilerix.agent.transform";
        static readonly string CLASS_NAME=P.ToString(Transform.PACKAGE_NAME) + ".Transform";
        static Logger Logger=Logger.GetLogger(Transform.CLASS_NAME);

        /// <summary>
        /// Assigned only by SetTransform, and left unset when the required nodes are missing or the
        /// stylesheet fails to parse.
        /// </summary>
        protected internal BrileRix.Xmlaccess.XSLTTemplates Tform;
        bool OmitXMLDecl;
        /// <summary>
        /// Taken from the stylesheet's own output properties at configuration time, not from any
        /// evaluation.
        /// </summary>
        string Encoding;

        public Transform(AgentConfig conf, System.Xml.XmlNode root) : base(conf, root) { _AP_Init();
            // Configure runs after _AP_Init, so OmitXMLDecl is still false when SetTransform
            // builds its transformer to read the encoding.
            Configure(conf, root);
        }

        public virtual bool GetOmitXMLDecl() {
            return OmitXMLDecl;
        }

        public virtual void SetOmitXMLDecl(bool omit) {
            OmitXMLDecl=omit;
        }

        public virtual string GetEncoding() {
            return Encoding;
        }

        public virtual byte[] Evaluate(Context ctx, System.Xml.XmlNode input) {
            return Evaluate(ctx, input, null);
        }

        public virtual byte[] Evaluate(Context ctx, System.Xml.XmlNode input, IO.JPrintWriter pw) {
            // A new transformer per call means the trace writer added below affects only this
            // evaluation.
            BrileRix.Xmlaccess.XSLTTransformer tformer = NewTransformer(ctx);
            if (pw != null) {
                tformer.AddTracePrintWriter(pw);
            }
            byte[] result=ctx.TransformToBytes(tformer, input);
            return result;
        }

        public virtual BrileRix.Xmlaccess.DocumentInstance EvaluateToDocumentInstance(Context ctx, System.Xml.XmlNode input) {
            try {
                byte[] bytes=Evaluate(ctx, input);

                return BrileRix.Xmlaccess.DocumentInstanceFactory.Create(bytes, null, false,
                    BrileRix.Xmlaccess.ParserFeatures.AP_INCREMENTAL);
            }catch(System.Xml.XmlException e){
                // Output bytes that aren't well-formed XML surface as an XsltException carrying
                // the parser's message; an IOException is wrapped the same way.
                System.Exception t=new System.Xml.Xsl.XsltException("Transformation failed to generate a well-formed XML document: " + P.ToString(e.Message), null);
                throw t;
            }catch(System.IO.IOException e){
                System.Exception t=new System.Xml.Xsl.XsltException("Transformation failed to generate a valid XML document: " + P.ToString(e.ToString()), null);
                throw t;
            }
        }

        BrileRix.Xmlaccess.XSLTTransformer NewTransformer(Context ctx) {
            BrileRix.Xmlaccess.XSLTTransformer tformer=Tform.NewTransformer();
            
            string omit = null;
            if(OmitXMLDecl){
                omit = "yes";
            }else{
                omit = "no";
            }
            // The flag maps to the standard XSLT output values "yes" or "no".
            tformer.SetOutputProperty("omit-xml-declaration", omit);

            return tformer;
        }

        void Configure(AgentConfig conf, System.Xml.XmlNode node) {
            System.Xml.XmlNode transfNode=null;
            
            // Accepts either the transformation element itself or a parent that must contain one.
            if (Xml.DOM.IsNodeNamed(node, "http://namespace.brilerix.com/amf", "transformation")) {
                transfNode=node;
            } else{
                // find transformation node
                transfNode=conf.GetRequiredChild(node, "http://namespace.brilerix.com/amf", "transformation", "transformation method");
            }
            
            // With no transformation node found, configuration ends and Tform stays unset.
            if (transfNode == null) {
                return;
            }
                       
            SetTransform(conf, transfNode);
        }

        protected internal virtual BrileRix.Xmlaccess.XSLTTemplates SetTransform(AgentConfig conf, System.Xml.XmlNode node) {
            BrileRix.Xmlaccess.XSLTTemplates result=null;
            
            try{
                if (node == null) {
                    return null;
                }
                
                System.Xml.XmlNode xsltTypeNode=BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(node, "http://namespace.brilerix.com/amf");              

                // The first child element in the amf namespace must be an xslt element; otherwise
                // the method returns without setting Tform.
                if (! conf.IsRequiredNode(node, xsltTypeNode, "http://namespace.brilerix.com/amf",
                    "xslt", "stylesheet type")) {
                    return null;
                }
            
                Tform=BrileRix.AgentNS.Transform.TransformFacility.ParseXSLTTransformation(xsltTypeNode);
            
                //get the encoding from the xslt template 
                BrileRix.Xmlaccess.XSLTTransformer transformer=NewTransformer(null);
                Encoding=transformer.GetOutputProperty("encoding");
            
            }catch(System.Xml.Xsl.XsltException ex){
                // Stylesheet errors are reported to the configuration instead of thrown, so
                // construction still completes.
                conf.ReportError(AgentConfig_Constants.ERROR, node, null, "invalid stylesheet for {0}: {1}",
                     new object[]{node.Name, ex.ToString()});
            }        
            
            return result;
        }
        private void _AP_Init()
        {
            OmitXMLDecl = false;
        }
    }
}
