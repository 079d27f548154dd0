namespace BrileRix.Xmlaccess.XPath
{
	using System;
	using Framework.Lang;
	using Framework.Util;

	/// <summary>
	/// An object representing a literal string in an expression tree.  This class is mutable but not
	/// thread-safe.  Argument to the constructor should all be valid.  Please see class 
	/// <b>{@link ExpressionNode}</b> for discussion of the order in which methods are overridable and 
	/// the implications on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public class StringNode:LeafNode
	{
		private string M_quoted;

		/// <summary>
		/// Double quotes are used unless the value contains a double quote, in which case single
		/// quotes are used. So abc gives "abc" and say "x" gives 'say "x"'.
		/// </summary>
		public StringNode(string value):base(value)		{
			if (value.IndexOf("\"".ToCharArray()[0]) < 0)			{
				this.M_quoted = "\"" + value+ "\"";
			}
			else			{
				this.M_quoted = "'"+value + "'";
			}
		}

		/// <summary>
		/// This returns the quoted form, so rebuilt text and anything else that reads the name see
		/// the quotes.
		/// </summary>
		public override string GetName()		{
			return this.M_quoted;
		}
	}
}
