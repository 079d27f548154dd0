/*
 * Parses by recursive descent, with one method per precedence level, from Expr (or, loosest)
 * through and, equality, relational, additive, multiplicative, unary minus, union and path. Each
 * binary level loops while its operator is next, so chains group to the left. Paths split into
 * filter expressions and steps, and steps into axis, node test and predicates, which call back
 * into Expr. Decisions look at most three tokens ahead.
 */
namespace BrileRix.Xmlaccess.Parser
{
	using System.Reflection;
	using AST = global::Antlr.Collections.AST;
	using RecognitionException = global::Antlr.RecognitionException;
	using Token = BrileRix.Xmlaccess.Parser.Antlr.XPathParser.Token;
	using T = XPathTokenTypes_Constants;

	/// <summary>
	/// Parser of XPath 1.0 with the document ("!" or "document::") and encoded-reference ("^" or
	/// "encoded-ref::") steps, over the tokens of XPathLexer. It builds the tree XPathTree works on:
	/// START, the expression and END as siblings; a location path as ABSOLUTE_PATH or RELATIVE_PATH,
	/// a path that starts with a filter expression as FILTER_PATH, each over a tree of "/" and "//"
	/// nodes whose leaves are STEP nodes (axis, node test, predicate list); binary operators with
	/// their two operands as children.
	/// </summary>
	public class XPathRecognizer : global::Antlr.Parser
	{
		/// <summary>
		/// Built once and shared by every instance through tokenNames.
		/// </summary>
		private static readonly string[] TokenNames = MakeTokenNames();

		public XPathRecognizer(global::Antlr.TokenStream lexer) : base(lexer)
		{
			tokenNames = TokenNames;
		}

		/// <summary>Names of the tree node codes, indexed by code.</summary>
		private static string[] MakeTokenNames()
		{
			// Sized to hold every code up to DOC_FRAGMENT; codes with no public constant keep a
			// placeholder such as "<7>".
			string[] names = new string[XPathTreeTokenTypes_Fields.DOC_FRAGMENT + 1];
			for (int i = 0; i < names.Length; i++)
				names[i] = "<" + i + ">";
			// Each public static constant writes its name at the index of its value; a constant
			// above DOC_FRAGMENT would throw IndexOutOfRangeException.
			foreach (FieldInfo field in typeof(XPathTokenTypes_Constants).GetFields(BindingFlags.Public | BindingFlags.Static))
				names[(int) field.GetValue(null)] = field.Name;
			return names;
		}

		/// <summary>Parses the whole input; GetAST then gives the START node.</summary>
		public virtual void XpathExpr()
		{
			// The token stream must open with LEXER_START; parsing fails otherwise.
			Match(Token.LEXER_START);
			AST start = Node(T.START, "");
			AST expr = Expr();
			// Anything left after a full expression is an error, so "a)" fails with "unexpected
			// ')'" instead of parsing as "a".
			if (LA(1) != Token.LEXER_END)
				throw Error("unexpected '" + LT(1).GetText() + "'");
			Consume();
			// START, the expression and END are chained as siblings, not as children, so the
			// result reads as a three-node list from START.
			start.SetNextSibling(expr);
			expr.SetNextSibling(Node(T.END, ""));
			returnAST = start;
		}

		private AST Node(int type, string text)
		{
			return astFactory.Create(type, text);
		}

		private AST Node(int type, string text, AST first, AST second)
		{
			AST node = Node(type, text);
			node.AddChild(first);
			node.AddChild(second);
			return node;
		}

		private RecognitionException Error(string message)
		{
			// The message becomes "unexpected end of expression" whenever the lookahead is
			// LEXER_END, whatever the caller passed; the current token goes with it for position.
			return new RecognitionException(LA(1) == Token.LEXER_END ? "unexpected end of expression" : message, LT(1));
		}

		private AST Expr()
		{
			AST left = AndExpr();
			// "a or b or c" becomes OR(OR(a, b), c), and since each operand comes from AndExpr, "a
			// or b and c" becomes OR(a, AND(b, c)).
			while (LA(1) == Token.OR)
			{
				Consume();
				left = Node(T.OR, "or", left, AndExpr());
			}
			return left;
		}

