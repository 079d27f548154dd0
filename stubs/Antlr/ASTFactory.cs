// Stand-in for the ANTLR 2 C# runtime class antlr.ASTFactory: makes tree nodes.
namespace Antlr
{
	public class ASTFactory
	{
		public virtual Collections.AST Create(int type, string text)
		{
			return new CommonAST(type, text);
		}
	}
}
