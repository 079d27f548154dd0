using BrileRix.Util.Text;

namespace BrileRix.Util
{

	/// <summary>
	/// This file just contains the static Package identifier and the
	/// TextManager for this Package.
	/// </summary>
	//---------------------------------
	public class Package
	{
		public const string NAME = "com.brilerix.util";

		public static readonly TextManager Errors;


		public Package()
		{
		}

		// class initializer
		static Package()
		{
			// Messages are looked up under this package's name with the top-level package's error
			// texts passed in as well.
			Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Util.TopLevel.Package.Errors, typeof(Package));
		}
	}
}
