// Stand-in for the ANTLR 2 C# runtime class antlr.TokenStreamException: a lexer error.
namespace Antlr
{
	public class TokenStreamException : System.Exception
	{
		public TokenStreamException(string message) : base(message)
		{
		}
	}
}
