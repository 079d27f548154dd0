using System;
using System.Text;
using BrileRix.Util;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;

namespace BrileRix.Xmlaccess.XPath
{
	/// <summary>
	/// This class contains constants used equational precedence resolution.
	/// </summary>
	public class Precedences
	{
		/// <summary>
		/// The highest precedence there is - will automatically force parentheses around
		/// anything which contains it.
		/// </summary>
		public const System.Int32 PREC_HIGHEST = 2147483647;

		/// <summary>Precedence at a union noun ("contains either A or B," contains A|B)</summary>
		public const System.Int32 PREC_UNION = 100;

		/// <summary>Precedence at a unary operator applying only to the following noun</summary>
		public const System.Int32 PREC_UNARY = 90;

		/// <summary>Precedence at a mathematical multiplicative operator (even one that is lazily applied).</summary>
		public const System.Int32 PREC_MULT = 80;

		/// <summary>Precedence at a mathematical additive operator.</summary>
		public const System.Int32 PREC_ADD = 70;
		
		/// <summary>Precedence at a relational operator.</summary>
		public const System.Int32 PREC_RELATION = 60;
		
		/// <summary>Precedence at a equals operator.</summary>
		public const System.Int32 PREC_EQUAL = 50;
		
		/// <summary>Precedence at a logical And operator.</summary>
		public const System.Int32 PREC_AND = 40;

		/// <summary>Precedence at a logical Or operator.</summary>
		public const System.Int32 PREC_OR = 30;
	}


	#region Class ExpressionNode

	/// <summary>
	/// This class represents a generic XPath or RegEx node of any sort. Its subclasses
	/// represent typesafe versions of all the different possible sorts of node.  Someday,
	/// if we ever want to do any sort of partial proofreading in an XPath, this is what we'll
	/// need to represent the XPath in detail.
	/// </summary>
	/// <example>
	/// Folks using these classes will need to become fluent with the
	/// full capabilities of the XML Path Language (XPath) 1.0. The specification can
	/// be found at http://www.w3.org/TR/xpath. Implementors will need to read the
	/// XSL Transformation 1.0 specification found at http://www.w3.org/TR/xslt to
	/// figure out how the XPathNode interoperates with the transform. Finally you
	/// will need to read the Document Object Model Level 2 Core specification found at
	/// http://www.w3.org/TR/DOM-Level-2-Core/ for understanding of how to use the core
	/// comoponents (Document, Element, Node, NodeList, etc.).
	/// </example>
	public abstract class ExpressionNode : Precedences
	{
		//stuff shared (or copied unmodified) across the whole implementation

		/// <summary>The raw name of this node.</summary>
		private System.String M_name;

		/// <summary>A typesafe constant to represent a node of unknown type</summary>
		private static ExpressionNode UnknownNode = new UnknownNode();

		/// <summary>The predicates affecting this node</summary>
		protected internal ExpressionNode[] M_predicates;

		/// <summary>True if the parentheses should always be present in full names of this node.</summary>
		private System.Boolean ParensAlways;


		#region Constructors

		/// <summary>
		/// Construct an ExpressionNode with a certain kind fo name.
		/// </summary>
		/// <param name="name">The raw name of the node.</param>
		public ExpressionNode(System.String name)
		{
			// The name is assigned before NameWasSet runs, because overrides may derive state from
			// it. The virtual call runs before subclass constructors have run.
			M_name = name;
			NameWasSet();
		}

		#endregion


