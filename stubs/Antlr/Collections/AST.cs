// Stand-in for the ANTLR 2 C# runtime interface antlr.collections.AST: a node of a parse tree,
// linked to its first child and its next sibling.
namespace Antlr.Collections
{
	public interface AST
	{
		int getType();

		void SetType(int type);

		string GetText();

		void SetText(string text);

		AST GetFirstChild();

		void SetFirstChild(AST child);

		AST GetNextSibling();

		void SetNextSibling(AST sibling);

		/// <summary>Appends a child after the last child.</summary>
		void AddChild(AST child);
	}
}
