// Stand-in for the ANTLR 2 C# runtime class antlr.CommonAST: the tree node ASTFactory makes.
namespace Antlr
{
	/// <summary>
	/// Holds type, text, first child and next sibling; AddChild ignores null and walks the sibling
	/// chain to append last.
	/// </summary>
	public class CommonAST : Collections.AST
	{
		private int Type;
		private string Text;
		private Collections.AST Down;
		private Collections.AST Right;

		public CommonAST(int type, string text)
		{
			Type = type;
			Text = text;
		}

		public virtual int getType()
		{
			return Type;
		}

		public virtual void SetType(int type)
		{
			Type = type;
		}

		public virtual string GetText()
		{
			return Text;
		}

		public virtual void SetText(string text)
		{
			Text = text;
		}

		public virtual Collections.AST GetFirstChild()
		{
			return Down;
		}

		public virtual void SetFirstChild(Collections.AST child)
		{
			Down = child;
		}

		public virtual Collections.AST GetNextSibling()
		{
			return Right;
		}

		public virtual void SetNextSibling(Collections.AST sibling)
		{
			Right = sibling;
		}

		public virtual void AddChild(Collections.AST child)
		{
			if (child == null)
				return;
			if (Down == null)
			{
				Down = child;
				return;
			}
			Collections.AST last = Down;
			while (last.GetNextSibling() != null)
				last = last.GetNextSibling();
			last.SetNextSibling(child);
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
