/*
 * Declares a token source: a has-more check and two ways to take the next token.
 */
namespace BrileRix.Util.Text.Parse
{
	public interface Lexer
	{
		bool		  HasMoreTokens();
		Token		  NextToken();
		Token		  SoftNextToken();
	}

}
