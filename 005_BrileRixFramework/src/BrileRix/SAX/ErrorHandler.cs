namespace BrileRix.SAX
{
	/// <summary>
	/// Receives the warnings and errors of a parse. After FatalError the parser sends no more
	/// events.
	/// </summary>
	public interface ErrorHandler
	{
		void Warning (SAXParseException e);
		void Error (SAXParseException e);
		void FatalError (SAXParseException e);
	}
}
