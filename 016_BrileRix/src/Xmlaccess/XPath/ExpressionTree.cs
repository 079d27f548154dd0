namespace BrileRix.Xmlaccess.XPath
{
	
	using Parser;
	using Framework.IO;
	using Framework.Lang;
	using Framework.Util;
	using Antlr.Collections;

	/// <summary>
	/// This is a class for converting an XPath string into a tree.  Use method <code>Construct</code> 
	/// to perform a construction of the tree - the constructors of this class do not perform the 
	/// construction automatically.  Invalid XPath strings passed to the constructor will cause an 
	/// <code>XsltException</code> to be thrown.  Class <code>XPathTree</code> is used here.
	/// </summary>
	/// <seealso cref="BrileRix.Xmlaccess.Parser.XPathTree"/>
	public class ExpressionTree
	{
		/// <summary>
		///The XPath string for this constructor.
		/// </summary>
		private string XpathString;

		/// <summary>
		///The internal tree to be traversed for the construction.
		/// </summary>
		private Antlr.Collections.AST XpathTree;

		/// <summary>
		/// Build a tree corresponding to a specified Xpath string.
		/// </summary>
		/// <param name="expr">An Xpath string.</param>
		public ExpressionTree(string expr)		{
			// Parsing happens here, not in Construct, so a bad string fails at construction.
			XpathString = expr;
			XpathTree = (new XPathTree(expr).GetTree());
		}

		/// <summary>
		/// Build a tree corresponding to a specified AST that follows a grammar consistent with ExpressionNode objects.
		/// </summary>
		/// <param name="tree">A parse tree which has been trimmed as necessary.</param>
		public ExpressionTree(AST tree)		{
			// XpathString stays null on this path. Only the AST is used by Construct.
			XpathTree = tree;
		}

		/// <summary>
		/// With "-prompt" as the first argument, parameters are read from standard input line by
		/// line, and an empty line ends the loop. Without it, the given arguments are run once. The
		/// first parameter is the expression and the optional second is a file for the XML output.
		/// </summary>
		public static void  Main(string[] params_)		{
			string[] pars;
			bool isDone = false;
			bool doPrompt = false;
			if (params_[0].Equals("-prompt"))			{
				doPrompt = true;
			}
			// One reader for all the prompts: a reader buffers ahead, so a new one per line would
			// lose piped input.
			JBufferedReader inreader = new BrileRix.Framework.IO.JBufferedReader ((BrileRix.Framework.IO.JReader)new JInputStreamReader(BrileRix.Framework.Lang.JSystem.In));
			while (!isDone)			{
				if (doPrompt)				{
					BrileRix.Framework.Lang.JSystem.Out.Println("Enter parameters: ");
					IJList params2 = new JArrayList();
					// Tokens are split on whitespace, so an expression given at the prompt cannot
					// contain spaces unless it is split into several parameters. The end of the
					// input ends the loop as an empty line does.
					string line = inreader.ReadLine();
					BrileRix.Framework.Util.JStringTokenizer t = new BrileRix.Framework.Util.JStringTokenizer(line == null ? "" : line);
					while (t.HasMoreTokens())					{
						params2.Add(t.NextToken());
					}
					pars = (string[]) params2.ToArray(new string[0]);
					if (pars.Length == 0)					{
						return ;
					}
				}
				else				{
					pars = params_;
				}

				string exp;
				string outfile = null;
				exp = pars[0];
				if (pars.Length >= 2)
				{
					outfile = pars[1];
				}
				NamespaceMap rmap = new NamespaceMap();
				rmap.Add("ap", "www.brilerix.com");
				rmap.Add("soap", "www.soap.com");

				XPathExpression xpathExpr = BrileRix.Xmlaccess.XPathExpressionFactory.Create(exp, rmap);
				ExpressionNode tree = xpathExpr.GetExpressionTree();

				BrileRix.Xmlaccess.Xml.XMLCreator creator = new BrileRix.Xmlaccess.Xml.XMLCreator();
				tree.AppendAsXML(creator);
				if (outfile != null)
				{
					JFileOutputStream os = new JFileOutputStream(outfile);
					os.Write(BrileRix.Framework.Lang.StringSupport.GetBytes(creator.ToString()));
					os.Close();
				}
				JSystem.Out.Println(tree.GetFullName());
				JSystem.Out.Println(tree.GetChildren().Size());
				JSystem.Out.Println(Framework.Support.ToString((tree.IsOKOnMap() ? "is" : "not")) + " OK on map");
				JSystem.Out.Println(Framework.Support.ToString((tree.IsAbsolute() ? "is" : "not")) + " absolute");
				JSystem.Out.Println(Framework.Support.ToString((tree.IsConstant() ? "is" : "not")) + " constant");
				IJIterator it = tree.GetAllPrefixes().Iterator();
				while (it.HasNext())				{
					JSystem.Out.Println("prefix " + Framework.Support.ToString(it.Next()));
				}
				IJIterator docIt = tree.GetAllDocNames().Iterator();
				while (docIt.HasNext())				{
					JSystem.Out.Println("document " + Framework.Support.ToString(docIt.Next()));
				}
				// Without the prompt flag the loop runs exactly once.
				isDone = !doPrompt;
			}
		}

		/// <summary>
		/// Construct a tree corresponding to the specified Xpath string in the constructor.
		/// </summary>
		/// <returns>The root of the expression tree.</returns>
		public virtual ExpressionNode Construct()		{
			return GetNode(XpathTree);
		}

		private void  Error(string msg)		{
			throw new System.Xml.Xsl.XsltException(msg, null);
		}

		/// <summary>
		/// A null AST yields "", so an absent optional part adds nothing to a concatenated name.
		/// </summary>
		private string GetString(AST ast)		{
			if (ast == null)			{
				return "";
			}
			switch (ast.getType())						{

				case XPathTreeTokenTypes_Fields.NODE_TEST: 
				case XPathTreeTokenTypes_Fields.WILDCARD: 
				case XPathTreeTokenTypes_Fields.PREFIX: 
				case XPathTreeTokenTypes_Fields.AXIS: 
				case XPathTreeTokenTypes_Fields.LITERAL: 
				case XPathTreeTokenTypes_Fields.NAME: 
				case XPathTreeTokenTypes_Fields.NODE_TEST_ANY: 
					{
						return ast.GetText();
					}

				// The first child is the prefix and the second is the local part, joined as
				// "prefix:local".
				case XPathTreeTokenTypes_Fields.QNAME: 
					{
						AST left = ast.GetFirstChild();
						AST right = left.GetNextSibling();
						return Framework.Support.ToString(GetString(left)) + ":" + Framework.Support.ToString(GetString(right));
					}

				// This rebuilds a node-type test as its text followed by parentheses. If there is
				// a first child, its text goes inside, as in "text()".
				case XPathTreeTokenTypes_Fields.NODE_TYPE: 
					{
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						BrileRix.System_Mappings.StringBuilder.append(sb,ast.GetText());
						sb.Append('(');
						AST firstChild = ast.GetFirstChild();
						if (firstChild != null)
						{
							sb.Append(firstChild.GetText());
						}
						sb.Append(')');
						return sb.ToString();
					}

				//  Does not handle document call with relative path i.e. document("foo.xml")doo/foo.  Not sure
				//  how we can handle that, but it's not valid XPath syntax either.
				case XPathTreeTokenTypes_Fields.DOC_CALL: 
				case XPathTreeTokenTypes_Fields.DOC_FRAGMENT: 
				case XPathTreeTokenTypes_Fields.NUMBER: 
				case XPathTreeTokenTypes_Fields.STRING: 
					// These token types are rejected here. They drop through to Error.
					break;
			}			Error("Unexpected node " + Framework.Support.ToString(ast.GetText()));
			return null;
		}

		//  Appends to the specified list the path step expression nodes for the tree rooted at the
		//  specified ast node, adding '/' and '//' steps for absolute and descendant paths, and
		//  returns the list.

		private IJList GetSteps(AST ast, IJList list)		{
			if (ast == null)			{
				return list;
			}
			switch (ast.getType())							{

				// With no child this is the bare root "/". With one child it becomes "/" followed
				// by that child's steps, so "/a" gives ["/", a]. With two children no "/" step is
				// added here; both children supply their own steps.
				case XPathTreeTokenTypes_Fields.ABSOLUTE: 
					{
						AST child, exp;
						child = ast.GetFirstChild();
						if (child == null)						{
							list.Add(new PathStepNode("/"));
							break;
						}
						exp = child.GetNextSibling();
						if (exp == null)						{
							list.Add(new PathStepNode("/"));
							GetSteps(child, list);
						}
						else						{
							GetSteps(child, list);
							GetSteps(exp, list);
						}
						break;
					}

				// With one child the "//" step comes first, so "//a" gives ["//", a]. With two
				// children it goes between them, so "a//b" gives [a, "//", b].
				case XPathTreeTokenTypes_Fields.DESCENDANT: 
					{
						AST child, exp;
						child = ast.GetFirstChild();
						exp = child.GetNextSibling();
						if (exp == null)						{
							list.Add(new PathStepNode("//"));
							GetSteps(child, list);
						}
						else						{
							GetSteps(child, list);
							list.Add(new PathStepNode("//"));
							GetSteps(exp, list);
						}
						break;
					}

				default: 
					{
						list.Add(GetNode(ast));
						break;
					}
			}

			return list;
		}

		//  Create an array of expression nodes for a parse tree.

		private ExpressionNode[] GetArray(AST ast)		{
			// The children of ast become elements, not ast itself. A null ast yields an empty
			// array, so a function with no argument list gets zero arguments.
			IJList list = new JArrayList();
			if (ast != null)
			{
				for (AST sib = ast.GetFirstChild(); sib != null; sib = sib.GetNextSibling())
				{
					list.Add(GetNode(sib));
				}
			}
			return (ExpressionNode[]) list.ToArray(new ExpressionNode[0]);
		}

		/// <summary>
		/// Create the expression nodes corresponding to an intermediate Xpath grammar AST.
		/// </summary>
		/// <param name="ast">Intermediate parse tree.</param>
		/// <returns>Returns the relevant ExpressionNode.</returns>
		/// <exception cref="System.Xml.Xsl.XsltException">if the grammar is invalid.</exception>
		private ExpressionNode GetNode(AST ast)		{
			switch (ast.getType())							{

				// A STEP token only marks a step. The node is built from its next sibling.
				case XPathTreeTokenTypes_Fields.STEP: 
					{
						return GetNode(ast.GetNextSibling());
					}

				case XPathTreeTokenTypes_Fields.LPAREN: 
					{
						// This keeps the written parentheses so the rebuilt text shows them even
						// where precedence would not need them.
						ExpressionNode node = GetNode(ast.GetFirstChild());
						node.SetParensAlways(true);
						return node;
					}

				case XPathTreeTokenTypes_Fields.NEG: 
					{
						return new UnaryOperatorNode("-", GetNode(ast.GetFirstChild()));
					}


				case XPathTreeTokenTypes_Fields.OR: 
				case XPathTreeTokenTypes_Fields.AND: 
				case XPathTreeTokenTypes_Fields.NOT_EQUALS: 
				case XPathTreeTokenTypes_Fields.EQUALS: 
				case XPathTreeTokenTypes_Fields.LESS_THAN: 
				case XPathTreeTokenTypes_Fields.GREATER_THAN: 
				case XPathTreeTokenTypes_Fields.LTE: 
				case XPathTreeTokenTypes_Fields.GTE: 
				case XPathTreeTokenTypes_Fields.ADD: 
				case XPathTreeTokenTypes_Fields.SUBTRACT: 
				case XPathTreeTokenTypes_Fields.MULTIPLY: 
				case XPathTreeTokenTypes_Fields.DIVIDE: 
				case XPathTreeTokenTypes_Fields.MOD: 
				case XPathTreeTokenTypes_Fields.UNION: 
					{
						AST left = ast.GetFirstChild();
						AST right = left.GetNextSibling();
						// The token text becomes the operator name, and it must match a key of
						// BinaryOperatorNode.Precedences.
						return new BinaryOperatorNode(ast.GetText(), GetNode(left), GetNode(right));
					}


				case XPathTreeTokenTypes_Fields.NUMBER: 
					{
						return new NumberNode(ast.GetText());
					}

				// A variable reference is a leaf named "$" and the variable's name, as in "$x".
				case XPathTreeTokenTypes_Fields.VARREF: 
					{
						return new LeafNode("$" + Framework.Support.ToString(GetString(ast.GetFirstChild())));
					}


				case XPathTreeTokenTypes_Fields.STRING: 
					{
						// The token keeps its quotes; StringNode quotes the bare value itself.
						string quoted = ast.GetText();
						return new StringNode(quoted.Substring(1, quoted.Length - 2));
					}

				case XPathTreeTokenTypes_Fields.METHOD: 
					{
						AST first, second;
						first = ast.GetFirstChild();
						second = first.GetNextSibling();
						// The first child gives the function name and the second child holds the
						// arguments. That second child may be absent.
						return new FunctionNode(GetString(first), GetArray(second));
					}

				case XPathTreeTokenTypes_Fields.FORWARD: 
				case XPathTreeTokenTypes_Fields.REVERSE: 
					{
						AST exp = ast.GetFirstChild();
						ExpressionNode[] steps = (ExpressionNode[]) GetSteps(exp, new JArrayList()).ToArray(new ExpressionNode[0]);
						return new PathNode(steps);
					}

				case XPathTreeTokenTypes_Fields.PATH: 
					{
						AST exp = ast.GetFirstChild();
						// Only absolute and descendant paths are turned into step lists here.
						// Every other first child is built as a node of its own.
						switch (exp.getType())
						{

							case XPathTreeTokenTypes_Fields.ABSOLUTE: 
							case XPathTreeTokenTypes_Fields.DESCENDANT:
								ExpressionNode[] steps = (ExpressionNode[]) GetSteps(exp, new JArrayList()).ToArray(new ExpressionNode[0]);
								return new PathNode(steps);
							
								//  If it's a path and not descendant/absolute, must be just a PATH that's relative.  The 
								//  alternative is that it's a forward or reverse.
							default:
								return GetNode(exp);
							
						}
					}

					case XPathTreeTokenTypes_Fields.STEP_EXPANDED: 
					{
						AST uri = ast.GetFirstChild();
						AST prefixNode = uri.GetNextSibling();
						AST location;
						if (prefixNode != null)						{
							location = prefixNode.GetNextSibling();
						}
						else						{
							location = null;
						}
						// The name is the text of the first child directly followed by the text of
						// the second, with no separator. The children after that become the step's
						// predicates.
						return new PathStepNode(Framework.Support.ToString(GetString(uri)) + Framework.Support.ToString(GetString(prefixNode)), GetArray(location));
					}

				// The first child is the expression being filtered. The children of the second
				// child become its predicates, replacing any it already had.
				case XPathTreeTokenTypes_Fields.PREDICATE: 
					{
						AST path = ast.GetFirstChild();
						AST pre = path.GetNextSibling();
						ExpressionNode node = GetNode(path);
						ExpressionNode[] arr = GetArray(pre);
						node.SetPredicates(arr);
						return node;
					}
			}			Error("Unexpected node " + Framework.Support.ToString(ast.GetText()));
			return null;
		}
	}
}
