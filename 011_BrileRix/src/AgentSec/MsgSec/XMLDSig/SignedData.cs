using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

using BrileRix.AgentNS;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.Common.MsgSec.XmlEnc;
using BrileRix.DOM;
using BrileRix.Framework.Lang;
using static BrileRix.Framework.Support;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Security.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
	/// <summary><p>
	/// A Serializable representation of the child of the
	/// &lt;agent:securityPolicies> element.</p>
	///
	/// <p>
	/// XML Signature may be used to sign any combination of MIME
	/// attachments and the main SOAP message. This allows a person
	/// to write security policies which sign any combination of the
	/// attachments and the SOAP message.</p>
	///
	/// <p>
	/// Toward this end, the schema of this element includes three
	/// extensions, <code>ap:elementID</code>, <code>ap:xpath</code>,
	/// and <code>ap:attachmentSpec</code>, which allow a person'a XML
	/// Schema to specify exactly which parts of the message are to be
	/// signed.</p>
	///
	/// <p>
	/// Note that this class relies on the model provided by the
	/// engine to check whether multiple <code>&lt;signedData></code>
	/// elements are present. For this release, at most a single
	/// <code>&lt;signedData></code> element may appear within a
	/// <code>&lt;securityPolicies></code> element, and for the Document
	/// mode, a single <code>&lt;signedData></code> element should
	/// appear within each <code>&lt;document></code> element.
	/// <code>SignedData</code> was added for release 2.7.</p></summary>
	///
	/// <seealso cref="SignedRule"/>
	public class SignedData:Validatable
	{
		private const String ATTACHMENT_SPECS_XPATH="./ap:attachmentSpec";
		private const String ELEMID_SPECS_XPATH="./ap:elementID";
		private const String XPATH_SPECS_XPATH="./ap:xpath";
		private const String SOAP_BODY_XPATH="./soapenv:Envelope/soapenv:Body";
		private const String SOAP_HEADER_XPATH="./soapenv:Envelope/soapenv:Header";
		private const String DEFAULT_SELECTOR_XPATH="./soapenv:Envelope/soapenv:Body";
		private const String MIME_TYPE_ATTR="mimeType";
		private const String NAME_ATTR="name";
		private const String REF_ATTR="ref";
		private const String TAB1="    ";
		public const String SIGNED_DATA_TAG="signedData";

		private static readonly String CLASS_NAME=(String.Intern("com.brilerix.agent.msgsec.xmldsig."+"SignedData"));

        private static readonly string DEFAULT_DECRYPT_SELECTOR_XPATH = 
            "./soapenv:Envelope/soapenv:Body" + "//xenc:EncryptedData";

		private static Logger Logger=Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors=Package.Errors;
		private static String NL=JSystem.GetProperty("line.separator");
		private static readonly String TAB2=TAB1+TAB1;

		private int Mode;
		private IJSet ElementIDs;
		private IJSet XpathExprs;
		private IJSet AttachmentSpecs;
		private XmlElement SignedDataElem;
		private bool HasSpecs;
		private DigSigProvider Provider;

		/// <summary><p> Constructs a <code>signedData</code> object from an XML tag.</p></summary>
		///
		/// <param name="conf">
		///   the environment for error-reporting
		/// </param>
		///
		/// <param name="root">
		///   empty security purpose element in security model DOM
		/// </param>
		///
		/// <param name="m">
		///   which message actor mode
		/// </param>
		public SignedData(AgentConfig conf,XmlElement root,int m)
		{
			// Resets every field first so the sets exist even when root is null and no spec reader
			// runs.
			_AP_Init ();
			Mode = m;
			SignedDataElem = root;

			// With a null root no specs are read, HasSpecs stays false and the default selector is
			// used.
			if (SignedDataElem != null)
			{
				ReadAttachmentSpecs (conf);
				ReadElementIDs (conf);
				ReadXpathExprs ((AgentConfig) conf);
			}

			// default
			if (!HasSpecs)
			{
				// Mode 3 selects encrypted data inside the Body as the default target; every other
				// mode, including the -1 set by _AP_Init, defaults to the whole Body.
				var expr = Mode == 3 ? 
                               DEFAULT_DECRYPT_SELECTOR_XPATH : 
                               DEFAULT_SELECTOR_XPATH;
				XPathExpression xpath=null;

				try {
					xpath = XPathExpressionFactory.Create(expr,
                        XmlEncConstants.STD_ENC_NAMESPACES);
				} catch(XsltException e) {
					conf.ReportError (AgentConfig_Constants.ERROR,
						SignedDataElem, e, Errors,
						"unexpected-xpath-transform-exception",
						new Object[1] {expr});

					// Returning here leaves XpathExprs empty and Provider null, so GetNodes on
					// this instance would fail when resolving element IDs is attempted only if
					// ElementIDs is non-empty, which cannot happen on this path.
					return;
				}
				XpathExprs.Add (xpath);
			}

			DoLogging ();

            // The provider is fetched last; GetNodes needs it only for elementID resolution.
            Provider =(DigSigProvider) ProviderFactory.GetDigSigProvider(null);
		}

		private void ReadAttachmentSpecs (AgentConfig conf) {
			var iter = conf.GetNodeIterator (SignedDataElem,
                     ATTACHMENT_SPECS_XPATH,
                     XmlDsigConstants.STD_SIG_NAMESPACES);
			if (iter == null)
				return;

			// The first bad spec reports an error and stops reading further attachment specs, but
			// specs already added are kept.
			for (XmlElement speced = null; (speced = (XmlElement) iter.NextNode ()) != null; ) {
				String mimeType = speced.GetAttribute (MIME_TYPE_ATTR);
				String name = speced.GetAttribute (NAME_ATTR);

				// Empty attributes are treated as absent, so exactly one of mimeType and name must
				// be non-empty.
				if ("" .Equals (mimeType))
					mimeType = null;

				if ("" .Equals (name))
					name = null;

				if ((mimeType == null && name == null) ||
					(mimeType != null && name != null)) {

					conf.ReportError (AgentConfig_Constants.ERROR, speced,
						null, Errors, "bad-attachment-spec", null);
					return;
				}

				HasSpecs = true;

				StringBuilder  spec = new StringBuilder ();

				// The stored spec is a single key="value" string, for example mimeType="image/png"
				// or name="part1".
				if (mimeType != null)
					spec.Append(MIME_TYPE_ATTR).Append("=\"").
						Append(mimeType).Append("\"");

				if (name != null)
					spec.Append(NAME_ATTR).Append("=\"").
						Append(name).Append("\"");

				AttachmentSpecs.Add(spec.ToString());
			}
		}

		private void ReadElementIDs (AgentConfig conf) {
			var iter = conf.GetNodeIterator (SignedDataElem,
                     ELEMID_SPECS_XPATH,
                     XmlDsigConstants.STD_SIG_NAMESPACES);

			if (iter == null)
				return;

			for (XmlElement sig = null; (sig = (XmlElement) iter.NextNode ()) != null; ) {
				String elemID = sig.GetAttribute(REF_ATTR);

				// A missing ref attribute reads as an empty string, which is rejected here;
				// reading stops at the first bad element.
				if (elemID == null || "".Equals (elemID)) {
                    conf.ReportError(AgentConfig_Constants.ERROR, sig, null, Errors, 
                                     "elementID-no-ref", null);
					return;
				}

				HasSpecs = true;
				ElementIDs.Add (elemID);
			}
		}

		private void ReadXpathExprs (AgentConfig conf) {
			var iter = conf.GetNodeIterator (SignedDataElem,
                     XPATH_SPECS_XPATH,
                     XmlDsigConstants.STD_SIG_NAMESPACES);
			if (iter == null)
				return;

			for (XmlElement xpathElem = null; (xpathElem = (XmlElement) iter.NextNode ()) != null; ) {
				// A null result means the element could not be parsed; reading stops there and
				// later xpath elements are ignored.
				XPathExpression xpath = conf.ParseXPathExpression(xpathElem);

				if (xpath == null) {
					conf.ReportError (AgentConfig_Constants.ERROR,
						xpathElem, null, Errors, "bad-xpath-element", null);
					return;
				}

				HasSpecs = true;
				XpathExprs.Add (xpath);
			}
		}
		
		/// <summary>
		/// Do nothing
		/// </summary>
		public virtual void Validate()
		{
		}

		/// <summary>
		/// The message is built only when FINER is enabled, so the set walks cost nothing
		/// otherwise.
		/// </summary>
		private void DoLogging () {
			if (Logger.IsLoggable (Level.FINER)) {
				IJIterator  iter = null;
				StringBuilder msg = new StringBuilder ();
				int numAttSpecs = AttachmentSpecs.Size ();
				int numElemIds = ElementIDs.Size ();
				int numXpaths = XpathExprs.Size ();

				msg.Append ("Found ").Append (HasSpecs?"the following":"no").
					Append (" signed data specs ...").Append(NL);

				msg.Append (TAB1).Append (numAttSpecs).Append(
					" <ap:attachmentSpec> specs:").Append(NL);

				for (iter = AttachmentSpecs.Iterator (); iter.HasNext (); )
					msg.Append (TAB2).Append ((String) iter.Next ()).Append (NL);
                
				msg.Append (TAB1).Append (numElemIds).Append(" <ap:elementID> specs").Append(NL);

				for (iter = ElementIDs.Iterator (); iter.HasNext (); )
					msg.Append (TAB2).Append ("#").Append ((String) iter.Next ()).Append (NL);

				msg.Append (TAB1).Append (numXpaths).Append(" <ap:xpath> specs").Append(NL);

				for (iter = XpathExprs.Iterator (); iter.HasNext (); )
					msg.Append (TAB2).Append (iter.Next ().ToString ()).Append (NL);

				Logger.Finer (msg.ToString ());
			}
		}

		/// <summary>
		/// These getters return the live sets, not copies; changes made by callers affect this
		/// object.
		/// </summary>
		public virtual IJSet GetElementIDs () {
			return ElementIDs;
		}

		public virtual IJSet GetXpathExprs () {
			return XpathExprs;
		}

		public virtual IJSet GetAttachmentSpecs () {
			return AttachmentSpecs;
		}


		/// <summary>
		/// Calculate the existent nodes in a document from our configured XpathExprs
		/// and elementIDs. This will be used to create a list of NodeHolders.
		/// Requires: All of these are nonnull.
		/// </summary>
		/// <returns> a set of nodes, some potential references (nodes in the 
		/// ctx.originalDoc, but not in doc), and some based on actual
		/// node nodes in doc (New method).
		/// </returns>
		public virtual IJSet GetNodes (Context ctx, XmlDocument doc) {

			string msg = null;
			IJSet  nodes = new JHashSet ();
			XmlNode node = null;
			IJIterator iter = null;
			NodeIterator niter= null;

			// Get the nodes from  elementIDs
			iter = ElementIDs.Iterator ();

			while (iter.HasNext ()) {

				String elementID = (String) iter.Next ();
				SigIDResolver  resolver = Provider.GetIDResolver ();

				// IDs that do not resolve in doc are skipped without error.
				node = resolver.ResolveID(doc, elementID);

				if (node != null)
					nodes.Add (node);
			}

			iter = XpathExprs.Iterator ();

			while (iter.HasNext ()) {
				XPathExpression expr = (XPathExpression) iter.Next ();
				string expStr = expr.ToString ();
				NamespaceResolver resolver = expr.GetNamespaceResolver ();

				try {
					bool DocHasRef = false;

					// Only nodes owned by doc are kept; nodes from other documents in the context
					// are dropped.
					niter = ctx.Evaluate (expr, resolver).AsNodeSet();

					if (niter != null) {
						while ((node = niter.NextNode ()) != null) {
							// use original doc if this element is not from it.
							if (node.OwnerDocument == doc){
								DocHasRef = true;
								nodes.Add (node);
							}
						}
					}
	
					// If no node in doc with this xpath, then just apply the expression
					// itself to the document.
					if (!DocHasRef) {
						niter = XMLUtil.GetNodeIterator (doc, expStr, resolver);

						if (niter != null) {
							while ((node = niter.NextNode ()) != null) {
								nodes.Add(node);
							}
						}
					}

				} catch(XsltException e) {
					msg = Errors.GetText (
						"unexpected-xpath-transform-exception", expStr);
					Logger.Log (Level.WARNING, msg, e);

					// The transform exception is logged and rethrown wrapped in
					// XmlDsigRuntimeException.
					Exception wrapper = new XmlDsigRuntimeException (msg, e);
					
					if (wrapper == e) {
						throw;
					} else {
						throw wrapper;
					}
				}
			}
			return nodes;
		}

		/// <summary>
		/// Always returns an empty set, so attachment specs never yield covered attachments here.
		/// </summary>
		public virtual IJSet GetAttachments(Context ctx, XmlDocument doc)
		{
			return new JHashSet ();
		}

		private void _AP_Init ()
		{
			Mode = -1;
			ElementIDs = new JHashSet ();
			XpathExprs = new JHashSet ();
			AttachmentSpecs = new JHashSet ();
			SignedDataElem = null;
			HasSpecs = false;
			Provider = null;
		}
	}
}
