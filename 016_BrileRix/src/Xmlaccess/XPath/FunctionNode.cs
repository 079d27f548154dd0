namespace BrileRix.Xmlaccess.XPath
{
	using System;
	using Framework.Lang;
	using Framework.Util;

	/// <summary>
	/// An object representing a function of 0 or more arguments in an expression tree.  This class is mutable but 
	/// not thread-safe.  Either arguments to the constructor should all be valid.  Please see class 
	/// <B>{@link ExpressionNode}</B> for discussion of the order in which methods are overridable and 
	/// the implications on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public class FunctionNode:NaryExpressionNode
	{
		/// <summary>
		/// The predicates array is stored as given, not copied.
		/// </summary>
		public FunctionNode(string name, ExpressionNode[] args, ExpressionNode[] predicates):base(name, args)		{
			M_predicates = predicates;
		}

		public FunctionNode(string name, ExpressionNode[] args):base(name, args)		{
		}

		public FunctionNode(string name, int numArgs):base(name, numArgs)		{
		}

		public override int GetPrecedence()		{
			return PREC_HIGHEST;
		}

		//  Return the full unaugmented XPath string representation of this node.

		protected internal override void DoGetFullName(System.Text.StringBuilder sb)		{
			// The arguments are separated by ", ". With no arguments the result is "name()", for
			// example "last()".
			sb.Append(this.GetName());
			sb.Append('(');
			for (int i = 0; i < M_args.Length; i++)			{
				sb.Append(this.M_args[i].GetFullName());
				if (i < M_args.Length - 1)				{
					sb.Append(", ");
				}
			}
			sb.Append(')');
		}

		public override void AppendAsXML(BrileRix.Xmlaccess.Xml.XMLCreator creator)		{
			AppendInitialXML(creator);
			for (int i = 0; i < M_args.Length; i++)			{
				M_args[i].AppendAsXML(creator);
			}
			AppendFinalXML(creator);
		}

		protected internal override void DoAppendNodes(IJSet set)		{
			for (int i = 0; i < M_args.Length; i++)			{
				M_args[i].AppendNodes(set);
			}
		}

		/// <summary>
		/// A call to "id" is never OK on a map or constant, whatever its arguments are. For other
		/// names the arguments decide.
		/// </summary>
		public override bool IsOKOnMap()		{
			return !this.ConstructsNodes() && base.IsOKOnMap();
		}

		public override bool IsConstant()		{
			return !this.ConstructsNodes() && base.IsConstant();
		}

		private bool ConstructsNodes()		{
			// The match is exact and case-sensitive. Only the name "id" counts.
			return "id".Equals(this.GetName());
		}
	}
}
