/*
 * Parses an XPath expression string into an ANTLR tree and then works on that tree in three ways:
 * it turns the tree back into expression text, dumps it indented with token names, and rewrites
 * two kinds of extended steps into function calls. The constructor runs the lexer and recognizer
 * once and keeps the resulting tree, and MakeString and DumpTree walk it recursively through
 * first-child and next-sibling links. TreeTransformer takes such a tree and a namespace resolver
 * and gathers the path nodes. It flattens each path into a list of steps and separators, then
 * rebuilds changed paths in place so parent links stay valid.
 */
namespace BrileRix.Xmlaccess.Parser
{
	using System;
	using ASTFactory = global::Antlr.ASTFactory;
	using Parser = global::Antlr.Parser;
	using TokenStream = global::Antlr.TokenStream;
	using Collections = global::Antlr.Collections;
	using XsltException = System.Xml.Xsl.XsltException;
	using JArrayList = BrileRix.Framework.Util.JArrayList;
	using IJList = BrileRix.Framework.Util.IJList;
	using JPrintWriter = BrileRix.Framework.IO.JPrintWriter;
	using JOutputStream = BrileRix.Framework.IO.JOutputStream;
	using JWriter = BrileRix.Framework.IO.JWriter;
	using JSystem = BrileRix.Framework.Lang.JSystem;
	using StringBuilder = BrileRix.System_Mappings.StringBuilder;
	using String = BrileRix.System_Mappings.String;
	using StringSupport = BrileRix.Framework.Lang.StringSupport;
	using Support = BrileRix.Framework.Support;
	/// <summary>
	/// Represents an XPath parse tree.  Provides helper methods for common XPath tree operations.
	/// </summary>
	public class XPathTree
	{
		private string XpathString;
		private Collections.AST XpathTree;

		/// <summary>
		/// Holds the token names indexed by token type. The static constructor fills it once, and
		/// DumpTree reads it.
		/// </summary>
		internal static readonly string[] TokenNames;

