namespace BrileRix.SAX
{
	/// <summary>
	/// The position in the document of the event a parser is reporting. A value that is not
	/// known is null, or -1 for the line and column.
	/// </summary>
	public interface Locator
	{
		string GetPublicId ();
		string GetSystemId ();
		int GetLineNumber ();
		int GetColumnNumber ();
	}
}
