namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// A DocumentFinder over System.Xml documents, with the top node an expression starts from,
	/// ID lookup and the time the current evaluation started.
	/// </summary>
	public interface DotnetDocumentFinder : DocumentFinder
	{
		System.Xml.XmlNode GetTopNode();

		System.Xml.XmlNode LookupID(System.Xml.XmlDocument document, string href);

		/// <summary>When the current evaluation or transform started.</summary>
		System.DateTime StartTime { get; }
	}
}
