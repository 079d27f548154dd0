namespace BrileRix.SAX
{
	/// <summary>
	/// Receives the notation and unparsed entity declarations of a document's DTD.
	/// </summary>
	public interface DTDHandler
	{
		void NotationDecl (string name, string publicId, string systemId);
		void UnparsedEntityDecl (string name, string publicId, string systemId, string notationName);
	}
}
