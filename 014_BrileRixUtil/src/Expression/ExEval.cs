namespace BrileRix.Util.Expression
{
	using System;
	/// <summary>
	/// Thrown when an unexpected error occurs during evaluation of an expression.
	/// </summary>
	[Serializable] public class ExEval: System.Exception
	{
		/// <summary>
		/// The message is passed through unchanged to the base exception.
		/// </summary>
		public ExEval(string m):base(m)
		{
		}
	}
}
