namespace BrileRix.Util.Expression
{
	using System;
	using BrileRix.Framework.Lang;

	/// <summary>
	/// Thrown when we lookup the value of a variable and it has no value.
	/// E.g., assignment of a variable is done before or during the processing
	/// an expression.  If a given pidgeon hole, which is presumed to be a variable, is
	/// encountered in the context of an expression and that
	/// pidgeon hole has no value, then this exception is thrown.
	/// </summary>
	[Serializable] public class ExNoValue: System.Exception
	{
		/// <summary>
		/// The message is built on each read from Name and Column, so it reflects their current
		/// values.
		/// </summary>
		public override string Message
		{
			get
			{
				return "Variable \'" + BrileRix.Framework.Support.ToString(Name) + "\' at column " + Column + " has not been assigned a value";
			}
		}
		internal string Name;
		internal int Column;

		/// <summary>
		/// No base message is passed; the overridden Message property supplies it instead.
		/// </summary>
		public ExNoValue(string _name, int _column)
		{
			Name = _name;
			Column = _column;
		}

		public virtual string GetName()
		{
			return Name;
		}

		public virtual int GetColumn()
		{
			return Column;
		}
	}
}
