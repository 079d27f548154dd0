/*
 * Keeps an ordered list of rules that belong to one policy, makes each added rule point back to
 * this list, and takes its read-only state from that parent policy. Rendering goes through DumpIt,
 * which writes the list header and then each rule one indent level deeper.
 */
using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Security.PRP.Util;
namespace BrileRix.Security.PRP.Impl
{
	using Common = BrileRix.Security.PRP.Util.Common;
	[Serializable]
	public class RuleListImpl:JArrayList, RuleList, IJList, IJCollection, CheckReader
	{
		private Policy Parent;
		
		public RuleListImpl(Policy parent) : base()
		{
			Parent = parent;
		}
		
		public virtual Rule[] GetRules()
		{
			Rule[] rArray = new Rule[Size()];
			return (Rule[]) ToArray(rArray);
		}
		
		/// <summary>
		/// A rule that already belongs to a list is cloned first, so the original keeps its parent
		/// and this list holds its own copy.
		/// </summary>
		public virtual void  AddRule(Rule rule)
		{
			RuleImpl rule2 = (RuleImpl)rule;
			if (rule2.GetParent() != null)
			{
				rule2 = (RuleImpl)rule2.Clone();
			}
			
			rule2.SetParent(this);
			Add(rule2);
		}
		
		public virtual Rule AddRule()
		{
			Rule rule = new RuleImpl(this);
			Add(rule);
			return rule;
		}
		
		public virtual Rule GetRule(int index)
		{
			return (Rule)Get(index);
		}

		/// <summary>
		/// Equal to any RuleList of the same size whose rules match pairwise, in order, by
		/// Common.CompareObjects.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
				return true;
			
			if (obj is RuleList)
			{
				RuleList c = (RuleList)obj;
				if (((IJCollection)c).Size() == Size())
				{
					for (int i = 0; i < Size(); i++)
					{
						if (!Common.CompareObjects(Get(i), ((IJList)c).Get(i)))
							return false;
					}
					return true;
				}
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		public virtual bool IsReadOnly()
		{
			return Parent.IsReadOnly();
		}
		
		public virtual string ValueOf()
		{
			return DumpIt(new StringBuilder(), "", true).ToString();
		}
		
		public virtual string Dump()
		{
			return DumpIt(new StringBuilder(), "", false).ToString();
		}
		
		/// <summary>
		/// The pretty flag is passed to the header and to every rule, and null slots are reported
		/// by 1-based position, for example the third as "rule n.3 is null".
		/// </summary>
		internal virtual StringBuilder DumpIt(StringBuilder str, string indent, bool pretty)
		{
			((StringBuilder) str).Append("\n");
			((StringBuilder) ((StringBuilder) str).Append(indent)).Append(AsString(pretty));
			for (int i = 0; i < Size(); i++)
			{
				RuleImpl rule = (RuleImpl) GetRule(i);
				if (rule != null)
					rule.DumpIt(str, Support.ToString(indent) + "  ", pretty);
				else
					((StringBuilder) ((StringBuilder) ((StringBuilder) ((StringBuilder) str).Append("\n  ")).Append(indent)).Append("rule n." + (i + 1))).Append(" is null");
			}

			return str;
		}

		public override string ToString()
		{
			return AsString(false);
		}
		
		private string AsString(bool pretty)
		{
			return "RuleList." + Support.ToString(Common.GetObjId(this, pretty)) + " (rules=" + Size() + ")";
		}
	}
}
