/*
 * Decides whether a WSDL destination or a URI is served over HTTP and, if so, wraps it in a
 * WebRequestEndpoint; otherwise it returns null.
 */
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Messaging.Basic;
using BrileRix.Framework.Net;


namespace BrileRix.Wsutility.Wsclient.Http
{

	public class WebRequestTransport : WSTransport
	{
        public WebRequestTransport()
		{
		}
		
		public string GetName()
		{
			return "WebRequestTransport";
		}
		
		public WSEndpoint CreateIfMatches(WSDLDestination dest)
		{
			Binding b = dest.GetBinding();
			string transportName = b.GetTransportProtocolName();
			// The binding's transport name must equal "HTTP" exactly, with matching letter case.
			if (transportName.Equals("HTTP"))
			{
				return new WebRequestEndpoint(dest);
			}
			return null;
		}

		public WSEndpoint CreateIfMatches (JUri uri, string soapAction)
		{
			string protocol = uri.Scheme;
			if (protocol != null)
			{
				// The scheme is lowercased, so HTTP and HTTPS in any case match; a null scheme
				// returns null.
				protocol = protocol.ToLower();
				if ("http".Equals(protocol) || "https".Equals(protocol))
				{
					return new WebRequestEndpoint (uri, soapAction);
				}
			}
			return null;			
		}
		
		public void  Reset()
		{
			// nop
		}
	}
}
