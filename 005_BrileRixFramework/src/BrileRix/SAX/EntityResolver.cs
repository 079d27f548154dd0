namespace BrileRix.SAX
{
	/// <summary>
	/// Supplies the source of an external entity; null lets the parser open the system identifier
	/// itself.
	/// </summary>
	public interface EntityResolver
	{
		InputSource ResolveEntity (string publicId, string systemId);
	}
}