		/// <summary>
		/// Constructs an XPathTree for a string.
		/// <exception cref="XsltException" />
		/// </summary>
		public XPathTree(string expr)
		{
			// Any failure from lexing or parsing surfaces as an XsltException that carries only
			// the original message, because the inner exception is passed as null.
			try
			{
				XPathLexer lexer = new XPathLexer(expr);
				XPathRecognizer parser = new XPathRecognizer(lexer);
				parser.XpathExpr();
				XpathTree = parser.GetAST();
			}
			catch(Exception e)
			{
				System.Exception e1 = new XsltException(e.Message, null);
				if(e1.Equals(e))
				{
					throw;
				}

				throw e1;
			}
		}
		/// <summary>
		/// Returns the parse tree for this expression.
		/// </summary>
		public virtual Collections.AST GetTree()
		{
			return XpathTree;
		}
		/// <summary>
		/// Returns the <see cref="XPathTree" /> as a string.
		/// </summary>
		public virtual string MakeString()
		{
			return MakeString(XpathTree);
		}
		/// <summary>
		/// Returns the a String for a parse tree starting with <c>top</c>.
		/// </summary>
		public static string MakeString(Collections.AST top)
		{
			System.Text.StringBuilder buff = new System.Text.StringBuilder();
			Append(top, buff);
			return buff.ToString();
		}
		/// <summary>
		/// Writes one node and, for most types, its children. Siblings are followed only where a
		/// case walks them explicitly, so calling Append on a child prints that child alone, and an
		/// unknown type throws.
		/// </summary>
		private static void Append(Collections.AST xpath, System.Text.StringBuilder buff)
		{
			if(xpath == null)
			{
				return;
			}

			Collections.AST firstChild;
			Collections.AST nextSibling;
			switch(xpath.getType())
			{
				case XPathTokenTypes_Constants.START:
					// START prints nothing itself, because the expression lies in its following
					// sibling.
					Append(xpath.GetNextSibling(), buff);
					break;
				case XPathTokenTypes_Constants.ABSOLUTE_PATH:
				case XPathTokenTypes_Constants.RELATIVE_PATH:
				case XPathTokenTypes_Constants.FILTER_PATH:
					Append(xpath.GetFirstChild(), buff);
					break;
				case XPathTokenTypes_Constants.END:
					break;
				case XPathTokenTypes_Constants.SLASH:
				case XPathTokenTypes_Constants.DOUBLE_SLASH:
				case XPathTokenTypes_Constants.COLON:
					// A separator with one child is a leading one, as in "/a", and is printed
					// before that child. With two children it goes between them, so SLASH(a, b)
					// gives "a/b" and COLON(p, n) gives "p:n".
					firstChild = xpath.GetFirstChild();
					Collections.AST secondChild = (firstChild == null)?null:firstChild.GetNextSibling();
					bool singleChild = (secondChild == null);
					if(!singleChild)
					{
						Append(firstChild, buff);
					}

					StringBuilder.append(buff, xpath.GetText());
					Append(singleChild?firstChild:secondChild, buff);
					break;
				case XPathTokenTypes_Constants.LPAREN:
					StringBuilder.append(buff, '(');
					firstChild = xpath.GetFirstChild();
					Append(firstChild, buff);
					StringBuilder.append(buff, ')');
					break;
				case XPathTokenTypes_Constants.UMINUS:
					StringBuilder.append(buff, '-');
					firstChild = xpath.GetFirstChild();
					Append(firstChild, buff);
					break;
				case XPathTokenTypes_Constants.BAR:
				case XPathTokenTypes_Constants.OR:
				case XPathTokenTypes_Constants.AND:
				case XPathTokenTypes_Constants.MOD:
				case XPathTokenTypes_Constants.DIV:
				case XPathTokenTypes_Constants.MULT:
				case XPathTokenTypes_Constants.EQ:
				case XPathTokenTypes_Constants.NOT_EQ:
				case XPathTokenTypes_Constants.GE:
				case XPathTokenTypes_Constants.GT:
				case XPathTokenTypes_Constants.LE:
				case XPathTokenTypes_Constants.LT:
				case XPathTokenTypes_Constants.PLUS:
				case XPathTokenTypes_Constants.MINUS:
					// Prints the left operand, the operator text and the right operand with single
					// spaces between them, so "a + 1". The node is expected to have two children.
					firstChild = xpath.GetFirstChild();
					Append(firstChild, buff);
					StringBuilder.append(buff, ' ');
					StringBuilder.append(buff, xpath.GetText());
					StringBuilder.append(buff, ' ');
					Append(firstChild.GetNextSibling(), buff);
					break;
				case XPathTokenTypes_Constants.STAR:
				case XPathTokenTypes_Constants.DOT:
				case XPathTokenTypes_Constants.DOUBLE_DOT:
				case XPathTokenTypes_Constants.NCNAME:
				case XPathTokenTypes_Constants.QNAME:
				case XPathTokenTypes_Constants.NUMBER:
				case XPathTokenTypes_Constants.STRING:
				case XPathTokenTypes_Constants.FUNCTION_NAME:
				case XPathTokenTypes_Constants.AXIS:
					StringBuilder.append(buff, xpath.GetText());
					break;
				// A node test prints its text and then parentheses around an optional argument
				// child, so "node()".
				case XPathTokenTypes_Constants.NODE_TYPE:
					StringBuilder.append(buff, xpath.GetText());
					StringBuilder.append(buff, '(');
					firstChild = xpath.GetFirstChild();
					Append(firstChild, buff);
					StringBuilder.append(buff, ')');
					break;
				case XPathTokenTypes_Constants.PLIST:
					// Each predicate child gets its own brackets, so two predicates give
					// "[1][@x]".
					Collections.AST item = xpath.GetFirstChild();
					while(item != null)
					{
						StringBuilder.append(buff, '[');
						Append(item, buff);
						StringBuilder.append(buff, ']');
						item = item.GetNextSibling();
					}

					break;
				case XPathTokenTypes_Constants.ELIST:
					// Joins the arguments with ", " and puts nothing before the first one.
					bool firstTime = true;
					item = xpath.GetFirstChild();
					while(item != null)
					{
						if(!firstTime)
						{
							StringBuilder.append(buff, ", ");
						}

						Append(item, buff);
						item = item.GetNextSibling();
						firstTime = false;
					}

					break;
				case XPathTokenTypes_Constants.FILTER_EXPR:
					// The predicate list is the sibling that follows the primary expression, which
					// is the layout MakeFunctionCall builds.
					Collections.AST primary = xpath.GetFirstChild();
					Collections.AST predicates = primary.GetNextSibling();
					Append(primary, buff);
					Append(predicates, buff);
					break;
				case XPathTokenTypes_Constants.STEP:
					// Prints axis, node test and predicates back to back. The axis text carries
					// its own "::", so the ExpandedDoubleSlash step prints as
					// "descendant-or-self::node()".
					Collections.AST axis = xpath.GetFirstChild();
					Collections.AST qname = axis.GetNextSibling();
					Collections.AST predicateList = (qname != null)?qname.GetNextSibling():null;
					Append(axis, buff);
					Append(qname, buff);
					Append(predicateList, buff);
					break;
				case XPathTokenTypes_Constants.VARREF:
					Collections.AST varName = xpath.GetFirstChild();
					StringBuilder.append(buff, '$');
					Append(varName, buff);
					break;
				case XPathTokenTypes_Constants.FUNCTION:
					Collections.AST name = xpath.GetFirstChild();
					Collections.AST list = name.GetNextSibling();
					Append(name, buff);
					StringBuilder.append(buff, '(');
					Append(list, buff);
					StringBuilder.append(buff, ')');
					break;
				default:
					throw new System.SystemException("unknown token " + Support.ToString(xpath.GetText()));
			}
		}
		/// <summary>
		/// Dumps the contents of an <see cref="XPathTree" />
		/// </summary>
		/// <param name="out">The output stream tpo dump the expression to.</param>
		public virtual void DumpTree(JPrintWriter @out)
		{
			DumpTree(XpathTree, 0, @out);
		}

