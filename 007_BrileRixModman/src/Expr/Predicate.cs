namespace BrileRix.Modman.Expr {

	using BrileRix.Modman.Model;
	using BrileRix.Framework.Util;

	/// <summary>
	/// 	<para>A predicate for an expression.</para>
	/// </summary>
	/// <remark>
	/// 	<para>New predicate functions may be added to an expression by creating classes
	/// that extend this, and adding the class to the Test instance using the method
	/// Test.AddPredicate( name , Predicate pred ).</para>
	/// </remark>
	public abstract class Predicate {

		/// <summary>
		/// Implementations receive the raw argument tokens and must check their count themselves.
		/// </summary>
		public abstract bool Invoke(Test ctx, NamedEntity ent, BrileRix.Framework.Util.JArrayList args);

	}
}
