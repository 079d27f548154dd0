using System;

namespace BrileRix.Util
{
	/// <summary>
	/// <P> Test Assertions.
	/// @since 5.0
	/// </summary>
	public class Assert
	{
		/// <summary>
		/// <P> Asserts cond is true, else raise GenericFailure.</P>
		/// <p><h3> Notes </h3><ul>
		/// <li> name is a String describes the cond.
		/// </ul>
		/// </summary>
		/// <param name="cond">is a boolean condition to be tested.</param>
		/// <param name="name">describes the condition.</param>
		/// <exception cref="Failure">If cond is false</exception>
		public static void Check(Boolean cond, String name)
		{
			// Throws Failure, an InvalidOperationException, so handlers that catch that base type
			// also catch failed checks.
			if (!cond) {throw new Failure("condition \""+BrileRix.Framework.Support.ToString(name)+"\" did not hold");}
		}

		/// <summary>
		/// <P> Asserts o is null, else raise GenericFailure.</P>
		/// <p><h3> Notes </h3><ul>
		/// <li> name is a String describes o.
		/// </ul>
		/// </summary>
		/// <param name="o">is an object to be tested for its nullity.</param>
		/// <param name="name">describes the unexpected value of o.</param>
		/// <exception cref="Failure">If o is not null.</exception>
		public static void IsNull(object o, String name)
		{
			// Only a null reference passes; any value, including a boxed default such as 0 or
			// false, fails.
			if (o != null)
			{throw new Failure(BrileRix.Framework.Support.ToString(name)+ " should be null but was non-null");}
		}

		/// <summary>
		/// <P> Asserts o is non-null, else raise GenericFailure.</P>
		/// <p><h3> Notes </h3><ul>
		/// <li> name is a String describes o.
		/// </ul>
		/// </summary>
		/// <param name="o">is an object to be tested for its non-nullity.</param>
		/// <param name="name">This string describes the unexpected null value of o.</param>
		/// <exception cref="Failure">If o is null.</exception>
		public static void IsNotNull(object o, String name)
		{
			// The message puts the description first, e.g. "config should be non-null but was
			// null".
			if (o == null)
			{throw new Failure(BrileRix.Framework.Support.ToString(name)+ " should be non-null but was null");}
		}

		/// <summary>
		/// <P>This method is used to initialize variables that are
		/// used but not meant to be modified.  This clears .NET compiler warnings 
		/// for unused variables.</P>
		/// </summary>
		/// <param name="o">a variable which is not to be modified.</param>
		public static void UnusedArg(object o)
		{
			// Assigning null changes only this method's copy of the reference; the caller's
			// variable and the object stay as they were.
			if (o != null)
				o = null;
		}

		/// <summary> <P> class Failure is used by Assert to signal an internal
		/// error in an application. It is a subclass of
		/// InvalidOperationException.</P>
		/// <p>
		/// <h3> See Also </h3><br>
		/// <a href="Assert.html#_top_">class Assert</a>
		/// </summary>

		[Serializable]
		public class Failure : System.InvalidOperationException {

			/// <summary>
			/// <P>constructs the error by passing message to
			/// super.</P>
			/// 
			/// </summary>
			public Failure(String message): base(message) {
			}
		}
	}
}
