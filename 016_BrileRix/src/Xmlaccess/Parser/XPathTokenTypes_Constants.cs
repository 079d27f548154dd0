/*
 * Defines the integer token types shared by the XPath lexer, recognizer and tree code. XPathTree
 * switches on these values to print, dump and rewrite parse trees, and the class holds nothing but
 * constants.
 */
namespace BrileRix.Xmlaccess.Parser
{
	/// <summary>
	/// A dummy class containing the XSLTX ANTLR Constants
	/// </summary>
	public abstract class XPathTokenTypes_Constants
	{
		/// <summary>
		/// DumpTree uses a node's type as an index into the recognizer's token-name array, so each
		/// number here must match the recognizer's own numbering. The value 2 is not assigned in
		/// this list.
		/// </summary>
		public const int EOF = 1;
		public const int NULL_TREE_LOOKAHEAD = 3;
		public const int START = 4;
		public const int END = 5;
		public const int SLASH = 6;
		public const int DOUBLE_SLASH = 7;
		public const int COLON = 8;
		public const int DOUBLE_COLON = 9;
		public const int STAR = 10;
		public const int AT = 11;
		public const int DOT = 12;
		public const int DOUBLE_DOT = 13;
		public const int HAT = 14;
		public const int BANG = 15;
		public const int LPAREN = 16;
		public const int RPAREN = 17;
		public const int LBRACK = 18;
		public const int RBRACK = 19;
		public const int DOLLAR = 20;
		public const int COMMA = 21;
		public const int BAR = 22;
		public const int OR = 23;
		public const int AND = 24;
		public const int MOD = 25;
		public const int DIV = 26;
		public const int MULT = 27;
		public const int EQ = 28;
		public const int NOT_EQ = 29;
		public const int GE = 30;
		public const int GT = 31;
		public const int LE = 32;
		public const int LT = 33;
		public const int PLUS = 34;
		public const int MINUS = 35;
		public const int UMINUS = 36;
		public const int NCNAME = 37;
		public const int QNAME = 38;
		public const int NUMBER = 39;
		public const int STRING = 40;
		public const int NODE_TYPE = 41;
		public const int FUNCTION_NAME = 42;
		/// <summary>
		/// PLIST and ELIST nodes hold predicates and function arguments as a chain of sibling
		/// children. XPathTree prints PLIST children in separate brackets and ELIST children
		/// separated by commas.
		/// </summary>
		public const int PLIST = 43;
		public const int ELIST = 44;
		public const int FILTER_EXPR = 45;
		public const int STEP = 46;
		public const int VARREF = 47;
		public const int FUNCTION = 48;
		public const int AXIS = 49;
		public const int ABSOLUTE_PATH = 50;
		public const int RELATIVE_PATH = 51;
		public const int FILTER_PATH = 52;
	}
} //namespace BrileRix.Xmlaccess.Parser