		/// <summary>
		/// Prints each node as name:text, indented two spaces per depth, then its children one
		/// level deeper, then its siblings at the same depth.
		/// </summary>
		private static void DumpTree(Collections.AST ast, int indent, JPrintWriter @out)
		{
			if(ast == null)
			{
				return;
			}

			for(int i = 0; i < indent; i++)
			{
				@out.Print(" ");
			}

			@out.Println(Support.ToString(TokenNames[ast.getType()]) + ":" + Support.ToString(ast.GetText()));
			DumpTree(ast.GetFirstChild(), indent + 2, @out);
			DumpTree(ast.GetNextSibling(), indent, @out);
		}

		static XPathTree()
		{
			// A recognizer over an empty string is built just to read its token-name table.
			XPathLexer lexer = new XPathLexer("");
			XPathRecognizer parser = new XPathRecognizer(lexer);
			TokenNames = parser.GetTokenNames();
		}
		/// <summary>
		/// Rewrites steps whose axis is "!" or document:: into ap:documentAxis calls, and steps
		/// whose axis is "^" or encoded-ref:: into ap:encodedRefAxis calls. It changes the tree
		/// passed to the constructor in place.
		/// </summary>
		public class TreeTransformer
		{
			private ASTFactory Factory;
			private Collections.AST Top;
			/// <summary>
			/// Worklist of path nodes still to inspect. It grows while TransformTree runs, because
			/// each encoded-ref rewrite appends the new prefix path.
			/// </summary>
			private IJList Paths;
			private NamespaceResolver Ns;

			public TreeTransformer(Collections.AST tree, NamespaceResolver res)
			{
				Top = tree;
				Factory = new ASTFactory();
				Paths = new JArrayList();
				Ns = res;
			}

			public virtual void TransformTree()
			{
				FindPaths(Top);
				int i = 0;
				// Size is read again on each pass because Paths grows. The index advances only
				// when a path has no encoded-ref step left. After a rewrite the same path, which
				// now holds the suffix, is checked again with one such step fewer.
				while(i < Paths.Size())
				{
					Collections.AST path = (Collections.AST)Paths.Get(i);
					if(TransformPath(path) == false)
					{
						i++;
					}
				}
			}

			/// <summary>
			/// Collects path nodes in preorder, including paths nested inside predicates and
			/// function arguments.
			/// </summary>
			private void FindPaths(Collections.AST current)
			{
				if(current == null)
				{
					return;
				}

				switch(current.getType())
				{
					case XPathTokenTypes_Constants.ABSOLUTE_PATH:
					case XPathTokenTypes_Constants.RELATIVE_PATH:
					case XPathTokenTypes_Constants.FILTER_PATH:
						Paths.Add(current);
						break;
				}

				FindPaths(current.GetFirstChild());
				FindPaths(current.GetNextSibling());
			}

