/*
 * Shared base for actions that work on a SOAP document held in the agent context. The constructor
 * keeps the action element and the extension configuration. SuperConfigure, given a mode constant,
 * reads an optional document override and the signedData child. At run time GetDocumentName picks
 * the context document, either from that override or from the phase text in the
 * operationInformation document. GetDocument, GetDocumentInstance and InvalidateDocumentInstance
 * all go through it. Subclasses supply the error text manager and logger used to report failures.
 */
using BrileRix.AgentNS;
using BrileRix.Common;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.DOM;
using BrileRix.Logging;
using BrileRix.Security.Util;
using BrileRix.System_Mappings;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using System;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Reflection;
namespace BrileRix.AgentSec.MsgSec
{
	public abstract class MsgSecActionBase : BrileRix.AgentNS.Action, BrileRix.Security.Util.Validatable
	{
		private const System.String DOC_ATTR = ("document");
		/// <summary>
		/// Relative path from a document to the wsse:Security element inside its soapenv Header,
		/// exposed to subclasses.
		/// </summary>
		protected internal const System.String WSS_XPATH = ("./soapenv:Envelope/soapenv:Header/wsse:Security");
		/// <summary>
		/// Selects the text of the first phase element under the first operationInformation
		/// element.
		/// </summary>
		private const System.String PHASE_XPATH = ("./ap:operationInformation[1]/ap:phase[1]/text()");
		private const System.String INPUT_PHASE = ("input");
		private const System.String OUTPUT_PHASE = ("output");
		private const System.String FAULT_PHASE = ("fault");
		private const System.String OP_INFO_DOC_NAME = ("operationInformation");
		private const System.String REQUEST_DOC_NAME = ("request");
		private const System.String RESPONSE_DOC_NAME = ("response");
		/// <summary>
		/// Mode values that subclasses pass to SuperConfigure, which hands them on to SignedData.
		/// </summary>
		public const int MODE_UNKNOWN = - 1;
		public const int MODE_SIGN = 0;
		public const int MODE_CHECK_SIGNATURE = 1;
		public const int MODE_ENCRYPT = 2;
		public const int MODE_DECRYPT = 3;
		/// <summary>
		/// Platform line separator, read through the JSystem property lookup.
		/// </summary>
		protected internal static readonly System.String NL = BrileRix.Framework.Lang.JSystem.GetProperty("line.separator");
		
		protected internal System.Xml.XmlElement ActionElem;
		/// <summary>
		/// Context document name taken from the document attribute. While it is null,
		/// GetDocumentName derives the name from the phase instead.
		/// </summary>
		protected internal System.String CtxDocName = null;
		protected internal System.Xml.XmlElement SignedDataElem = null;
		protected internal BrileRix.AgentSec.MsgSec.XMLDSig.SignedData SignedData = null;
		
		private BrileRix.AgentNS.ExtensionConfig Config;
		
		protected internal abstract void  SetInstruments();
		protected internal abstract BrileRix.Util.Text.TextManager GetErrorTextMgr();
		protected internal abstract BrileRix.Logging.Logger GetLogger();
		
		protected internal MsgSecActionBase(BrileRix.AgentNS.AgentConfig newConf, System.Xml.XmlNode root, BrileRix.AgentNS.ExtensionConfig config) : base(newConf, root)
		{
			_AP_Init();
			ActionElem = (System.Xml.XmlElement) root;
			Config = config;
		}
		
		public virtual BrileRix.AgentNS.ExtensionConfig GetConfiguration()
		{
			return Config;
		}
		
		/// <summary>
		/// Configuration shared by subclasses. GetAttribute returns an empty string for a missing
		/// attribute, so an empty document attribute counts as absent and keeps any earlier
		/// CtxDocName. SignedData is always built from the signedData child with the given mode.
		/// </summary>
		protected internal virtual void  SuperConfigure(BrileRix.AgentNS.AgentConfig conf, System.Xml.XmlElement root, int mode)
		{
			
			System.String s = null;
			
			s = NullIfEmpty(root.GetAttribute(DOC_ATTR));
			if (s != null)
			{
				CtxDocName = s;
			}
			
			SignedDataElem = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(root, "http://namespace.brilerix.com/amf", "signedData");
			SignedData = new BrileRix.AgentSec.MsgSec.XMLDSig.SignedData(conf, SignedDataElem, mode);
		}
		
		/// <summary>
		/// Empty here; it is virtual so subclasses can add their own dereferencing.
		/// </summary>
		public virtual void  DereferenceObjects(BrileRix.Security.Util.Dereferencer deref)
		{
		}
		
		/// <summary>
		/// Empty here; it is virtual so subclasses can add their own checks.
		/// </summary>
		public virtual void  Validate()
		{
		}
		
		/// <summary>
		/// Maps only the empty string to null; null and every other string pass through unchanged,
		/// so "" gives null and "x" gives "x".
		/// </summary>
		protected internal static System.String NullIfEmpty(System.String s)
		{
			return ("".Equals(s))?null:s;
		}
		
