namespace BrileRix.Xmlaccess.Parser
{
	/// <summary>
	/// The node kinds ExpressionTree reads, as codes of the tree XPathRecognizer builds
	/// (XPathTokenTypes_Constants). STEP is the START marker, whose sibling is the expression.
	/// </summary>
	public abstract class XPathTreeTokenTypes_Fields
	{
		public const int STEP = XPathTokenTypes_Constants.START;
		public const int ABSOLUTE = XPathTokenTypes_Constants.SLASH;
		public const int DESCENDANT = XPathTokenTypes_Constants.DOUBLE_SLASH;
		/// <summary>A prefixed name test such as "ap:*": prefix and local part as children.</summary>
		public const int QNAME = XPathTokenTypes_Constants.COLON;
		public const int WILDCARD = XPathTokenTypes_Constants.STAR;
		/// <summary>The step ".".</summary>
		public const int PREFIX = XPathTokenTypes_Constants.DOT;
		/// <summary>The step "..".</summary>
		public const int NODE_TEST_ANY = XPathTokenTypes_Constants.DOUBLE_DOT;
		public const int LPAREN = XPathTokenTypes_Constants.LPAREN;
		public const int UNION = XPathTokenTypes_Constants.BAR;
		public const int OR = XPathTokenTypes_Constants.OR;
		public const int AND = XPathTokenTypes_Constants.AND;
		public const int MOD = XPathTokenTypes_Constants.MOD;
		public const int DIVIDE = XPathTokenTypes_Constants.DIV;
		public const int MULTIPLY = XPathTokenTypes_Constants.MULT;
		public const int EQUALS = XPathTokenTypes_Constants.EQ;
		public const int NOT_EQUALS = XPathTokenTypes_Constants.NOT_EQ;
		public const int GTE = XPathTokenTypes_Constants.GE;
		public const int GREATER_THAN = XPathTokenTypes_Constants.GT;
		public const int LTE = XPathTokenTypes_Constants.LE;
		public const int LESS_THAN = XPathTokenTypes_Constants.LT;
		public const int ADD = XPathTokenTypes_Constants.PLUS;
		public const int SUBTRACT = XPathTokenTypes_Constants.MINUS;
		public const int NEG = XPathTokenTypes_Constants.UMINUS;
		public const int NAME = XPathTokenTypes_Constants.NCNAME;
		/// <summary>A prefixed name test written as one token, "ap:x".</summary>
		public const int NODE_TEST = XPathTokenTypes_Constants.QNAME;
		public const int NUMBER = XPathTokenTypes_Constants.NUMBER;
		/// <summary>A variable reference "$name": the name as its child.</summary>
		public const int VARREF = XPathTokenTypes_Constants.VARREF;
		public const int STRING = XPathTokenTypes_Constants.STRING;
		public const int NODE_TYPE = XPathTokenTypes_Constants.NODE_TYPE;
		/// <summary>A function name.</summary>
		public const int LITERAL = XPathTokenTypes_Constants.FUNCTION_NAME;
		public const int PREDICATE = XPathTokenTypes_Constants.FILTER_EXPR;
		public const int STEP_EXPANDED = XPathTokenTypes_Constants.STEP;
		public const int METHOD = XPathTokenTypes_Constants.FUNCTION;
		public const int AXIS = XPathTokenTypes_Constants.AXIS;
		public const int PATH = XPathTokenTypes_Constants.ABSOLUTE_PATH;
		public const int FORWARD = XPathTokenTypes_Constants.RELATIVE_PATH;
		public const int REVERSE = XPathTokenTypes_Constants.FILTER_PATH;
		/// <summary>Kinds the recognizer never builds.</summary>
		public const int DOC_CALL = 53;
		public const int DOC_FRAGMENT = 54;
	}
}
