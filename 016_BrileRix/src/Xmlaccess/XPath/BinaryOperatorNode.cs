namespace BrileRix.Xmlaccess.XPath
{
	using System;
	using Framework.Lang;
	using Framework.Util;
	using Antlr.Collections;

	/// <summary>
	/// An object representing a binary operator in an expression tree.  This class is mutable but not
	/// thread-safe.  Argument to the constructor should all be valid.  Please see class 
	/// <b>{@link ExpressionNode}</b> for discussion of the order in which methods are overridable
	/// and the implications on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	/// <seealso cref="BrileRix.Xmlaccess.XPath.UnaryOperatorNode"/>
	public class BinaryOperatorNode:ExpressionNode
	{
		/// <summary>
		/// Both operands pass through ExpressionNode.GetNode before they are stored. The setters
		/// below do the same.
		/// </summary>
		public BinaryOperatorNode(string name, ExpressionNode left, ExpressionNode right):base(name)		{
			M_left = ExpressionNode.GetNode(left);
			M_right = ExpressionNode.GetNode(right);
		}

		/// <summary>
		/// The name must be a key of Precedences. For any other name, Get gives no JInteger and the
		/// cast fails.
		/// </summary>
		public override int GetPrecedence()		{
			return ((JNumber) (JInteger) Precedences.Get(this.GetName())).IntValue();
		}

		public virtual void SetLeft(ExpressionNode node)		{
			M_left = ExpressionNode.GetNode(node);
		}

		public virtual ExpressionNode GetLeft()		{
			return M_left;
		}

		public virtual void SetRight(ExpressionNode node)		{
			M_right = ExpressionNode.GetNode(node);
		}

		public virtual ExpressionNode GetRight()		{
			return M_right;
		}

		/// <summary>
		///The left subexpression of the operator expression.
		/// </summary>
		private ExpressionNode M_left;

		/// <summary>
		///The right subexpression of the operator expression.
		/// </summary>
		private ExpressionNode M_right;

		//  Returns the full unaugmented XPath string representation of this node.  

		protected internal override void DoGetFullName(System.Text.StringBuilder sb)		{
			// Operands are joined by single spaces, so "a+b" is rebuilt as "a + b". The left side
			// is passed false and the right side true.
			AppendSubexpression(sb, M_left, false);
			sb.Append(' ');
			sb.Append(this.GetName());
			sb.Append(' ');
			AppendSubexpression(sb, M_right, true);
		}

		public override void AppendAsXML(BrileRix.Xmlaccess.Xml.XMLCreator creator)		{
			AppendInitialXML(creator);
			M_left.AppendAsXML(creator);
			M_right.AppendAsXML(creator);
			AppendFinalXML(creator);
		}

		//  Appends to the specified collection all the nodes in the expression.

		protected internal override void DoAppendNodes(IJSet set)		{
			// Post-order: all nodes of the left subtree come first, then the right subtree, then
			// this node.
			this.M_left.AppendNodes(set);
			this.M_right.AppendNodes(set);
			set.Add(this);
		}

		/// <summary>
		/// The result holds only when both operands hold, and the same rule applies to IsConstant
		/// and IsAbsolute.
		/// </summary>
		public override bool IsOKOnMap()		{
			return M_left.IsOKOnMap() && M_right.IsOKOnMap();
		}

		public override bool IsConstant()		{
			return M_left.IsConstant() && M_right.IsConstant();
		}

		public override bool IsAbsolute()		{
			return M_left.IsAbsolute() && M_right.IsAbsolute();
		}

		/// <summary>
		///String values of operators this node represents, mapped to their precedences.
		/// </summary>
		public static IJMap Precedences = new BrileRix.Framework.Util.JHashMap();
		/// <summary>
		/// A higher value binds tighter. In "a or b and c", "and" (40) outranks "or" (30), so b and
		/// c group first. Union (100) sits above the unary minus (90).
		/// </summary>
		static BinaryOperatorNode()		{
			BrileRix.Framework.Lang.JInteger PREC_MULTIP= new BrileRix.Framework.Lang.JInteger(80);
			BrileRix.Framework.Lang.JInteger PREC_ADD= new BrileRix.Framework.Lang.JInteger(70);
			BrileRix.Framework.Lang.JInteger PREC_RELAT= new BrileRix.Framework.Lang.JInteger(60);
			BrileRix.Framework.Lang.JInteger PREC_EQUAL= new BrileRix.Framework.Lang.JInteger(50);
			BrileRix.Framework.Lang.JInteger PREC_AND= new BrileRix.Framework.Lang.JInteger(40);
			BrileRix.Framework.Lang.JInteger PREC_OR= new BrileRix.Framework.Lang.JInteger(30);
			BrileRix.Framework.Lang.JInteger PREC_UNION= new BrileRix.Framework.Lang.JInteger(100);
			// Keys are the operator texts the parser gives to BinaryOperatorNode. A new operator
			// needs an entry here, or GetPrecedence fails.
			Precedences.Put("|", PREC_UNION);
			Precedences.Put("or", PREC_OR);
			Precedences.Put("and", PREC_AND);
			Precedences.Put("!=", PREC_EQUAL);
			Precedences.Put("=", PREC_EQUAL);
			Precedences.Put("<", PREC_RELAT);
			Precedences.Put("<=", PREC_RELAT);
			Precedences.Put(">", PREC_RELAT);
			Precedences.Put(">=", PREC_RELAT);
			Precedences.Put("+", PREC_ADD);
			Precedences.Put("-", PREC_ADD);
			Precedences.Put("*", PREC_MULTIP);
			Precedences.Put("div", PREC_MULTIP);
			Precedences.Put("mod", PREC_MULTIP);
			Precedences.Put("quo", PREC_MULTIP);
		}
	}
}
