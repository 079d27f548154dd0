using System;


namespace BrileRix.Xmlaccess.XPath
{
	
	using Framework.Lang;

	/// <summary>
	/// An object representing the joining of all path steps into one big path.  This class is mutable but not
	/// thread-safe.  Either arguments to the constructor should all be valid.  Please see class 
	/// <b>{@link ExpressionNode}</b> for discussion of the order in which methods are overridable and the 
	/// implications on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public class PathNode:NaryExpressionNode
	{
		/// <summary>
		/// "%path%" is only a marker name. The text of a path always comes from its steps.
		/// </summary>
		public PathNode(ExpressionNode[] args):base("%path%", args)
		{
		}

		public PathNode(int numArgs):base("%path%", numArgs)
		{
		}

		public override int GetPrecedence()		{
			return PREC_HIGHEST;
		}

		protected internal override void DoGetFullName(System.Text.StringBuilder sb)		{
			System.String[] names = new System.String[M_args.Length];
			for (int i = 0; i < M_args.Length; i++)				// Precompute names.
			{
				names[i] = M_args[i].GetFullName();
			}
			for (int i = 0; i < M_args.Length; i++)			{
				System.String cur = names[i];
				// The last step has no next step. Comparing with "" then makes nextdesc false.
				System.String next = i == M_args.Length - 1?"":names[i + 1];
				bool isroot = cur.Equals("/");
				bool isdesc = cur.Equals("//");
				bool nextdesc = next.Equals("//");
				// Root followed by "//" is skipped so ["/", "//", a] gives "//a" rather than
				// "///a".
				if (isroot && nextdesc)				{
					continue;
				}
				BrileRix.System_Mappings.StringBuilder.append(sb,cur);
				// "/" separates ordinary steps only. ["a", "b"] gives "a/b", ["/", "a"] gives "/a"
				// and ["a", "//", "b"] gives "a//b".
				if (!isroot && !isdesc && !nextdesc && i < M_args.Length - 1)				{
					sb.Append("/");
				}
			}
		}

		/// <summary>
		/// Only the first step decides, for both this and IsAbsolute. An empty path counts as OK
		/// and as absolute.
		/// </summary>
		public override bool IsOKOnMap()		{
			if (M_args.Length == 0)			{
				return true;
			}
			return M_args[0].IsOKOnMap();
		}

		public override bool IsConstant()		{
			// Only an empty path is constant.
			return M_args.Length == 0;
		}

		public override bool IsAbsolute()		{
			if (M_args.Length == 0)			{
				return true;
			}
			return M_args[0].IsAbsolute();
		}
	}
}
