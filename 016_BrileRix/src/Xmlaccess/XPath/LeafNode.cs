namespace BrileRix.Xmlaccess.XPath
{
	using Framework.Lang;
	using Framework.Util;

	/// <summary>
	/// An object representing a leaf node in an expression tree with no children.  This class is mutable but not
	/// thread-safe.  Either arguments to the constructor should all be valid.  Please see class 
	/// <b>{@link ExpressionNode}</b> for discussion of the order in which methods are overridable and
	/// the implications on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public class LeafNode:ExpressionNode
	{

		public LeafNode(string name):base(name)		{
		}

		protected internal override void DoGetFullName(System.Text.StringBuilder sb)		{
			sb.Append(this.GetName());
		}

		public override int GetPrecedence()		{
			return PREC_HIGHEST;
		}

		//  Append the recognized XML entities for leaf node.

		public override void AppendAsXML(BrileRix.Xmlaccess.Xml.XMLCreator creator)		{
			AppendInitialXML(creator);
			AppendFinalXML(creator);
		}

		//  Append the nodes recognized in this expression.

		protected internal override void DoAppendNodes(IJSet set)		{
			set.Add(this);
		}

		/// <summary>
		/// A leaf has no children to check, so it is always OK on a map, constant and absolute.
		/// Subclasses that depend on the name override these.
		/// </summary>
		public override bool IsOKOnMap()		{
			return true;
		}

		public override bool IsConstant()		{
			return true;
		}

		public override bool IsAbsolute()		{
			return true;
		}
	}
}
