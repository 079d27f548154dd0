/*
 * Names a web request method and marks whether it is one of four shared standard instances.
 * ValueOf maps a name to those instances without regard to case, so identity comparison works only
 * for standard methods.
 */
using BrileRix.Framework.Lang;
using BrileRix.Framework;

namespace BrileRix.Wsutility.Messaging
{
	public sealed class WebMethod
	{
		private const string CLASS = "WebMethod";
		
		private string M_name;
		private bool M_standard;
		
		public static readonly WebMethod DELETE = new WebMethod ("DELETE", true);
		public static readonly WebMethod GET = new WebMethod ("GET", true);
		public static readonly WebMethod POST = new WebMethod ("POST", true);
		public static readonly WebMethod PUT = new WebMethod ("PUT", true);
		
		private WebMethod (string name, bool standard)
		{
			M_name = name;
			M_standard = standard;        
		}
		
		public bool IsStandard ()
		{
			return M_standard;
		}
		
		public string GetName ()
		{
			return M_name;
		}    
		
		public override string ToString ()
		{
			return Support.ToString (CLASS) + ": name=" + Support.ToString (M_name);
		}
		
		public static WebMethod ValueOf (string method)
		{
			if (StringSupport.EqualsIgnoreCase("DELETE", method)) {
				return DELETE;                              
			}
			
			if (StringSupport.EqualsIgnoreCase("GET", method)) {
				return GET;                              
			}
			
		    if (StringSupport.EqualsIgnoreCase("PUT", method)) {
				return PUT;                              
			}
			
			if (StringSupport.EqualsIgnoreCase("POST", method)) {
				return POST;                          
			}
			
			// Any other name gets a new non-standard instance on every call, so "get" yields GET,
			// while two calls with "PATCH" give two distinct objects whose IsStandard is false.
			return new WebMethod (method, false);
		}
	}
}