		private AST AndExpr()
		{
			AST left = EqualityExpr();
			while (LA(1) == Token.AND)
			{
				Consume();
				left = Node(T.AND, "and", left, EqualityExpr());
			}
			return left;
		}

		private AST EqualityExpr()
		{
			AST left = RelationalExpr();
			while (true)
			{
				switch (LA(1))
				{
					case Token.EQUAL:
						Consume();
						left = Node(T.EQ, "=", left, RelationalExpr());
						break;
					case Token.NOT_EQUAL:
						Consume();
						left = Node(T.NOT_EQ, "!=", left, RelationalExpr());
						break;
					default:
						return left;
				}
			}
		}

		private AST RelationalExpr()
		{
			AST left = AdditiveExpr();
			while (true)
			{
				switch (LA(1))
				{
					case Token.LT:
						Consume();
						left = Node(T.LT, "<", left, AdditiveExpr());
						break;
					case Token.GT:
						Consume();
						left = Node(T.GT, ">", left, AdditiveExpr());
						break;
					// LESS_THAN and GREATER_THAN are the "<=" and ">=" tokens, hence LE and GE; LT
					// and GT are the strict ones.
					case Token.LESS_THAN:
						Consume();
						left = Node(T.LE, "<=", left, AdditiveExpr());
						break;
					case Token.GREATER_THAN:
						Consume();
						left = Node(T.GE, ">=", left, AdditiveExpr());
						break;
					default:
						return left;
				}
			}
		}

		private AST AdditiveExpr()
		{
			AST left = MultiplicativeExpr();
			while (true)
			{
				switch (LA(1))
				{
					case Token.PLUS:
						Consume();
						left = Node(T.PLUS, "+", left, MultiplicativeExpr());
						break;
					case Token.HYPHEN:
						// The same HYPHEN token is the unary minus in UnaryExpr, so "a - -b" gives
						// MINUS(a, UMINUS(b)).
						Consume();
						left = Node(T.MINUS, "-", left, MultiplicativeExpr());
						break;
					default:
						return left;
				}
			}
		}

		private AST MultiplicativeExpr()
		{
			AST left = UnaryExpr();
			while (true)
			{
				switch (LA(1))
				{
					case Token.MULTIPLY:
						Consume();
						left = Node(T.MULT, "*", left, UnaryExpr());
						break;
					case Token.DIV:
						Consume();
						left = Node(T.DIV, "div", left, UnaryExpr());
						break;
					case Token.MOD:
						Consume();
						left = Node(T.MOD, "mod", left, UnaryExpr());
						break;
					default:
						return left;
				}
			}
		}

		private AST UnaryExpr()
		{
			// Minus recurses, so "--x" nests two UMINUS nodes, and it wraps a whole union: "-a |
			// b" gives UMINUS(BAR(a, b)).
			if (LA(1) == Token.HYPHEN)
			{
				Consume();
				AST minus = Node(T.UMINUS, "-");
				minus.AddChild(UnaryExpr());
				return minus;
			}
			return UnionExpr();
		}

		private AST UnionExpr()
		{
			AST left = PathExpr();
			while (LA(1) == Token.UNION)
			{
				Consume();
				left = Node(T.BAR, "|", left, PathExpr());
			}
			return left;
		}

