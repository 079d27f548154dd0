// Stand-in for the ANTLR 2 C# runtime class antlr.RecognitionException: a syntax error found by
// a parser, with the column of the token where it was found.
namespace Antlr
{
	public class RecognitionException : System.Exception
	{
		public RecognitionException(string message, Token token)
			: base(token == null ? message : message + " at column " + token.GetColumn())
		{
		}
	}
}
