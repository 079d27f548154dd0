using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.AgentNS;
using BrileRix.DOM;
using BrileRix.Security.Util;
using BrileRix.Xmlaccess;
using BrileRix.Framework.Util;
using BrileRix.Common.MsgSec.XmlEnc;
using BrileRix.Instruments;
using BrileRix.Common.MsgSec;
namespace BrileRix.AgentSec.MsgSec.XMLEnc
{
	/// 
	///Base class for the two XML Encryption actions.
	/// 
	public abstract class EncryptionActionBase : MsgSecActionBase, Validatable 
	{
		protected internal const string XENC_ENCDATA_TAG = "EncryptedData";
		/// <summary>
		/// Relative to WSS_XPATH, the header path defined in the base class; it needs the xenc
		/// prefix bound, as in STD_ENC_NAMESPACES.
		/// </summary>
		protected internal static readonly String WSS_REFLISTS_XPATH = Support.ToString(WSS_XPATH) + "/xenc:ReferenceList";
		protected internal static readonly String WSS_DATAREFS_XPATH = Support.ToString(WSS_REFLISTS_XPATH) + "/xenc:DataReference";
		protected internal IJList EncInstruments = null;

		protected internal EncryptionActionBase(AgentConfig newConf,
			XmlNode root,
			XmlEncModuleConfigurator encCfg) 
			: base(newConf, root, encCfg)
		{			     
			// Get instruments:
			EncInstruments = encCfg.GetXmlEncModule().GetInstruments();
			// SetInstruments is virtual and runs here during base construction, before the
			// subclass constructor body. Overrides can use only EncInstruments, not subclass
			// fields set later.
			if (EncInstruments != null && EncInstruments.Size() > 0) 
			{
				SetInstruments();
			}
		}
		/// 
		///Gets all the wss:ReferenceList child elements for this node.
		/// @param ctx the context.
		/// 
		protected internal virtual NodeIterator GetWssReferenceListElements(Context ctx) 
		{
			// Searches the whole message document from the context, not the configuration node.
			return XMLUtil.GetNodeIterator(GetDocument(ctx), WSS_REFLISTS_XPATH, XmlEncConstants.STD_ENC_NAMESPACES);
		}
		/// 
		///Gets all the xenc:DataReference child elements for this node.
		/// @param ctx the context.
		/// 
		protected internal virtual NodeIterator GetWssDataReferenceElements(Context ctx) 
		{
			return XMLUtil.GetNodeIterator(GetDocument(ctx), WSS_DATAREFS_XPATH, XmlEncConstants.STD_ENC_NAMESPACES);
		}
		/// 
		///Gets the XmlEncModuleConfigurator as an
		///XmlEncModuleConfigurator.
		/// @returns XmlEncModuleConfigurator
		/// 
		protected internal virtual XmlEncModuleConfigurator GetEncCfg()
		{
			return (XmlEncModuleConfigurator) GetConfiguration();
		} 
	}
}