			private bool TransformPath(Collections.AST path)
			{
				// Flattens the path into alternating steps and separators, so "a/b" gives [a,
				// SLASH, b]. This lets positions be inspected and a prefix cut off.
				IJList steps = new JArrayList();
				AddSteps(steps, path.GetFirstChild());
				for(int i = 0; i < steps.Size(); i++)
				{
					Collections.AST step = (Collections.AST)steps.Get(i);
					if(step.getType() == XPathTokenTypes_Constants.STEP)
					{
						Collections.AST axis = step.GetFirstChild();
						string axisName = axis.GetText();
						if(axisName.Equals("!") || axisName.StartsWith("document::"))
						{
							Collections.AST qname = axis.GetNextSibling();
							Collections.AST @namespace; Collections.AST name;
							// An unprefixed name gets an empty namespace argument. A prefixed name
							// is split at its first colon, and its prefix must resolve or an
							// XsltException is thrown. Other node tests, such as "*", leave the
							// step unchanged. "!p:x" with p bound to U becomes
							// ap:documentAxis('U', 'x') in place, and the path is not split.
							switch(qname.getType())
							{
								case XPathTokenTypes_Constants.NCNAME:
									@namespace = QuotedString("");
									name = QuotedString(qname.GetText());
									break;
								case XPathTokenTypes_Constants.QNAME:
									string wkname = qname.GetText();
									int colon = wkname.IndexOf(':');
									string prefix = StringSupport.Substring(wkname, 0, colon);
									string uri = Ns.GetNamespaceForPrefix(prefix);
									if(uri == null)
									{
										throw new XsltException("Unknown Prefix: " + Support.ToString(prefix), null);
									}
									@namespace = QuotedString(uri);
									name = QuotedString(String.substring(wkname, colon + 1));
									break;
								default:
									continue;
							}

							Collections.AST qpreds = qname.GetNextSibling();
							MakeFunctionCall(step, "ap:documentAxis", @namespace, name, null, qpreds);
						}
						else if(axisName.Equals("^") || axisName.StartsWith("encoded-ref::"))
						{
							Collections.AST qname = axis.GetNextSibling();
							// Only name tests are rewritten; any other node test leaves the step
							// alone.
							switch(qname.getType())
							{
								case XPathTokenTypes_Constants.NCNAME:
								case XPathTokenTypes_Constants.QNAME:
								case XPathTokenTypes_Constants.COLON:
								case XPathTokenTypes_Constants.STAR:
									break;
								default:
									continue;
							}

							Collections.AST qpreds = qname.GetNextSibling();
							// The prefix handed to ap:encodedRefAxis is everything before the
							// separator that precedes this step, so a step must come before it. A
							// leading step gets "." and "/" inserted in front: [^x, ...] becomes
							// [., /, ^x, ...] and the prefix is ".".
							if(i == 0)
							{
								steps.Add(0, Factory.Create(XPathTokenTypes_Constants.SLASH, "/"));
								steps.Add(0, Factory.Create(XPathTokenTypes_Constants.DOT, "."));
								i = 2;
							}
							else
							{
								// For "//^x" the list is [//, ^x], so a "." goes in front to give
								// the prefix a context to start from.
								if(i == 1)
								{
									Collections.AST wkfirst = (Collections.AST)steps.Get(0);
									if(wkfirst.getType() == XPathTokenTypes_Constants.DOUBLE_SLASH)
									{
										steps.Add(0, Factory.Create(XPathTokenTypes_Constants.DOT, "."));
										i = 2;
									}
								}
							}

							Collections.AST prevStep = (Collections.AST)steps.Get(i - 1);
							// A "//" cannot be cut between its halves. It therefore becomes "/",
							// and a descendant-or-self::node() step and another "/" are inserted
							// before the current step. [., //, ^x] turns into [., /, STEP, /, ^x]
							// with i = 4, and the prefix becomes "./descendant-or-self::node()".
							if(prevStep.getType() == XPathTokenTypes_Constants.DOUBLE_SLASH)
							{
								prevStep.SetType(XPathTokenTypes_Constants.SLASH);
								prevStep.SetText("/");
								steps.Add(i, Factory.Create(XPathTokenTypes_Constants.SLASH, "/"));
								steps.Add(i, ExpandedDoubleSlash());
								i = i + 2;
							}

							// An unprefixed name or "*" leaves uri null. QuotedString then returns
							// null, so the call gets only two arguments.
							string uri = null;
							string prefix;
							string name;
							switch(qname.getType())
							{
								case XPathTokenTypes_Constants.COLON:
								case XPathTokenTypes_Constants.QNAME:
									if(qname.getType() == XPathTokenTypes_Constants.COLON)
									{
										Collections.AST prefixNode = qname.GetFirstChild();
										prefix = prefixNode.GetText();
										name = prefixNode.GetNextSibling().GetText();
									}
									else
									{
										string wkname = qname.GetText();
										int colon = wkname.IndexOf(':');
										prefix = StringSupport.Substring(wkname, 0, colon);
										name = String.substring(wkname, colon + 1);
									}

									if(Ns != null)
									{
										uri = Ns.GetNamespaceForPrefix(prefix);
									}

									if(uri == null)
									{
										throw new XsltException("Unknown Prefix: " + Support.ToString(prefix), null);
									}

									break;
								default:
									name = qname.GetText();
									break;
							}

							TransformEncodedRef(path, steps, name, uri, qpreds, i);
							// Returning true tells TransformTree to look at this path again.
							return true;
						}
					}
				}

				return false;
			}

