using BrileRix.Util;
using BrileRix.Util.Text;
namespace BrileRix.Timerutil
{
	/// <summary>
	/// Defines all of the various resource keys for this package.
	/// </summary>
	public class Package
	{
		public const string NAME = "com.brilerix.agent.timerutil";
		public static readonly TextManager Errors;
		static Package()
		{
			// Error texts for this package fall back to the top-level package's error texts.
			Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Util.TopLevel.Package.Errors, typeof(Package));
		}
		public Package()
		{
		}
	}
}
