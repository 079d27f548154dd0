/*
 * Builds the SOAP part of a binding phase by scanning the direct children of the phase element and
 * sorting them by namespace. SOAP body and header elements and MIME multipartRelated elements are
 * parsed into the body, header list and Mime fields. The other constructor wraps an existing phase
 * and parses nothing, so all three fields stay unset. The getters hand back what was collected.
 */
using System;
using JArrayList = BrileRix.Framework.Util.JArrayList;
using IJCollection = BrileRix.Framework.Util.IJCollection;
using BrileRix.DOM;
using XMLUtil = BrileRix.Wsutility.Wsdl.XMLUtil;
using QName = BrileRix.Xmlaccess.Xml.QName;
using XmlElement = System.Xml.XmlElement;
using XmlNode = System.Xml.XmlNode;
namespace BrileRix.Wsutility.Wsdl
{
	
	/// <summary> <p>Common infrastructure between input, output and fault phase for SOAP.</p></summary>
	public class SOAPPhase : PhaseExtension
	{
		private SOAPBody SoapBody = null;
		private MimeMultiRelated Mime = null;
		private JArrayList SoapHeaders = null;
		
		protected internal SOAPPhase(WSDLReader reader, SOAPOperation soapOp, XmlElement elm):base(reader, soapOp, elm)
		{
			// Children whose namespace is null are skipped. Those in any namespace other than the
			// SOAP and MIME ones are passed over without an error.
			XmlNode node = elm.FirstChild;
			while (node != null)
			{
				System.String nm = NodeSupport.GetNamespaceURI(node);
				if (nm == null)
				{
				}
				else if (nm.Equals("http://schemas.xmlsoap.org/wsdl/soap/"))
				{
					if (node.LocalName.Equals("body"))
					{
						// Each body replaces the previous one, so only the last body seen is kept.
						SoapBody = new SOAPBody(reader, this, (XmlElement) node);
					}
					else if (node.LocalName.Equals("header"))
					{
						if (SoapHeaders == null)
						{
							// The list is created only when the first header appears, so it stays
							// null when there are no headers.
							SoapHeaders = new JArrayList();
						}
						SoapHeaders.Add(new SOAPHeader(reader, this, (XmlElement) node));
					}
				}
				else if (nm.Equals("http://schemas.xmlsoap.org/wsdl/mime/"))
				{
					if (node.LocalName.Equals("multipartRelated"))
					{
						Mime = new MimeMultiRelated(reader, this, (XmlElement) node);
						// The body comes from the multipart element and overwrites any soap:body
						// read earlier. A later soap:body would overwrite it in turn.
						SoapBody = Mime.GetSOAPBody(reader);
					}
					else
					{
						reader.ReportErrorWithID(Xmlaccess.Utils.ErrorList.ERROR, node, null, "unsupported-mime", new System.Object[]{node.Name, Type, 
						soapOp.GetOverloadName(), soapOp.GetBinding().GetName()});
					}
				}
				
				node = node.NextSibling;
			}
		}
		
		protected internal SOAPPhase(SOAPOperation soapOp, BrileRix.Wsutility.Wsdl.Phase p):base(soapOp, p)
		{
		}
		
		public virtual SOAPBinding GetSOAPBinding()
		{
			return GetSOAPOperation().GetSOAPBinding();
		}
		
		public virtual SOAPOperation GetSOAPOperation()
		{
			// The cast relies on OwningOpExt being the SOAPOperation passed to the constructor.
			return (SOAPOperation) OwningOpExt;
		}
		
		public virtual SOAPBody GetSOAPBody()
		{
			return SoapBody;
		}
		
		public virtual IJCollection GetSOAPHeaders()
		{
			// Without headers, a new empty list is returned that is not stored, so adding to it
			// leaves this phase unchanged.
			if (SoapHeaders == null)
			{
				return new JArrayList();
			}
			else
			{
				return SoapHeaders;
			}
		}
	}
}