		protected internal virtual bool TrueOrFalse(System.Xml.XmlAttribute attr, bool tfDefault)
		{
			
			return BrileRix.Common.XMLHelper.TrueOrFalse(attr, tfDefault);
		}
		
		/// <summary>
		/// Reads the pipeline phase and trims it, so " output " becomes "output". A missing
		/// operationInformation document, an XPath DOMException or a missing phase text is each
		/// logged as severe and thrown as an XmlDsigRuntimeException.
		/// </summary>
		protected internal virtual System.String GetPhase(BrileRix.AgentNS.Context ctx)
		{
			
			// Phase of pipeline we're working on.
			System.Xml.XmlDocument opInfoDoc = ctx.GetDocument(OP_INFO_DOC_NAME);
			if (opInfoDoc == null)
			{
				System.String strText = GetErrorTextMgr().GetText(("no-ctx-doc"), new System.Object[]{OP_INFO_DOC_NAME});
				GetLogger().Severe(strText);
				throw new BrileRix.Common.MsgSec.XmlDSig.XmlDsigRuntimeException(strText);
			}
			
			System.Xml.XmlText reqPhaseText = null;
			try
			{
				BrileRix.DOM.NodeIterator textIterator = BrileRix.AgentNS.XMLUtil.GetNodeIterator(opInfoDoc, PHASE_XPATH);
				if (textIterator != null)
				{
					// Only the first match is used, and the cast needs it to be a text node.
					reqPhaseText = (System.Xml.XmlText) textIterator.NextNode();
				}
			}
			catch (BrileRix.DOM.DOMException e)
			{
				System.String strText = GetErrorTextMgr().GetText(("unexpected-xpath-transform-exception"), new System.Object[]{PHASE_XPATH});
				GetLogger().Log(BrileRix.Logging.Level.SEVERE, strText, e);
				System.Exception e1 = new BrileRix.Common.MsgSec.XmlDSig.XmlDsigRuntimeException(strText, e);
				if (e1.Equals(e))
					throw ;
				else
					throw e1;
			}
			if (reqPhaseText == null)
			{
				System.String strText = GetErrorTextMgr().GetText(("no-phase-node"), new System.Object[]{PHASE_XPATH});
				GetLogger().Severe(strText);
				throw new BrileRix.Common.MsgSec.XmlDSig.XmlDsigRuntimeException(strText);
			}
			return reqPhaseText.Value.Trim();
		}
		
		/// <summary>
		/// A configured name is returned without reading the phase. Otherwise input maps to
		/// request, and both output and fault map to response, so fault handling works on the
		/// response document. Any other phase is logged and thrown.
		/// </summary>
		protected internal virtual System.String GetDocumentName(BrileRix.AgentNS.Context ctx)
		{
			
			// as was configured in the action.
			if (CtxDocName != null)
				return CtxDocName;
			System.String documentName;
			System.String phase = GetPhase(ctx);
			if (INPUT_PHASE.Equals(phase))
				documentName = REQUEST_DOC_NAME;
			else if (OUTPUT_PHASE.Equals(phase))
				documentName = RESPONSE_DOC_NAME;
			else if (FAULT_PHASE.Equals(phase))
				documentName = RESPONSE_DOC_NAME;
			else
			{
				System.String strText = GetErrorTextMgr().GetText(("unknown-phase"), new System.Object[]{phase});
				GetLogger().Severe(strText);
				throw new BrileRix.Common.MsgSec.XmlDSig.XmlDsigRuntimeException(strText);
			}
			return documentName;
		}
		
		/// <summary>
		/// These three accessors resolve the name the same way, so without an override each call
		/// reads the phase again.
		/// </summary>
		protected internal virtual System.Xml.XmlDocument GetDocument(BrileRix.AgentNS.Context ctx)
		{
			
			System.Xml.XmlDocument requestDoc = ctx.GetDocument(GetDocumentName(ctx));
			return requestDoc;
		}
		
		protected internal virtual BrileRix.Xmlaccess.DocumentInstance GetDocumentInstance(BrileRix.AgentNS.Context ctx)
		{
			
			BrileRix.Xmlaccess.DocumentInstance requestDoc = ctx.Get(GetDocumentName(ctx));
			return requestDoc;
		}
		
		protected internal virtual void  InvalidateDocumentInstance(BrileRix.AgentNS.Context ctx)
		{
			ctx.Invalidate(GetDocumentName(ctx));
		}
		/// <summary>
		/// Clears every field. The constructor calls it before assigning its arguments, so
		/// CtxDocName and the other initialized fields start as null too.
		/// </summary>
		private void _AP_Init()
		{
			ActionElem = null;
			CtxDocName = null;
			SignedDataElem = null;
			SignedData = null;
			Config = null;
		}
	}
}
