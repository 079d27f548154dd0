namespace BrileRix.Xmlaccess.Parser.Antlr.XPathParser
{
	/// <summary>
	/// Token types the XPath lexer emits. Where a token stands for a node of the same kind in the
	/// tree the recognizer builds, it has the code of that node in XPathTokenTypes_Constants.
	/// </summary>
	public abstract class Token
	{
		public const int EOF = 1;
		public const int LEXER_START = 4;
		public const int LEXER_END = 5;
		public const int SLASH = 6;
		public const int SLASHSLASH = 7;
		public const int COLON = 8;
		public const int COLONCOLON = 9;
		public const int ASTERISK = 10;
		public const int ATSIGN = 11;
		public const int DOT = 12;
		public const int DOTDOT = 13;
		public const int CARET = 14;
		public const int BANG = 15;
		public const int LPAREN = 16;
		public const int RPAREN = 17;
		public const int LBRACK = 18;
		public const int RBRACK = 19;
		public const int DOLLAR = 20;
		public const int COMMA = 21;
		public const int UNION = 22;
		public const int OR = 23;
		public const int AND = 24;
		public const int MOD = 25;
		public const int DIV = 26;
		public const int MULTIPLY = 27;
		public const int EQUAL = 28;
		public const int NOT_EQUAL = 29;
		/// <summary>"&gt;="</summary>
		public const int GREATER_THAN = 30;
		public const int GT = 31;
		/// <summary>"&lt;="</summary>
		public const int LESS_THAN = 32;
		public const int LT = 33;
		public const int PLUS = 34;
		public const int HYPHEN = 35;
		public const int NCNAME = 37;
		public const int QNAME = 38;
		public const int DIGITS = 39;
		public const int QUOTED_STRING = 40;
		public const int NODE_TYPE = 41;
		public const int FUNCTION_NAME = 42;
	}
}
