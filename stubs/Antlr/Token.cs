// Stand-in for the ANTLR 2 C# runtime class antlr.Token (no registry serves ANTLR 2): a token
// with its type, text and position, as the XPath lexer and recognizer in 016 use it.
namespace Antlr
{
	public class Token
	{
		public const int EOF_TYPE = 1;

		private int Type;
		private string Text;
		private int Line;
		private int Column;

		public Token(int type, string text)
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

		public virtual int GetLine()
		{
			return Line;
		}

		public virtual void SetLine(int line)
		{
			Line = line;
		}

		public virtual int GetColumn()
		{
			return Column;
		}

		public virtual void SetColumn(int column)
		{
			Column = column;
		}
	}
}
