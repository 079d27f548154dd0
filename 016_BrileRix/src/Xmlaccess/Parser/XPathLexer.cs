/*
 * Tokenizes an XPath string for an ANTLR parser in two layers. SimpleLexer walks the characters
 * and emits a start token, one token per lexical item, an end token and then EOF. It uses the type
 * of the last token to tell name tests from operators such as '*', 'and' or 'div'. XPathLexer
 * wraps it and, through a stack of pushed-back tokens, merges prefix, colon and local name into a
 * single QNAME. It also retypes a name followed by '(' as a node type or a function name, so
 * parsers should call NextToken on the outer class for these rewrites to apply.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using Antlr;
using Token = BrileRix.Xmlaccess.Parser.Antlr.XPathParser.Token;
using XMLChar = BrileRix.Xmlaccess.Intrinsics.XMLChar;

namespace BrileRix.Xmlaccess.Parser
{
	public class XPathLexer : TokenStream
	{
		/// <summary>
		/// Holds tokens read ahead but not yet returned; GetToken drains it before asking Child, so
		/// pushed tokens come back last-pushed-first.
		/// </summary>
		private JStack Lookahead;
		private TokenStream Child;
		/// <summary>
		/// Names that are node type tests, rather than function calls, when they are followed by
		/// '('.
		/// </summary>
		private static IJSet NodeTypes;

		static XPathLexer()
		{
			NodeTypes = new JHashSet();
			NodeTypes.Add("comment");
			NodeTypes.Add("node");
			NodeTypes.Add("processing-instruction");
			NodeTypes.Add("text");
		}

		public XPathLexer(System.String @string)
		{
			Lookahead = new JStack();
			Child = new SimpleLexer(@string);
		}


		/// <summary>
		/// Overridden TokenStream from ANTLR; retrieves tokens one by one
		/// rather than in a vector all at once.
		/// </summary>
		public virtual global::Antlr.Token NextToken()
		{
			global::Antlr.Token nextItem = GetToken();
			// An NCNAME may start a QName or a call, so up to three more tokens are read and any
			// unused ones are pushed back.
			if (nextItem.getType() == Token.NCNAME)
			{
				global::Antlr.Token colon = GetToken();
				if (colon.getType() == Token.COLON)
				{
					global::Antlr.Token name = GetToken();
					if (name.getType() == Token.NCNAME)
					{
						// For 'x:y' the three tokens become one QNAME token with the text 'x:y'.
						nextItem = new CommonToken(Token.QNAME, nextItem.GetText() + colon.GetText() + name.GetText());
					}
					else
					{
						// Pushed in reverse so that the colon is read back first, keeping the
						// original order.
						Lookahead.Push(name);
						Lookahead.Push(colon);
					}
				}
				else
				{
					Lookahead.Push(colon);
				}
				// Peeks one token past the name. For example, 'count(' makes 'count' a
				// FUNCTION_NAME and 'text(' makes 'text' a NODE_TYPE; the peeked token is always
				// pushed back.
				global::Antlr.Token next = GetToken();
				if (next.getType() == Token.LPAREN)
				{
					int type = NodeTypes.Contains(nextItem.GetText()) ? Token.NODE_TYPE : Token.FUNCTION_NAME;
					nextItem.SetType(type);
				}
				Lookahead.Push(next);
			}
			return nextItem;
		}


		private global::Antlr.Token GetToken()
		{
			if (!Lookahead.Empty())
			{
				return (global::Antlr.Token) Lookahead.Pop();
			}
			return Child.NextToken();
		}


		/// <summary>
		/// Simple XPath tokenizer. Implements the NameTest check
		/// from Appendix A, resets when a new query string is set,
		/// and does not eat start or end tokens.
		/// </summary>
		internal class SimpleLexer : TokenStream
		{
			/// <summary>
			/// Local type codes that are not taken from Token.
			/// </summary>
			private const int EOF_TYPE = 1;
			private const int CARET = 14;
			private const int BANG = 15;

			internal SimpleLexer(System.String @string)
			{
				_AP_Init();
				Xpath = @string.ToCharArray();
				Offset = 0;
				LastToken = - 1;
                Started = false;
                Ended = false;
			}


			public virtual global::Antlr.Token NextToken()
			{
				// The first call returns an empty LEXER_START token without moving the cursor, so
				// EntityExpected treats the start of the query as a place where a name is
				// expected.
				if (!Started)
				{
					Started = true;
					return Consume(0, Token.LEXER_START);
				}

				while (Offset < Xpath.Length && char.IsWhiteSpace(Xpath[Offset]))
					Offset++;
				// Once input is exhausted, one empty LEXER_END token is returned, and EOF_TYPE on
				// every later call.
				if (!(Offset < Xpath.Length))
				{
					if (!Ended)
					{
						Ended = true;
						return Consume(0, Token.LEXER_END);
					}
					return Consume(0, EOF_TYPE);
				}

				char c;
				int startOffset = Offset;

				switch (Xpath[Offset])
				{
					case '(':
						return Consume(1, Token.LPAREN);

					case ')':
						return Consume(1, Token.RPAREN);

					case '[':
						return Consume(1, Token.LBRACK);

					case ']':
						return Consume(1, Token.RBRACK);

					// '..' gives DOTDOT, '.5' starts a number, and any other '.' is DOT.
					case '.':
						c = NextChar();
						if (c == '.')
						{
							return Consume(2, Token.DOTDOT);
						}
						else if (c >= '0' && c <= '9')
							return MakeNumber();
						else
						{
							return Consume(1, Token.DOT);
						}

					case ':':
						if (NextChar() == ':')
							return Consume(2, Token.COLONCOLON);
						else
							return Consume(1, Token.COLON);

					// The slashes of '//' may have whitespace between them; NextCharIs returns how
					// many characters to consume, for example 3 for '/ /'.
					case '/':
						int after = NextCharIs('/');
						if (after > 0)
							return Consume(after, Token.SLASHSLASH);
						else
							return Consume(1, Token.SLASH);

					case '@':
						return Consume(1, Token.ATSIGN);

					case '^':
						return Consume(1, CARET);

					case ',':
						return Consume(1, Token.COMMA);

					case '|':
						return Consume(1, Token.UNION);

					case '+':
						return Consume(1, Token.PLUS);

					case '-':
						return Consume(1, Token.HYPHEN);

					case '=':
						return Consume(1, Token.EQUAL);

					case '!':
						after = NextCharIs('=');
						if (after > 0)
							return Consume(after, Token.NOT_EQUAL);
						else
							return Consume(1, BANG);

					case '>':
						after = NextCharIs('=');
						if (after > 0)
							return Consume(after, Token.GREATER_THAN);
						else
							return Consume(1, Token.GT);

					case '<':
						after = NextCharIs('=');
						if (NextChar() == '=')
							return Consume(after, Token.LESS_THAN);
						else
							return Consume(1, Token.LT);

					case '$':
						return Consume(1, Token.DOLLAR);

					case '*':
						// pg.641 Ambiguity check
						return Consume(1, EntityExpected() ? Token.ASTERISK : Token.MULTIPLY);

						// Distinguishing names from keywords:
						// see rule 30 in XPath 3.7 NameTest
					case 'a':
						// A keyword is taken only where an operator may come and only when the
						// word is not part of a longer name, so 'and' in '/and' or in 'android'
						// stays a name.
						if (!EntityExpected() && IsNext(AND))
							return Consume(AND.Length, Token.AND);
						else
							return MakeName();

					case 'o':
						if (!EntityExpected() && IsNext(OR))
							return Consume(OR.Length, Token.OR);
						else
							return MakeName();

					case 'm':
						if (!EntityExpected() && IsNext(MOD))
							return Consume(MOD.Length, Token.MOD);
						else
							return MakeName();

					case 'd':
						if (!EntityExpected() && IsNext(DIV))
							return Consume(DIV.Length, Token.DIV);
						else
							return MakeName();

					case '\'':
					case '\"':
						return MakeString();

					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						return MakeNumber();

					// Every other character goes to MakeName, which throws if that character
					// cannot start a name.
					default:
						return MakeName();
				}
			}


			private System.String GetString(int start, int length)
			{
				return new System.String(Xpath, start, length);
			}


			/// <summary>
			/// The token text is the next numChars characters and may be empty; recording the type
			/// in LastToken is what EntityExpected relies on.
			/// </summary>
			private global::Antlr.Token Consume(int numChars, int tokType)
			{
				global::Antlr.Token t = new CommonToken(tokType, GetString(Offset, numChars));
				t.SetLine(1);
				t.SetColumn(Offset);
				Offset += numChars;
				LastToken = tokType;
				return t;
			}


			private char NextChar()
			{
				// Returns the character after the cursor, or the zero character at the end of
				// input.
				return((Offset + 1 < Xpath.Length) ? Xpath[Offset + 1] : ((char) (0)));
			}


			private char NextCharIs(int after)
			{
				int pos = after + 1;
				while (pos < Xpath.Length && char.IsWhiteSpace(Xpath[pos]))
					pos++;
				return((pos < Xpath.Length) ? Xpath[pos] : ((char) (0)));
			}


			private int NextCharIs(char c)
			{
				return NextCharIs(Offset, c);
			}


			private int NextCharIs(int after, char c)
			{
				// Skips whitespace after position after, then returns the count of characters from
				// after through c, or -1 when the next non-space character is not c. With after at
				// the first '/' of '/ /', that count is 3.
				int pos = after + 1;
				while (pos < Xpath.Length && char.IsWhiteSpace(Xpath[pos]))
					pos++;
				if (pos >= Xpath.Length || Xpath[pos] != c)
					return - 1;
				else
					return pos - after + 1;
			}


			/// <summary>
			/// Matches str at the cursor and requires that no NCName character follows, so a
			/// keyword must stand alone.
			/// </summary>
			private bool IsNext(char[] str)
			{
				int len = str.Length;
				if (Offset + len > Xpath.Length)
				{
					return false;
				}
				for (int i = 0; i < len; i++)
				{
					if (Xpath[Offset + i] != str[i])
					{
						return false;
					}
				}
				if (Offset + len < Xpath.Length && IsNCNameChar(Xpath[Offset + len]))
				{
					return false;
				}
				return true;
			}


			// ugly hack, but rather than choosing operators from names heavily
			// depends on previous token, this logic allows for check/need basis
			private bool EntityExpected()
			{
				// True when the previous token leaves a name or operand expected next; any other
				// type, such as NCNAME or RPAREN, means an operator comes next.
				switch (LastToken)
				{
					case Token.LEXER_START:
					case Token.SLASH:
					case Token.SLASHSLASH:
					case Token.COLON:
					case Token.ATSIGN:
					case Token.COLONCOLON:
					case CARET:
					case BANG:
					case Token.LPAREN:
					case Token.LBRACK:
					case Token.DIV:
					case Token.AND:
					case Token.MOD:
					case Token.MULTIPLY:
					case Token.OR:
					case Token.COMMA:
					case Token.UNION:
					case Token.PLUS:
					case Token.HYPHEN:
					case Token.NOT_EQUAL:
					case Token.LESS_THAN:
					case Token.GREATER_THAN:
					case Token.LT:
					case Token.GT:
					case Token.EQUAL:
						return true;

					default:
						return false;
				}
			}


			/// <summary>
			/// Scans to the next quote of the same kind with no escape handling. The token text
			/// keeps both quotes, so 'ab' consumes four characters, and a missing closing quote
			/// throws.
			/// </summary>
			private global::Antlr.Token MakeString()
			{
				char quote = Xpath[Offset];

				int len = Offset + 1;
				while (len < Xpath.Length)
				{
					if (Xpath[len] == quote)
						break;
					len++;
				}
				if (!(len < Xpath.Length))
				{
					throw new TokenStreamException("no match for the quote at column " + Offset);
				}

				return Consume(len - Offset + 1, Token.QUOTED_STRING);
			}


            private global::Antlr.Token MakeNumber()
            {
                int e = Offset;

                bool isAPoint = false;
                // Accepts digits and at most one '.', stopping at a second one: '3.14.1' yields
                // DIGITS '3.14'.
                while (e < Xpath.Length)
                {
                    char v = Xpath[e];
                    if (v == '.')
                    {
                        if (isAPoint)
                        {
                            break;
                        }
                        else
                        {
                            isAPoint = true;
                        }
                    }
                    else if (v < '0' || v > '9')
                    {
                        break;
                    }

                    e++;
                }

                // A '.' on its own is not a number and is rejected.
                if (e == Offset + 1 && Xpath[Offset] == '.')
                {
                    throw new TokenStreamException("unexpected '.' at column " + Offset);
                }

                return Consume(e - Offset, Token.DIGITS);
            }

			private global::Antlr.Token MakeName()
			{
				if (!IsInitialNCNameChar(Xpath[Offset]))
				{
					throw new TokenStreamException("illegal character at column " + Offset);
				}

				// The colon is not an NCName character, so 'x:y' comes out as NCNAME, COLON,
				// NCNAME for the outer lexer to merge.
				int e = Offset + 1;
				while (e < Xpath.Length && IsNCNameChar(Xpath[e]))
				{
					e++;
				}

				return Consume(e - Offset, Token.NCNAME);
			}


			private bool IsNCNameChar(char c)
			{
				return XMLChar.IsNCName(c);
			}


			private bool IsInitialNCNameChar(char c)
			{
				return XMLChar.IsNCNameStart(c);
			}

			/// <summary>
			/// Each flag is set once, so LEXER_START and LEXER_END are each returned exactly once.
			/// </summary>
			private bool Started;
			private bool Ended;


			/// <summary>
			/// The string being tokenized.
			/// </summary>
			private char[] Xpath;

			/// <summary>
			/// Current state of the cursor (in Xpath).
			/// </summary>
			private int Offset;

			/// <summary>
			/// The last token type returned in NextToken; needed to implement
			/// the lookahead shown in Table-31 of Appendix A (Lexical Structure)
			/// but not covered in Table-30.
			/// </summary>
			private int LastToken;

			/// <summary>
			/// Keyword spellings matched by IsNext against the characters at the cursor.
			/// </summary>
			private static readonly char[] AND = new char[]{'a', 'n', 'd'};
			private static readonly char[] DIV = new char[]{'d', 'i', 'v'};
			private static readonly char[] MOD = new char[]{'m', 'o', 'd'};
			private static readonly char[] OR = new char[]{'o', 'r'};
            void _AP_Init()
            {
                Started = false;
                Ended = false;
            }
        }
    }
}