			private void TransformEncodedRef(Collections.AST path, IJList steps, string name, string uri, Collections.AST predicates, int index)
			{
				// The prefix is built before the step is rewritten. steps[index - 1] is the
				// separator and is dropped, so for [a, /, ^b, /, c] with index 2 the prefix is
				// RELATIVE_PATH(a).
				Collections.AST prefix = MakePath(steps, 0, index - 1);
				// The prefix is queued so that encoded-ref steps inside it are transformed as
				// well.
				Paths.Add(prefix);
				MakeFunctionCall((Collections.AST)steps.Get(index), "ap:encodedRefAxis", prefix, QuotedString(name), QuotedString(uri), predicates);
				// The suffix is built after the rewrite, so its first element is a FILTER_EXPR and
				// MakePath yields a FILTER_PATH. In the example above it prints
				// "ap:encodedRefAxis(a, 'b')/c".
				Collections.AST suffix = MakePath(steps, index, steps.Size() - index);
				// The original path node takes over the suffix's type, text and children instead
				// of being replaced, so its parent's link and its Paths entry stay valid.
				path.SetType(suffix.getType());
				path.SetText(suffix.GetText());
				path.SetFirstChild(suffix.GetFirstChild());
			}

			private Collections.AST QuotedString(string value)
			{
				if(value == null)
				{
					return null;
				}

				// Wraps the value in single quotes as an XPath string literal. A null value gives
				// null, so optional arguments can be left out.
				return Factory.Create(XPathTokenTypes_Constants.STRING, "'" + Support.ToString(value) + "'");
			}

			/// <summary>
			/// Builds the step that "//" abbreviates, shaped like any other STEP so Append and
			/// MakeTree treat it the same way.
			/// </summary>
			private Collections.AST ExpandedDoubleSlash()
			{
				// Creates a step with axis name descendant-or-self, nodetype of node, predicate list of EMPTY_LIST
				Collections.AST node1 = Factory.Create(XPathTokenTypes_Constants.STEP, "STEP");
				Collections.AST axis = Factory.Create(XPathTokenTypes_Constants.AXIS, "descendant-or-self::");
				Collections.AST nodetype = Factory.Create(XPathTokenTypes_Constants.NODE_TYPE, "node");
				Collections.AST predlist = Factory.Create(XPathTokenTypes_Constants.PLIST, "PLIST");
				node1.SetFirstChild(axis);
				axis.SetNextSibling(nodetype);
				nodetype.SetNextSibling(predlist);
				return node1;
			}

			private void AddSteps(IJList steps, Collections.AST node)
			{
				// Walks the separator tree in order. A separator with one child is a leading one
				// and goes first; a separator with two children goes between its left and right
				// parts. Any other node is a single step. SLASH(SLASH(a), b) gives [/, a, /, b].
				switch(node.getType())
				{
					case XPathTokenTypes_Constants.SLASH:
					case XPathTokenTypes_Constants.DOUBLE_SLASH:
						Collections.AST ast1 = node.GetFirstChild();
						if(ast1 == null)
						{
							steps.Add(node);
						}
						else
						{
							Collections.AST ast2 = ast1.GetNextSibling();
							if(ast2 == null)
							{
								steps.Add(node);
								AddSteps(steps, ast1);
							}
							else
							{
								AddSteps(steps, ast1);
								steps.Add(node);
								AddSteps(steps, ast2);
							}
						}

						break;
					default:
						steps.Add(node);
						break;
				}
			}

