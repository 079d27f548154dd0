namespace BrileRix.Security.PRP.Impl
{
	using System;
	using BrileRix.Xmlaccess;   // NamespaceMap
	using BrileRix.Framework.Util;
	using BrileRix.Security.PRP.Util;
	using BrileRix.Security.PRP;
  
	///<summary>Internal implementation of rule.</summary>
	public class RuleImpl : Rule, System.ICloneable, CheckReader
	{
		private int Mode;
		private string Description;
		private ExpressionImpl Expression;
		private RuleList Parent;

		public RuleImpl(RuleList parent)
		{
			// A new rule starts as necessary.
			this.Mode = 0;
			// The expression is created with this rule as its owner and is never null here.
			this.Expression = new ExpressionImpl(this);
			Parent = parent;
		}
 

		///<summary> sets the parent of this node to that of the passed node</summary>
		public virtual void SetParent(RuleList rules)
		{
			Parent = rules;
		}

		///<summary>Gets the parent of this node.</summary>
		internal virtual RuleList GetParent()
		{
			return Parent;
		}

		///<summary>Checks whether this is a necessary rule.
		///</summary>
		///<returns>
		///  <code>true</code> if the rule is a necessary rule
		///  <code>false</code> if it is not.</returns>
		public virtual bool IsNecessary()
		{
			return Mode == 0;
		}

		/// <summary>  Checks whether this is a sufficient rule.
		///
		/// </summary>
		/// <returns> <code>true</code> if the rule is a sufficient rule <code>false</code> if it is not
		/// </returns>
		public virtual bool IsSufficient()
		{
			return Mode == 100;
		}

		/// <summary>  Gets the condition mode of the rule.
		///
		/// </summary>
		/// <returns> One of the following: <code>SecurityConstants.MODE_NECESSARY
		/// </code> or <code>SecurityConstants.MODE_SUFFICIENT</code>.
		/// </returns>
		public virtual int GetConditionMode()
		{
			return this.Mode;
		}
		/// <summary>  Sets the condition mode for the rule.
		///
		/// </summary>
		/// <param name="value">
		/// </param>
		/// <exception cref="ArgumentException">If an invalid mode is supplied.
		/// </exception>
		public virtual void SetConditionMode(int value)
		{
			// Only 0 (necessary) and 100 (sufficient) are accepted; anything else throws and
			// leaves Mode unchanged.
			switch (value)
			{
				case 0 : 
				case 100 : 
					Mode = value;
					break;
				default: 
					throw new ArgumentException();
				
			}
		}


		/// <summary> Sets a rule.
		///
		/// </summary>
		/// <param name="description">
		/// </param>
		/// <param name="expression">
		/// </param>
		/// <param name="mode">
		/// </param>
		public virtual void SetRule(string description, string expression, int mode)
		{
			Description = description;
			// Mode is stored as given, with no check here, so a value other than 0 or 100 makes
			// the rule neither necessary nor sufficient; AsString then prints it as "unknown="
			// plus the number.
			Mode = mode;
			Expression.SetExpression(expression);
		}


		/// <summary>  Gets the rule's description.
		///
		/// </summary>
		/// <returns> The rule's description.
		///
		/// </returns>
		/// <see cref="Rule.GetDescription()">
		/// </see>
		public virtual string GetDescription()
		{
			return Description;
		}


		/// <summary> Sets a description of the rule.</summary>
		/// <param name="desc">The new description.
		/// </param>
		public virtual void SetDescription(string desc)
		{
			Description = desc;
		}


		/// <summary> Gets the expression of the rule.
		///
		/// </summary>
		/// <returns> The rule's expression.
		///
		/// </returns>
		/// <see cref="Rule.GetExpression()">
		/// </see>

		public virtual Expression GetExpression()
		{
			return this.Expression;
		}

		public override bool Equals(System.Object obj) 
		{
			// equals must be reflexive
			if (this == obj)
				return true;
			// this must be symmetric
			if (obj is Rule)
			{
				BrileRix.Security.PRP.Rule rule = (BrileRix.Security.PRP.Rule) obj;
				// Description may be null on either side; CompareObjects is used for it instead of
				// Equals.
				return 
					BrileRix.Security.PRP.Util.Common.CompareObjects(Description, rule.GetDescription())
					&& Mode == rule.GetConditionMode()
					&& Expression.Equals(rule.GetExpression())
					;					
			} else 
				return false;
		}
		
		public override int GetHashCode() 
		{
			// Equals compares content but this hash is per instance, so two equal rules usually
			// hash apart; rules used as dictionary keys or set members will not match by content.
			return base.GetHashCode();
		}

		public virtual System.Object Clone()
		{
			// The copy has no parent, so IsReadOnly throws on it until SetParent is called.
			Rule li = new RuleImpl(null);
			li.SetDescription(Description);
			li.SetConditionMode(Mode);
			li.GetExpression().SetExpression(GetExpression().GetAsString());
			// copy namespace mappings
			NamespaceMap map1 = GetExpression().GetNamespaceMap();
			NamespaceMap map2 = li.GetExpression().GetNamespaceMap();
			IJIterator _itr = map1.GetMappings();
			while (_itr.HasNext())
			{
				IJMap_Entry ent = (IJMap_Entry) _itr.Next();
				map2.Add((System.String) ent.GetKey(), (System.String) ent.GetValue());
			}
			return li;
		}

		public virtual bool IsReadOnly()
		{
			// Read-only state comes only from the owning rule list; Parent must be set first.
			return Parent.IsReadOnly();
		}

		public virtual System.String ValueOf()
		{
			// The pretty flag changes only how the object id is formatted.
			return DumpIt(new System.Text.StringBuilder(), "", true).ToString();
		}
        public virtual string Dump()
        {
            return DumpIt(new System.Text.StringBuilder(), "", false).ToString();
        }
		internal virtual System.Text.StringBuilder DumpIt(System.Text.StringBuilder str, System.String indent, bool pretty)
		{
			BrileRix.System_Mappings.StringBuilder.append(str, "\n");
			BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(str, indent), AsString(pretty));
			// Expression is set in the constructor, so the null branch only runs if it was cleared
			// later.
			if (Expression != null)
			{
				// The expression is printed two spaces deeper than the rule line.
				Expression.DumpIt(str, indent + "  ", pretty);
			}
			else
			{
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(str, indent), "expression is null");
			}
			return str;
		}
        public override string ToString()
        {
            return AsString(false);
        }
		private System.String AsString(bool pretty)
		{
			return "Rule." + Common.GetObjId(this, pretty) + " (desc:" + Description + ", " + (IsNecessary() ? "necessary" : (IsSufficient() ? "sufficient" : "unknown=" + Mode)) + ")";
		}
	}
}