		private AST PathExpr()
		{
			// The first token decides: a variable, "(", a literal, a number or a function name
			// starts a filter expression; "/" or "//" starts an absolute path; any other token
			// starts a relative path, and Step reports it if no step can begin there.
			switch (LA(1))
			{
				case Token.DOLLAR:
				case Token.LPAREN:
				case Token.QUOTED_STRING:
				case Token.DIGITS:
				case Token.FUNCTION_NAME:
					AST filter = FilterExpr();
					// A filter followed by "/" or "//" becomes the leftmost operand of
					// FILTER_PATH: "$v/a" gives FILTER_PATH(SLASH($v, STEP a)).
					if (LA(1) != Token.SLASH && LA(1) != Token.SLASHSLASH)
						return filter;
					AST path = Node(T.FILTER_PATH, "FILTER_PATH");
					path.AddChild(Steps(filter));
					return path;
				case Token.SLASH:
				case Token.SLASHSLASH:
					bool descendant = LA(1) == Token.SLASHSLASH;
					Consume();
					// The leading separator is the root node; "/a/b" gives
					// ABSOLUTE_PATH(SLASH(SLASH(STEP a, STEP b))), while a lone "/" leaves that
					// SLASH without children.
					AST root = descendant ? Node(T.DOUBLE_SLASH, "//") : Node(T.SLASH, "/");
					// A lone "/" is the root; "//" needs a step after it.
					if (descendant || StartsStep())
						root.AddChild(Steps(Step()));
					AST absolute = Node(T.ABSOLUTE_PATH, "ABSOLUTE_PATH");
					absolute.AddChild(root);
					return absolute;
				default:
					AST relative = Node(T.RELATIVE_PATH, "RELATIVE_PATH");
					relative.AddChild(Steps(Step()));
					return relative;
			}
		}

		/// <summary>The steps after first, each joined to what comes before it by its "/" or "//".</summary>
		private AST Steps(AST first)
		{
			// Each separator takes the tree built so far as its left child: "a/b//c" gives
			// DOUBLE_SLASH(SLASH(a, b), c).
			AST left = first;
			while (LA(1) == Token.SLASH || LA(1) == Token.SLASHSLASH)
			{
				AST op = LA(1) == Token.SLASH ? Node(T.SLASH, "/") : Node(T.DOUBLE_SLASH, "//");
				Consume();
				op.AddChild(left);
				op.AddChild(Step());
				left = op;
			}
			return left;
		}

