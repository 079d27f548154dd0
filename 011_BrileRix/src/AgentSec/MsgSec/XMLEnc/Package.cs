using BrileRix.Util.Text;
using BrileRix.Framework.Util;

namespace BrileRix.AgentSec.MsgSec.XMLEnc
{
	/// <summary>
	/// Definition of a package.
	/// </summary>
	public class Package
	{

		/// <summary>
		/// Gets the name of the package.
		/// </summary>
		public const string NAME = "com.brilerix.agent.msgsec.xmlenc";

		/// <summary>
		/// Gets a text manager for error message strings.
		/// </summary>
		public static readonly TextManager Errors = TextManager.GetTextManager(NAME, "Error",
			BrileRix.AgentSec.MsgSec.Package.Errors, typeof(Package));
	}

}
