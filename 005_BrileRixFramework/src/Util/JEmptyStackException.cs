using System;

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// Thrown to indicate that a stack is empty.
	/// </summary>
	public class JEmptyStackException : System.SystemException
	{
		/// <summary>
		/// Initializes a new instance of the JEmptyStackException class.
		/// </summary>
		public JEmptyStackException()
		{
		}
	}
}
