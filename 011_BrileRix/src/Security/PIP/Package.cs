using BrileRix.Util.Text;

namespace BrileRix.Security.PIP
{
	//%begin keep JavaDoc NimClass
	/**
	 * Package class holding the error messages of the PIP package.
	 */
	//%end keep JavaDoc NimClass
	public class Package
		{
	//%begin keep ConstantFields NimClass
		/** Constant package name as a String. */
		public const System.String  NAME                 = "com.brilerix.security.pip";
	//%end keep ConstantFields NimClass

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/**
		 * private TextManager object to manage error messages from the
		 * text file
		 */
		//%end keep Complete.JavaDoc.Sentence Field
		public static readonly TextManager   Errors =
		TextManager.GetTextManager(NAME, "Error", BrileRix.Security.Package.Errors, typeof(Package));
		}
}
