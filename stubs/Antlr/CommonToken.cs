// Stand-in for the ANTLR 2 C# runtime class antlr.CommonToken: the plain token a lexer makes.
namespace Antlr
{
	public class CommonToken : Token
	{
		public CommonToken(int type, string text) : base(type, text)
		{
		}
	}
}
