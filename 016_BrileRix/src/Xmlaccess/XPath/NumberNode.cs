namespace BrileRix.Xmlaccess.XPath
{
	using Framework.Lang;

	/// <summary>
	/// An object representing a number in an expression tree.  This class is mutable but not
	/// thread-safe.  Argument to the constructor should all be valid.  Please see class 
	/// <b>{@link ExpressionNode}</b> for discussion of the order in which methods are overridable and 
	/// the implications on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public class NumberNode:LeafNode
	{
		/// <summary>
		/// The double is turned into text at construction, and that text is what the rebuilt
		/// expression shows.
		/// </summary>
		public NumberNode(double value):base(JDouble.ToString(value))
		{
		}

		/// <summary>
		/// The token text is kept unchanged, so "1.50" is rebuilt as "1.50".
		/// </summary>
		public NumberNode(string value):base(value)
		{
		}

		public override int GetPrecedence()		{
			return PREC_HIGHEST;
		}
	}
}