			private Collections.AST MakePath(IJList steps, int start, int length)
			{
				Collections.AST path;
				// The path kind follows the first element: a separator gives an absolute path, a
				// STEP a relative one, and anything else, such as a FILTER_EXPR, a filter path.
				switch(((Collections.AST)steps.Get(start)).getType())
				{
					case XPathTokenTypes_Constants.SLASH:
					case XPathTokenTypes_Constants.DOUBLE_SLASH:
						path = Factory.Create(XPathTokenTypes_Constants.ABSOLUTE_PATH, "ABSOLUTE_PATH");
						break;
					case XPathTokenTypes_Constants.STEP:
						path = Factory.Create(XPathTokenTypes_Constants.RELATIVE_PATH, "RELATIVE_PATH");
						break;
					default:
						path = Factory.Create(XPathTokenTypes_Constants.FILTER_PATH, "FILTER_PATH");
						break;
				}

				// An empty absolute prefix comes from "/^x", where steps are [/, ^x] and index is
				// 1. It becomes the root path "/".
				if(length == 0 && path.getType() == XPathTokenTypes_Constants.ABSOLUTE_PATH)
				{
					path.SetFirstChild(Factory.Create(XPathTokenTypes_Constants.SLASH, "/"));
				}
				else
				{
					path.SetFirstChild(MakeTree(steps, start, length));
				}

				return path;
			}

			/// <summary>
			/// Rebuilds a right-leaning tree from steps[start..start+length), reusing and relinking
			/// the listed nodes. A leading separator becomes the parent of the rest. Otherwise the
			/// second element, a separator, takes the first element and the tree of the remainder
			/// as its children, so [a, /, b, /, c] gives SLASH(a, SLASH(b, c)). Steps and
			/// separators are expected to alternate.
			/// </summary>
			private Collections.AST MakeTree(IJList steps, int start, int length)
			{
				switch(length)
				{
					case 0:
					{
						return null;
					}

					case 1:
					{
						Collections.AST one = (Collections.AST)steps.Get(start);
						switch(one.getType())
						{
							case XPathTokenTypes_Constants.SLASH:
							case XPathTokenTypes_Constants.DOUBLE_SLASH:
								// Children and siblings from the original tree are cleared so that
								// a reused node brings no stale links along.
								one.SetFirstChild(null);
								break;
						}

						one.SetNextSibling(null);
						return one;
					}

					default:
					{
						Collections.AST first = (Collections.AST)steps.Get(start);
						switch(first.getType())
						{
							case XPathTokenTypes_Constants.SLASH:
							case XPathTokenTypes_Constants.DOUBLE_SLASH:
								first.SetFirstChild(MakeTree(steps, start + 1, length - 1));
								first.SetNextSibling(null);
								return first;
						}

						Collections.AST second = (Collections.AST)steps.Get(start + 1);
						Collections.AST rest = MakeTree(steps, start, 1);
						second.SetFirstChild(rest);
						rest.SetNextSibling(MakeTree(steps, start + 2, length - 2));
						second.SetNextSibling(null);
						return second;
					}
				}
			}

			/// <summary>
			/// Turns node in place into FILTER_EXPR(FUNCTION(name, ELIST(args)), predicates), the
			/// layout Append reads. Arguments are chained in order, so a later argument needs the
			/// earlier ones to be non-null.
			/// </summary>
			private void MakeFunctionCall(Collections.AST node, string name, Collections.AST arg1, Collections.AST arg2, Collections.AST arg3, Collections.AST predicates)
			{
				Collections.AST func = Factory.Create(XPathTokenTypes_Constants.FUNCTION, "FUNCTION");
				Collections.AST fname = Factory.Create(XPathTokenTypes_Constants.FUNCTION_NAME, name);
				Collections.AST args = Factory.Create(XPathTokenTypes_Constants.ELIST, "ELIST");
				node.SetType(XPathTokenTypes_Constants.FILTER_EXPR);
				node.SetFirstChild(func);
				func.SetFirstChild(fname);
				fname.SetNextSibling(args);
				if(arg1 != null)
				{
					args.SetFirstChild(arg1);
				}

				if(arg2 != null)
				{
					arg1.SetNextSibling(arg2);
				}

				if(arg3 != null)
				{
					arg2.SetNextSibling(arg3);
				}

				// Predicates become the sibling of FUNCTION, matching the primary-then-predicates
				// order Append expects.
				func.SetNextSibling(predicates);
			}

			/// <summary>
			/// Prints a separator line, a label and an indented dump of the tree to standard
			/// output.
			/// </summary>
			private static void Dumpit(string where, Collections.AST ast)
			{
				JSystem.Out.Println("---------------------");
				JSystem.Out.Println(where);
				JPrintWriter @out = new JPrintWriter(JSystem.Out, true);
				XPathTree.DumpTree(ast, 0, @out);
				@out.Flush();
			}
		}
	} //public class XPathTree
} //namespace BrileRix.Xmlaccess.Parser