		/// <summary>
		/// This returns the raw name of the node as it was passed in the constructor.
		/// GetFullName() is more important for serialization and printing (e.g. debug).
		/// </summary>
		/// <returns>The raw name of the node, with whatever special interpretation the macros responsible require.</returns>
		/// <seealso cref="GetFullName()"/>		
		public virtual System.String GetName()
		{
			return M_name;
		}

		
		/// <summary>
		/// This returns the full name of the node, suitable for printing or
		/// converting to a string, with any appropriate macro e.g. appended around
		/// and removed.  We don't actually know how to handle macros inside here,
		/// but the particular implementations we do (RelativeUriReferenceTerm,
		/// AbsoluteReferenceTerm, StepTerm, OperatorExpression...) will override
		/// fullname to handle them.
		/// </summary>
		/// <returns>The full name of the node, including its predicates.</returns>
		public System.String GetFullName()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Self-wrapping parentheses go around the body only; predicates are appended outside,
			// as in "(a|b)[1]".
			if (ParensAlways)
			{
				sb.Append('(');
			}
			DoGetFullName(sb);
			if (ParensAlways)
			{
				sb.Append(')');
			}
			if (M_predicates != null)
			{
				for (System.Int32 i = 0; i < M_predicates.Length; i ++)
				{
					sb.Append('[');
					sb.Append(M_predicates[i].GetFullName());
					sb.Append(']');
				}
			}
			return sb.ToString();
		}

		
		/// <summary>
		/// Returns the full name of the node.
		/// </summary>
		/// <returns>The full name of the node.</returns>
		public override System.String ToString()
		{
			return GetFullName();
		}
	

		#region Node members

		/// <summary>
		/// Set the node's paren always configuration.
		/// </summary>
		/// <param name="setting">True if always use parens for full name of node.</param>
		internal virtual void SetParensAlways(System.Boolean setting)
		{
			ParensAlways = setting;
		}


		/// <summary>
		/// This returns the full name of the node, suitable for printing or
		/// converting to a string, without any appropriate macro e.g. appended around
		/// and removed.
		/// </summary>
		/// <param name="sb"></param>
		protected internal abstract void DoGetFullName(System.Text.StringBuilder sb);


		/// <summary>
		/// Returns the highest precedence of any subexpression this node contains.
		/// Equational precedences are contained here as constants for always having
		/// correct expression parenthesization.
		/// </summary>
		/// <returns>The precedence level.</returns>
		public abstract System.Int32 GetPrecedence();


		/// <summary>
		/// This will be permissible on a simple map -- i.e. is self-contained and is not a relative path.
		/// </summary>
		/// <returns>True if it's OK on a map, false otherwise</returns>
		public abstract System.Boolean IsOKOnMap();


		/// <summary>
		/// This will be allowed in a variable assignment or (I guess) a function.
		/// </summary>
		/// <returns>True if it's a constant, false otherwise</returns>
		public abstract System.Boolean IsConstant();


		/// <summary>
		/// This will be allowed in a variable assignment or (I guess) a function.
		/// </summary>
		/// <returns>True if it's an absolute node, false otherwise</returns>
		public abstract System.Boolean IsAbsolute();

		
		/// <summary>
		/// This method generates XML to the specified <code>XMLCreator</code>
		/// to represent the structure of the path expression.
		/// </summary>
		public abstract void AppendAsXML(XMLCreator creator);


		/// <summary>For internal use only, required.</summary>
		/// <param name="set"></param>
		protected internal abstract void DoAppendNodes(BrileRix.Framework.Util.IJSet set);

		#endregion


		/// <summary>
		/// Given an ExpressionNode which you don't know if it's there or not in advance, gets this ExpressionNode, or,
		/// if it's null, the UnknownNode.  In this way, the pseudokeyword UNKNOWN can be supported.
		/// </summary>
		/// <param name="node">an ExpressionNode for whose value you're constructing a substituted value</param>
		/// <returns>the ExpressionNode, or, if it's null, the UnknownNode</returns>
		public static ExpressionNode GetNode(ExpressionNode node)
		{
			// Null is mapped to a single shared UnknownNode instance, so every unknown predicate
			// refers to the same object.
			return node == null ? UnknownNode : node;
		}


		#region Helper methods

		/// <summary>
		/// Append the initial part of the XML to represet this node.
		/// </summary>
		protected internal virtual void AppendInitialXML(XMLCreator creator)
		{
			System.String classname = GetType().FullName;
			int lastdot = classname.LastIndexOf('.');
			// The element name is the class's simple name, so renaming a subclass changes the XML
			// output.
			creator.BeginElement(classname.Substring(lastdot + 1));
			creator.WriteText(GetName());
		}


