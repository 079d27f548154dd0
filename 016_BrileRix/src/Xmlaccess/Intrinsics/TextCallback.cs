namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Gives the current text of a value when a document is written out.
	/// </summary>
	public interface TextCallback
	{
		string ReturnText();
	}
}
