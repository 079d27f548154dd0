namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// What an extension function sees of the document or document map it is evaluated on: the
	/// other documents by name, the owner of the map, and the prefixes of the expression.
	/// </summary>
	public interface DocumentFinder : PrefixResolver
	{
		/// <returns>the document named by the namespace URI (null for none) and local name, or null</returns>
		System.Xml.XmlDocument GetDocument(string uri, string local);

		/// <returns>the object that owns the document map, or null</returns>
		object GetOwner();
	}
}