		/// <summary>
		/// Append the last part of the XML to represet this node.
		/// </summary>
		protected internal virtual void AppendFinalXML(XMLCreator creator)
		{
			if (M_predicates != null)
			{
				for (System.Int32 i = 0; i < M_predicates.Length; i ++)
				{
					M_predicates[i].AppendAsXML(creator);
				}
			}
			creator.EndElement();
		}


		/// <summary>
		/// Utility function, appends a subexpression to a StringBuilder, creating
		/// parenthases appropriately for a case when equality acceptance is
		/// configurable.  If this precedence is higher, then
		/// no parenthases are necessary.  If this precedence is lower, then
		/// parenthases are always necessary.  If this precedence is equal, then
		/// the inclusionOnEquals regulates whether parentheses are included or not.
		/// </summary>
		/// <param name="sb">the stringbuilder on which to append </param>
		/// <param name="sub">the subexpression</param>
		/// <param name="parenOnEqual">if precedence is equal to that of our wrapper, whether to parenthesize it</param>
		protected internal virtual void AppendSubexpression(System.Text.StringBuilder sb, ExpressionNode sub, System.Boolean parenOnEqual)
		{
			int p1 = GetPrecedence();
			int p2 = sub.GetPrecedence();
			// A sub-node that already wraps itself is not wrapped again. The parent needs
			// parentheses when it binds tighter: with ADD (70) inside MULT (80), p1 > p2, so
			// "(a+b)*c".
			System.Boolean parenthesize = !sub.ParensAlways && ((p1 > p2) || ((p1 == p2) && parenOnEqual));
			if (parenthesize)
			{
				sb.Append('(');
			}
			sb.Append(sub.GetFullName());
			if (parenthesize)
			{
				sb.Append(')');
			}
		}


		/// <summary>
		/// Utility function, appends a subexpression to a StringBuilder.
		/// </summary>
		/// <param name="sb">the stringbuilder on which to append </param>
		/// <param name="sub">the subexpression</param>
		protected internal virtual void AppendSubexpression(System.Text.StringBuilder sb, ExpressionNode sub)
		{
			// Equal precedence defaults to no parentheses, which suits left-associative operators;
			// callers pass true for a right operand where grouping matters.
			AppendSubexpression(sb, sub, false);
		}


		/// <summary>
		/// Recursive utility function to generate a JHashSet of all simple nodes
		/// (nonexpressions) we're made up of.  
		/// </summary>
		/// <param name="set"> a JHashSet on which to populate that will eventually contain
		/// all the non-operator nodes in this tree.</param>
		protected internal virtual void AppendNodes(BrileRix.Framework.Util.IJSet set)
		{
			// Predicates are walked recursively, so nodes inside predicates are also collected.
			DoAppendNodes(set);
			if (M_predicates != null)
			{
				for (System.Int32 i = 0; i < M_predicates.Length; i ++)
				{
					M_predicates[i].AppendNodes(set);
				}
			}
		}


		/// <summary>
		/// For internal use only.
		/// </summary>
		protected internal virtual System.String GetPrefix()
		{
			return null;
		}
		

		/// <summary>
		/// For internal use only.
		/// </summary>
		protected internal virtual System.String GetDocument()
		{
			return null;
		}

		#endregion


		/// <summary>
		/// This method returns a set of all of the nodes that are members of the expression. This will have
		/// no duplicates.
		/// </summary>
		/// <returns>The set of all nodes in the expression.</returns>
		public BrileRix.Framework.Util.IJSet GetChildren()
		{		
			// The set removes duplicates according to the nodes' own Equals and GetHashCode.
			BrileRix.Framework.Util.IJSet set = new BrileRix.Framework.Util.JHashSet();
			AppendNodes(set);
			return set;
		}


