/*
 * Holds the package name used to name loggers and the shared text manager. The text manager is
 * built from this name and the "Error" resource, with the AgentNS package's text manager also
 * passed in.
 */
namespace BrileRix.AgentSec.Authz
{
	using TextManager = BrileRix.Util.Text.TextManager;

	public class Package
	{
		public const string NAME = "com.brilerix.agent.authz";

		public static readonly TextManager Errors;

		public Package()
		{
		}

		static Package()
		{
			Errors = TextManager.GetTextManager(Package.NAME, "Error", BrileRix.AgentNS.Package.Errors, typeof(Package));
		}
	}
}