		private bool StartsStep()
		{
			// The tokens that Step or NodeTest can take first; this decides whether a "/" is
			// followed by a path.
			switch (LA(1))
			{
				case Token.NCNAME:
				case Token.QNAME:
				case Token.ASTERISK:
				case Token.ATSIGN:
				case Token.DOT:
				case Token.DOTDOT:
				case Token.NODE_TYPE:
				case Token.CARET:
				case Token.BANG:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// A STEP node: the axis as written ("" for the child axis, "@", "!", "^" or "name::"),
		/// the node test and the predicate list.
		/// </summary>
		private AST Step()
		{
			AST step = Node(T.STEP, "STEP");
			string axis = "";
			switch (LA(1))
			{
				case Token.DOT:
				case Token.DOTDOT:
					// "." and ".." take an empty axis and no PLIST, so this STEP has two children
					// where the others have three.
					step.AddChild(Node(T.AXIS, ""));
					step.AddChild(LA(1) == Token.DOT ? Node(T.DOT, ".") : Node(T.DOUBLE_DOT, ".."));
					Consume();
					return step;
				case Token.ATSIGN:
					axis = "@";
					Consume();
					break;
				case Token.BANG:
					axis = "!";
					Consume();
					break;
				case Token.CARET:
					axis = "^";
					Consume();
					break;
				case Token.NCNAME:
					// Only a name followed by "::" is an axis: "child::x" gives the axis
					// "child::". A bare name is left for NodeTest, under the child axis "".
					if (LA(2) == Token.COLONCOLON)
					{
						axis = LT(1).GetText() + "::";
						Consume();
						Consume();
					}
					break;
			}
			step.AddChild(Node(T.AXIS, axis));
			step.AddChild(NodeTest());
			AST predicates = Node(T.PLIST, "PLIST");
			Predicates(predicates);
			step.AddChild(predicates);
			return step;
		}

		private AST NodeTest()
		{
			AST test;
			switch (LA(1))
			{
				case Token.NCNAME:
					// "p:*" arrives as three tokens and becomes COLON(NCNAME p, STAR).
					if (LA(2) == Token.COLON && LA(3) == Token.ASTERISK)
					{
						AST prefix = Node(T.NCNAME, LT(1).GetText());
						Consume();
						Consume();
						Consume();
						return Node(T.COLON, ":", prefix, Node(T.STAR, "*"));
					}
					test = Node(T.NCNAME, LT(1).GetText());
					Consume();
					return test;
				case Token.QNAME:
					test = Node(T.QNAME, LT(1).GetText());
					Consume();
					return test;
				case Token.ASTERISK:
					Consume();
					return Node(T.STAR, "*");
				case Token.NODE_TYPE:
					test = Node(T.NODE_TYPE, LT(1).GetText());
					Consume();
					// A node type test needs its parentheses and may hold one literal, as in
					// "processing-instruction('x')", kept as a STRING child.
					Match(Token.LPAREN);
					if (LA(1) == Token.QUOTED_STRING)
					{
						test.AddChild(Node(T.STRING, LT(1).GetText()));
						Consume();
					}
					MatchOrFail(Token.RPAREN, "')'");
					return test;
				default:
					throw Error("expecting a name test, found '" + LT(1).GetText() + "'");
			}
		}

		private void Predicates(AST list)
		{
			// Each predicate is a full Expr, so nested predicates such as "a[b[c]]" parse by
			// recursion.
			while (LA(1) == Token.LBRACK)
			{
				Consume();
				list.AddChild(Expr());
				MatchOrFail(Token.RBRACK, "']'");
			}
		}

		private AST FilterExpr()
		{
			AST primary = PrimaryExpr();
			// Without "[" the primary is returned as it is; with one, FILTER_EXPR holds the
			// primary and its PLIST.
			if (LA(1) != Token.LBRACK)
				return primary;
			AST predicates = Node(T.PLIST, "PLIST");
			Predicates(predicates);
			return Node(T.FILTER_EXPR, "FILTER_EXPR", primary, predicates);
		}

		private AST PrimaryExpr()
		{
			AST node;
			switch (LA(1))
			{
				case Token.DOLLAR:
					Consume();
					// A "$" must be followed directly by a name; the name's token kind, NCNAME or
					// QNAME, is kept under VARREF.
					if (LA(1) != Token.NCNAME && LA(1) != Token.QNAME)
						throw Error("expecting a variable name, found '" + LT(1).GetText() + "'");
					node = Node(T.VARREF, "VARREF");
					node.AddChild(Node(LA(1) == Token.NCNAME ? T.NCNAME : T.QNAME, LT(1).GetText()));
					Consume();
					return node;
				case Token.LPAREN:
					Consume();
					// The LPAREN node keeps the grouping in the tree, so "(a|b)[1]" filters the
					// union rather than b.
					node = Node(T.LPAREN, "(");
					node.AddChild(Expr());
					MatchOrFail(Token.RPAREN, "')'");
					return node;
				case Token.QUOTED_STRING:
					node = Node(T.STRING, LT(1).GetText());
					Consume();
					return node;
				case Token.DIGITS:
					node = Node(T.NUMBER, LT(1).GetText());
					Consume();
					return node;
				default:
					// PathExpr reaches this case only with FUNCTION_NAME, the one remaining token
					// it routes here; Match still checks it.
					node = Node(T.FUNCTION, "FUNCTION");
					node.AddChild(Node(T.FUNCTION_NAME, LT(1).GetText()));
					Match(Token.FUNCTION_NAME);
					Match(Token.LPAREN);
					AST args = Node(T.ELIST, "ELIST");
					// An immediate ")" leaves ELIST empty; otherwise the arguments are
					// comma-separated expressions, so "f(a, b)" gives ELIST(a, b).
					if (LA(1) != Token.RPAREN)
					{
						args.AddChild(Expr());
						while (LA(1) == Token.COMMA)
						{
							Consume();
							args.AddChild(Expr());
						}
					}
					MatchOrFail(Token.RPAREN, "')'");
					node.AddChild(args);
					return node;
			}
		}

		private void MatchOrFail(int type, string expected)
		{
			// Unlike Match, this throws through Error with a message that names the expected token
			// and the one found.
			if (LA(1) != type)
				throw Error("expecting " + expected + ", found '" + LT(1).GetText() + "'");
			Consume();
		}
	}
}
