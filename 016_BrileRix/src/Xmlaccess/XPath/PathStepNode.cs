namespace BrileRix.Xmlaccess.XPath
{
	using System;

	using Framework.Util;

	/// <summary>
	/// An object representing a path step in an expression tree.  This class is mutable but 
	/// not thread-safe.  Either arguments to the constructor should all be valid.  Please see 
	/// class <B>{@link ExpressionNode}</B> for discussion of the order in which methods are overridable and 
	/// the implications on comparisons.
	/// </summary> 
	/// <seealso cref="BrileRix.Xmlaccess.XPath.ExpressionNode"/>
	public class PathStepNode:ExpressionNode
	{

		public PathStepNode(string name, ExpressionNode[] predicates):base(name)		{
			this.SetPredicates(predicates);
		}

		public PathStepNode(string name, int numPredicates):this(name, new ExpressionNode[numPredicates])		{
		}

		public PathStepNode(string name):this(name, 0)		{
		}

		/// <summary>
		/// This caches whether the step is function-like. Names starting with '!', '^',
		/// "document::" or "encoded-ref::" count, and an empty name never does.
		/// </summary>
		public override void  NameWasSet()		{
			System.String name = this.GetName();
			this._isFunction = name.Length > 0 && (name[0] == '!' || name[0] == '^' || name.StartsWith("document::") || name.StartsWith("encoded-ref::"));
		}

		public override void AppendAsXML(BrileRix.Xmlaccess.Xml.XMLCreator creator)		{
			AppendInitialXML(creator);
			AppendFinalXML(creator);
		}

		protected internal override void DoGetFullName(System.Text.StringBuilder sb)		{
			BrileRix.System_Mappings.StringBuilder.append(sb,this.GetName());
		}

		public override int GetPrecedence()		{
			return PREC_HIGHEST;
		}

		protected internal override void DoAppendNodes(IJSet set)		{
			set.Add(this);
		}

		protected internal virtual void SetDocument(string doc)		{
			M_document = doc;
		}

		protected internal virtual void  SetPrefix(System.String prefix)		{
			M_prefix = prefix;
		}

		protected internal override string GetDocument()		{
			return M_document;
		}

		protected internal override string GetPrefix()		{
			return M_prefix;
		}

		internal virtual bool IsFunction()		{
			return _isFunction;
		}

		/// <summary>
		/// This is narrower than IsFunction: only '!' and "document::" qualify, not '^' or
		/// "encoded-ref::". An empty name gives false.
		/// </summary>
		public override bool IsOKOnMap()		{
			string name = this.GetName();
			return name.Length > 0 && (name[0] == '!' || name.StartsWith("document::"));
		}

		/// <summary>
		/// A step always depends on context, so it is never constant.
		/// </summary>
		public override bool IsConstant()		{
			return false;
		}

		public override bool IsAbsolute()		{
			string name = this.GetName();
			// Any step that is OK on a map counts as absolute, as does a name starting with '/',
			// such as "/" or "//".
			return IsOKOnMap() || name.Length > 0 && name[0] == '/';
		}

		/// <summary>
		///The document file name (ignoring document() prefix and quotes) if this path step result from a
		///document(-name-) function call expression (else null).
		/// </summary>
		private string M_document;

		/// <summary>
		///The namespace prefix for this path step - null if none.
		/// </summary>
		private string M_prefix;

		private bool _isFunction;
	}
}