		/// <summary>
		/// This method returns a set of all of the non-null prefixes that are members of the expression. This will have
		/// no duplicates.
		/// </summary>
		/// <returns>The set of all prefixes for nodes in the expression.</returns>
		public virtual BrileRix.Framework.Util.IJSet GetAllPrefixes()
		{
			BrileRix.Framework.Util.IJSet set = new BrileRix.Framework.Util.JHashSet();
			BrileRix.Framework.Util.IJIterator iter = ((BrileRix.Framework.Util.IJCollection)this.GetChildren()).Iterator();
			while (iter.HasNext())
			{
				System.String s = ((ExpressionNode)iter.Next()).GetPrefix();
				if (s != null)
				{
					((BrileRix.Framework.Util.IJCollection)set).Add(s);
				}
			}
			return set;
		}

		/// <summary>
		/// This method returns a set of all of the referenced XML documents that are members of the expression. This will have
		/// no duplicates.
		/// </summary>
		/// <returns>The set of all XML Documents referenced by the  expression.</returns>
		public virtual BrileRix.Framework.Util.IJSet GetAllDocNames()
		{
			BrileRix.Framework.Util.IJSet set = new BrileRix.Framework.Util.JHashSet();
			BrileRix.Framework.Util.IJIterator iter = ((BrileRix.Framework.Util.IJCollection)this.GetChildren()).Iterator();
			while (iter.HasNext())
			{
				System.String s = ((ExpressionNode)iter.Next()).GetDocument();
				if (s != null)
					((BrileRix.Framework.Util.IJCollection)set).Add(s);
			}
			return set;
		}


		#region Predicate methods

		/// <summary>
		/// Returns the Predicate at the indicated integral index, or the unknown node if there are
		/// no predicates.
		/// </summary>
		/// <param name="i">the index</param>
		/// <returns>the Predicate at the indicated index</returns>
		public virtual ExpressionNode GetPredicate(System.Int32 i)
		{
			// When there are no predicates, any index returns UnknownNode. When there are
			// predicates, an index out of range throws.
			return M_predicates == null ? GetNode(null) : M_predicates[i];
		}


		/// <summary>
		/// Set the predicate at a certain point to something new.
		/// </summary>
		/// <param name="i">the index of the predicate to set</param>
		/// <param name="predicate">the substitution</param>
		public virtual void SetPredicate(System.Int32 i, ExpressionNode predicate)
		{
			// A null array is left as is, so setting a predicate on a node without predicates does
			// nothing.
			if (M_predicates == null)
			{
				return;
			}
			M_predicates[i] = predicate;
		}


		/// <summary>
		/// Returns all Predicates as an array of ExpressionNodes
		/// </summary>
		/// <returns>all Predicates</returns>
		public virtual ExpressionNode[] GetAllPredicates()
		{
			if (M_predicates == null)
			{
				// A null array is reported as an empty one and is left as is, so GetPredicate
				// still returns UnknownNode.
				return new ExpressionNode[0];
			}
			// A copy is returned, so changing the returned array does not affect this node.
			ExpressionNode[] ret = new ExpressionNode[M_predicates.Length];
			BrileRix.Framework.Lang.JSystem.Arraycopy(M_predicates, 0, ret, 0, M_predicates.Length);
			return ret;
		}


		/// <summary>
		/// Set the array of Predicates to something new.
		/// </summary>
		/// <param name="predicates"></param>
		public virtual void SetPredicates(ExpressionNode[] predicates)
		{
			// Throws if predicates is null; there is no way to reset the array to null.
			M_predicates = new ExpressionNode[predicates.Length];
			for (System.Int32 i = 0; i < predicates.Length; i ++)
			{
				// Null entries become UnknownNode, so GetFullName and AppendNodes never meet a
				// null predicate.
				M_predicates[i] = GetNode(predicates[i]);
			}
		}


		#endregion

		/// <summary>
		/// Maintains consistency of anything that's affected by the name like the XMLName hash.
		/// </summary>
		public virtual void NameWasSet()
		{
			//Default is to do nothing for the majority of classes.
		}
	}
	#endregion
}
