namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Maps a namespace prefix to its URI.
	/// </summary>
	public interface PrefixResolver
	{
		/// <returns>the namespace URI, or null when the prefix is unknown</returns>
		string GetNamespaceForPrefix(string prefix);
	}
}
