/*
 * A stateless session marker for the HTTP transport; getHTTPSession returns fixed text.
 */
using BrileRix.Wsutility.Wsclient;

namespace BrileRix.Wsutility.Wsclient.Http
{

	public class WebRequestSession
	{
		public WebRequestSession()
		{
		}
		
		public object getHTTPSession()
		{
			return "No sessions within the WebRequestTransport";
		}
	}
}
