namespace BrileRix.Xmlaccess.XPath
{
	using Framework.Lang;
	using Framework.Util;

	/// <summary>
	/// An object representing a unary operator in an expression tree.  This class is mutable but not
	/// thread-safe.  Either argument to the constructor should all be valid.  Please see class 
	/// <B>{@link ExpressionNode}</B> for discussion of the order in which methods are overridable and 
	/// the implications on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public class UnaryOperatorNode:ExpressionNode
	{
		public UnaryOperatorNode(string name, ExpressionNode child):base(name)
		{
			this.M_child = ExpressionNode.GetNode(child);
		}

		public override int GetPrecedence()
		{
			// At 90, the unary minus binds tighter than "*" (80) but looser than "|" (100).
			return 90;
		}

		public virtual void SetChild(ExpressionNode node)
		{
			M_child = ExpressionNode.GetNode(node);
		}

		public virtual ExpressionNode GetChild()
		{
			return M_child;
		}

		/// <summary>
		/// The child of this unary node.  Child is never null.
		/// </summary>
		internal ExpressionNode M_child;

		//  Return the full unaugmented XPath string representation of this node.

		protected internal override void DoGetFullName(System.Text.StringBuilder sb)		{
			// The operator and its operand are separated by a space, so negating x gives "- x".
			BrileRix.System_Mappings.StringBuilder.append(sb, this.GetName());
			sb.Append(' ');
			AppendSubexpression(sb, this.M_child);
		}

		public override void AppendAsXML(BrileRix.Xmlaccess.Xml.XMLCreator creator)		{
			AppendInitialXML(creator);
			this.M_child.AppendAsXML(creator);
			AppendFinalXML(creator);
		}

		protected internal override void DoAppendNodes(IJSet set)		{
			M_child.AppendNodes(set);
			set.Add(this);
		}

		/// <summary>
		/// The result follows the child alone, and the same holds for IsConstant and IsAbsolute.
		/// </summary>
		public override bool IsOKOnMap()		{
			return this.M_child.IsOKOnMap();
		}

		public override bool IsConstant()		{
			return this.M_child.IsConstant();
		}

		public override bool IsAbsolute()		{
			return this.M_child.IsAbsolute();
		}
	}
}
