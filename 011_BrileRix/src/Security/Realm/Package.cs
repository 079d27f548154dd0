namespace BrileRix.Security.Realm
{
	using BrileRix.Util.Text;

	/// <summary>
	/// Common classes for definition of Realms available within a security domain.
	/// </summary>
	public class Package
	{
		public Package()
		{
		}
		public const string NAME = "com.brilerix.security.realm";
		/// <summary>
		/// Message texts for this package fall back to the parent security package's texts.
		/// </summary>
		public static readonly TextManager Errors = TextManager.GetTextManager(NAME, "Error", Security.Package.Errors, typeof(Package));
	}
}
