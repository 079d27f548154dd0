/// <summary> Package com.brilerix.wsclient. This package, in conjunction with 
/// its sub-packages/JAR files, provides common client Web Service invocation 
/// support.  
///
/// <p>The central classes are <seealso cref="WSClient"/>, which is the point of
/// entry for the API, and <seealso cref="WSMessage"/>, which represents 
/// messages.  Persistent parameters to magnitude-1 of invocation are 
/// represented by instances of WSSession, created by a factory method in 
/// WSClient and manipulated by the methods in the interface.
///
/// </summary>
namespace BrileRix.Wsutility.Wsclient
{
	
	/// <summary>
	/// This class shares its name with the Package class in the Http namespace; the namespaces keep
	/// the two apart.
	/// </summary>
	sealed class Package
	{
			
		internal const System.String PACKAGE = "com.brilerix.wsclient";
		
		/// <summary>A convenience function to concatenate a class name to the 
		/// package name to easily derive the fully-qualified Java class name.
		/// </summary>
		///
		/// <param name="className">e.g., "Foo"</param>
		///
		/// <returns>Package.PACKAGE + "." + className</returns>
		internal static System.String Cname(System.String className)
		{
			// Cname("WSClient") returns "com.brilerix.wsclient.WSClient", which the static
			// constructor uses as the logger's class name.
			return BrileRix.Framework.Support.ToString(PACKAGE) + "." + BrileRix.Framework.Support.ToString(className);
		}
	}
}
