/*
 * Reads a WSDL HTTP address element for a port and keeps its location attribute; the nested
 * factory gives the namespace and local name it handles and builds the address.
 */
using System.Xml;
using BrileRix.Wsutility;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Wsutility.Wsdl
{
	public class HTTPAddress : AddressExtension
	{
		internal class Factory : AddressExtensionFactory, ExtensionFactory
		{
			public virtual string GetExtensionNamespaceURI()
			{
				return "http://schemas.xmlsoap.org/wsdl/http/";
			}

			public virtual string GetExtensionLocalName()
			{
				return "address";
			}

			public virtual AddressExtension Create(WSDLReader reader, Port owningPort, XmlElement addressElement)
			{
				Binding bd = owningPort.GetBinding();
				BindingExtension bdext = bd.GetExtension();

				return new HTTPAddress(reader, owningPort, addressElement);
			}
			internal Factory()
			{
			}
		}

		private string Location;

		// could be null

		internal HTTPAddress(WSDLReader reader, Port owningPort, XmlElement addrElement) : base(owningPort)
		{
			// A missing location is reported to the reader as req-attr-missing, but construction
			// goes on and GetLocation then returns null.
			if ((Location = XMLUtil.GetTextAttr(addrElement, "location")) == null)
			{
				reader.ReportErrorWithID(ErrorList.ERROR, addrElement, null, "req-attr-missing", "location", addrElement.Name);
			}
		}

		public virtual string GetLocation()
		{
			return Location;
		}

		public override string GetNS()
		{
			return "http://schemas.xmlsoap.org/wsdl/http/";
		}
	}
}
