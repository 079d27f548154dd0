/// <summary> Package com.brilerix.wsclient.http. Provides classes comprising 
/// a client HTTP transport implementation on top of System.Web.</summary>
namespace BrileRix.Wsutility.Wsclient.Http
{
	
	sealed class Package
	{
			
		internal const System.String PACKAGE = "com.brilerix.wsclient.http";
		
		/// <summary>A convenience function to concatenate a class name to the 
		/// package name to easily derive the fully-qualified Java class name.</summary>
		///
		/// <param name="className">e.g., "Foo"</param>
		///
		/// <returns>Package.PACKAGE + "." + className
		/// </returns>
		internal static System.String Cname(System.String className)
		{
			// Cname("Foo") returns "com.brilerix.wsclient.http.Foo".
			return BrileRix.Framework.Support.ToString(PACKAGE) + "." + BrileRix.Framework.Support.ToString(className);
		}
	}
}
