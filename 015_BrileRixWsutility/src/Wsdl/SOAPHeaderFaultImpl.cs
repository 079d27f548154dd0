/*
 * Reads the message, part, encodingStyle, namespace and use attributes of one element in the
 * constructor and exposes them through plain getters. The message name is resolved through the
 * WSDLReader. The phase is consulted only to build error context: the phase type, the operation
 * name and the binding name. If the message cannot be found, or the use is missing or
 * unrecognised, the error is reported to the reader and construction still completes.
 */
using System;
using BrileRix.DOM;
using BrileRix.Framework;
using XMLUtil = BrileRix.Wsutility.Wsdl.XMLUtil;
using Utils = BrileRix.Xmlaccess.Utils;
using QName = BrileRix.Xmlaccess.Xml.QName;
using XmlElement = System.Xml.XmlElement;
namespace BrileRix.Wsutility.Wsdl
{
	
	
	/// <summary>For internal use only.</summary>
	public class SOAPHeaderFaultImpl
	{
		private Message Message = null;
		private System.String Part = null;
		private SOAPBody.Use Use = null;
		private System.String EncodingStyle = null;
		private System.String Namespace = null;
		
		internal SOAPHeaderFaultImpl(WSDLReader reader, SOAPPhase phase, XmlElement elm)
		{
			System.String messageStr = XMLUtil.GetTextAttr(elm, "message");
			QName messageName = reader.CreateQName(messageStr, elm);
			Message = reader.GetMessage(messageName);
			// When the lookup fails, an error is reported and a new Message carrying the
			// unresolved name is stored, so GetMessage does not return null for this case.
			if (Message == null)
			{
				BrileRix.Wsutility.Wsdl.Phase p = phase.GetPhase();
				BrileRix.Wsutility.Wsdl.Operation operation = p.GetOperation();
				SOAPBinding b = phase.GetSOAPBinding();
				BrileRix.Wsutility.Wsdl.Binding bnd = b.GetBinding();
				// Gives the element's name as "prefix:localName" when a prefix exists, or the bare
				// local name otherwise.
				System.String cn = (BrileRix.DOM.NodeSupport.GetPrefix(elm) != null)?(Support.ToString(BrileRix.DOM.NodeSupport.GetPrefix(elm)) + ":" + Support.ToString(elm.LocalName)):elm.LocalName;
				reader.ReportErrorWithID(Utils.ErrorList.ERROR, elm, null, "binding-message-not-found", new System.Object[]{messageStr, cn, p.getType(), 
				operation.GetName(), bnd.GetName()});
				Message = new Message(messageName);
			}
			Part = XMLUtil.GetTextAttr(elm, "part");
			EncodingStyle = XMLUtil.GetTextAttr(elm, "encodingStyle");
			Namespace = XMLUtil.GetTextAttr(elm, "namespace");
			
			Use = SOAPBody.Use.Create(XMLUtil.GetTextAttr(elm, "use"));
			// The raw attribute is read again to choose the error: absent gives "req-attr-miss",
			// any other text gives "unknown-use". In both cases Use stays null.
			if (Use == null)
			{
				BrileRix.Wsutility.Wsdl.Phase p = phase.GetPhase();
				BrileRix.Wsutility.Wsdl.Operation operation = p.GetOperation();
				SOAPBinding b = phase.GetSOAPBinding();
				BrileRix.Wsutility.Wsdl.Binding bnd = b.GetBinding();
				System.String useStr = XMLUtil.GetTextAttr(elm, "use");
				if (useStr == null)
				{
					reader.ReportErrorWithID(Utils.ErrorList.ERROR, elm, null, "req-attr-miss", new System.Object[]{"use", elm.Name});
				}
				else
				{
					reader.ReportErrorWithID(Utils.ErrorList.ERROR, elm, null, "unknown-use", new System.Object[]{useStr, p.getType(), 
					operation.GetName(), bnd.GetName(), elm.Name});
				}
			}
		}
		
		/// <summary>
		/// Returns either the resolved message or the placeholder created in the constructor.
		/// </summary>
		public virtual Message GetMessage()
		{
			return Message;
		}
		
		/// <summary> Returns the Part attribute value. Can be null.</summary>
		public virtual System.String GetPart()
		{
			return Part;
		}
		
		/// <summary> Returns the Use attribute value.</summary>
		public virtual SOAPBody.Use GetUse()
		{
			return Use;
		}
		
		/// <summary> Returns the EncodingStyle attribute value. It should contain a sequence of
		/// XML namespace qualified names. Can be null.
		/// 
		/// </summary>
		public virtual System.String GetEncodingStyle()
		{
			return EncodingStyle;
		}
		
		/// <summary> Returns the Namespace attribute value. Can be null.</summary>
		public virtual System.String GetNamespace()
		{
			return Namespace;
		}
	}
}
