namespace BrileRix.Xmlaccess.XPath
{
	using Framework.Lang;
	using Framework.Util;

	/// <summary>
	/// An object representing a general expression with N arguments in an expression tree.  This class is mutable but not
	/// thread-safe.  Either arguments to the constructor should all be valid.  Please see class 
	/// <b>{@link ExpressionNode}</b> for discussion of the order in which methods are overridable and the implications 
	/// on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public abstract class NaryExpressionNode:ExpressionNode
	{
		/// <summary>
		/// Arguments are copied into a new array, so later changes to the caller's array do not
		/// reach this node.
		/// </summary>
		public NaryExpressionNode(string name, ExpressionNode[] args):base(name)		{
			SetArguments(args);
		}

		public NaryExpressionNode(string name, int numArgs):this(name, new ExpressionNode[numArgs])		{
		}

		public virtual ExpressionNode GetArgument(int i)		{
			return M_args[i];
		}

		/// <summary>
		/// Unlike SetArguments, this stores arg as given, without ExpressionNode.GetNode.
		/// </summary>
		public virtual void SetArgument(int i, ExpressionNode arg)		{
			M_args[i] = arg;
		}

		/// <summary>
		/// The caller gets a copy, so writing to the returned array leaves the node unchanged.
		/// </summary>
		public virtual ExpressionNode[] GetAllArguments()		{
			ExpressionNode[] newargs = new ExpressionNode[M_args.Length];
			JSystem.Arraycopy(M_args, 0, newargs, 0, M_args.Length);
			return newargs;
		}

		public virtual void SetArguments(ExpressionNode[] args)		{
			M_args = new ExpressionNode[args.Length];
			for (int i = 0; i < args.Length; i++)			{
				M_args[i] = ExpressionNode.GetNode(args[i]);
			}
		}

		/// <summary>
		///Arguments of this expression
		/// </summary>
		protected internal ExpressionNode[] M_args;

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
			set.Add(this);
		}

		/// <summary>
		/// With zero arguments the loop never runs. A call such as string(), name() or position()
		/// then reads the context node, so IsOKOnMap, IsConstant and IsAbsolute hold only for
		/// true() and false().
		/// </summary>
		public override bool IsOKOnMap()		{
			for (int i = 0; i < M_args.Length; i++)			{
				if (!M_args[i].IsOKOnMap())				{
					return false;
				}
			}
			return M_args.Length > 0 || IsContextFree();
		}

		private bool IsContextFree()		{
			return "true".Equals(GetName()) || "false".Equals(GetName());
		}

		public override bool IsConstant()		{
			for (int i = 0; i < M_args.Length; i++)			{
				if (!M_args[i].IsConstant())				{
					return false;
				}
			}
			return M_args.Length > 0 || IsContextFree();
		}

		public override bool IsAbsolute()		{
			for (int i = 0; i < M_args.Length; i++)			{
				if (!M_args[i].IsAbsolute())				{
					return false;
				}
			}
			return M_args.Length > 0 || IsContextFree();
		}
	}
}
