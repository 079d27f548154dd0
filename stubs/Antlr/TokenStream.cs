// Stand-in for the ANTLR 2 C# runtime interface antlr.TokenStream: a source of tokens.
namespace Antlr
{
	public interface TokenStream
	{
		Token NextToken();
	}
}
