namespace BrileRix.Wsutility
{
	/// <summary>
	/// Names shared by the web-service toolkit and its users.
	/// </summary>
	public class Constants
	{
		/// <summary>The ap namespace.</summary>
		public const string AP_NAMESPACE = BrileRix.Xmlaccess.Xml.Namespace.AP;

		/// <summary>The prefix of the ap namespace.</summary>
		public const string AP_PREFIX = BrileRix.Xmlaccess.Xml.Namespace.AP_PREFIX;
	}
}
