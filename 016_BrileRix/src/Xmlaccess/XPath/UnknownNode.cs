namespace BrileRix.Xmlaccess.XPath
{
	using Framework.Lang;
	using Framework.Util;

	/// <summary>
	/// An object representing an unknown node encountered building an expression tree.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public class UnknownNode:LeafNode
	{
		/// <summary>
		/// The name is fixed as "???". As a leaf it is constant, OK on a map and absolute.
		/// </summary>
		public UnknownNode()
		:base("???")		{
		}
	}
}
