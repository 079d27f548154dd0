/*
 * Endpoint built from a URI with a SOAP action, or from a WSDL destination, whose setup is left to
 * BasicHTTPEndpoint.
 */
using BrileRix.Framework.Net;

using BrileRix.Wsutility.Wsclient;

namespace BrileRix.Wsutility.Wsclient.Http {
    public class WebRequestEndpoint:BasicHTTPEndpoint {
	
	internal WebRequestEndpoint(JUri uri, string soapAction):base(uri, soapAction) {
	}

	internal WebRequestEndpoint(WSDLDestination dest):base(dest) {}
	
	/// <summary>
	/// Each call returns a new WebRequestSender bound to the given session and this endpoint.
	/// </summary>
	public override WSSender CreateSender(WSSession session) {
	    return new WebRequestSender(session, this);
	}

	public override WSListener CreateListener(WSRequestProcessor processor) {
	    return null;
	}
    }
}
