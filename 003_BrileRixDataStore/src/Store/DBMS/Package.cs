using System;
namespace BrileRix.DataStore.Store.DBMS
{
	using TextManager = BrileRix.Util.Text.TextManager;

	/// <summary>
	/// This class is the registry for this package.  It can
	/// be used to create instances of the classes explicitly
	/// registered in this package.
	/// </summary>
    public class Package
    {
		/// <summary>
		/// This field contains the errors mapping for this package.
		/// </summary>
		public static TextManager Errors;

		/// <summary>
		/// This field contains the name associated with this package.
		/// </summary>
		public const String NAME = "com.brilerix.datastore.store.dbms";

		static Package()
		{
			// Builds this package's error texts under NAME, passing the parent DataStore package's
			// Errors, so it must be initialised before this one.
			Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.DataStore.Package.Errors, typeof(Package));
		}
    }
}
