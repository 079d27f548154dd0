/*
 * Identifies what a policy applies to by web service name, operation name and a set of phase bits,
 * and turns these into the string that PRPCache uses as its key. A target normally hangs off a
 * policy: its read-only state comes from that parent, and attaching a parent also copies the
 * parent's group name. Equality looks only at the two names and the phase, not at the parent or
 * group.
 */
using System;
using System.Text;
using BrileRix.Security;
using BrileRix.Security.PRP;
using BrileRix.Security.PRP.Util;
using BrileRix.Framework;
namespace BrileRix.Security.PRP.Impl
{
	using Common = BrileRix.Security.PRP.Util.Common;
	public class TargetImpl:Target, CheckReader, System.ICloneable
	{
		/// <summary>
		/// Phase values are bit flags that may be combined, so 3 means input and output.
		/// </summary>
		private const int PHASE_NONE = 0;
		private const int PHASE_INPUT = 1;
		private const int PHASE_OUTPUT = 2;
		private const int PHASE_FAULT = 4;
		private Policy Parent;
		private string WsName;
		private string OpName;
		private int Phase;
		private string GroupName;
		
		public TargetImpl(Policy parent, string groupName) : base()
		{
			Parent = parent;
			GroupName = groupName;
		}
		
		/// <summary>
		/// A null parent detaches the target but keeps its current group name.
		/// </summary>
		internal virtual void SetParent(Policy parent)
		{
			Parent = parent;
			if (parent != null)
			{
				GroupName = parent.GetGroupName();
			}
		}
		
		public virtual Policy GetPolicy()
		{
			return Parent;
		}
		
		public virtual void SetTarget(string wsName, string opName, int phase)
		{
			WsName = wsName;
			OpName = opName;
			Phase = phase;
		}
		
		public virtual void SetWebServiceName(string name)
		{
			WsName = name;
		}
		
		public virtual void SetOperationName(string name)
		{
			OpName = name;
		}
		
		public virtual void SetPhase(int phase)
		{
			Phase = phase;
		}
		
		public virtual string GetWebServiceName()
		{
			return WsName;
		}
		
		public virtual string GetOperationName()
		{
			return OpName;
		}
		
		public virtual int GetPhase()
		{
			return Phase;
		}
		
		/// <summary>
		/// True when every bit of phase is set, which makes HasPhase(0) always true.
		/// </summary>
		public virtual bool HasPhase(int phase)
		{
			return (Phase & phase) == phase;
		}

		/// <summary>
		/// For example, "Svc" with no operation and phase 5 gives "Svc::null::input::fault". Phase
		/// 0 adds no phase part, and bits other than 1, 2 and 4 never appear.
		/// </summary>
		public virtual string GetAsString()
		{
			string s = WsName == null?"null":WsName;
			s += "::";
			s += Support.ToString(OpName == null?"null":OpName);
			if (Phase != PHASE_NONE)
			{
				string ss = "";
				if (HasPhase(PHASE_INPUT))
				{
					ss = Support.ToString(ss) + "::" + "input";
				}
				if (HasPhase(PHASE_OUTPUT))
				{
					ss = Support.ToString(ss) + "::" + "output";
				}
				if (HasPhase(PHASE_FAULT))
				{
					ss = Support.ToString(ss) + "::" + "fault";
				}
				s += Support.ToString(ss);
			}
			return s;
		}

		public virtual bool IsDefined()
		{
			return WsName != null && OpName !=null && Phase != 0;
		}

		/// <summary>
		/// Throws InvalidOperationException while detached, for example right after Clone.
		/// </summary>
		public virtual bool IsReadOnly()
		{
			if (Parent != null)
				return Parent.IsReadOnly();
            else
				throw new System.InvalidOperationException("target has no parent");
		}
		
		public override bool Equals(object obj)
		{
			if (this == obj)
				return true;
			
			if (obj is Target)
			{
				Target t = (Target)obj;
				return Common.CompareObjects(WsName, t.GetWebServiceName())
				&& Common.CompareObjects(OpName, t.GetOperationName())
				&& Phase == t.GetPhase();
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		/// <summary>
		/// The copy has no parent but keeps the group name until SetParent assigns one.
		/// </summary>
		public virtual object Clone()
		{
			TargetImpl t = new TargetImpl(null, GroupName);
			t.SetWebServiceName(WsName);
			t.SetOperationName(OpName);
			t.SetPhase(Phase);
			return t;
		}
		
		public virtual string GetGroupName()
		{
			return GroupName;
		}
		
		internal virtual void SetGroupName(string groupName)
		{
			GroupName = groupName;
		}

		public virtual string ValueOf()
		{
			return DumpIt(new StringBuilder(), "", true).ToString();
		}
		
		public virtual string Dump()
		{
			return DumpIt(new StringBuilder(), "", false).ToString();
		}
		
		internal virtual StringBuilder DumpIt(StringBuilder str, string indent, bool pretty)
		{
			((StringBuilder) str).Append("\n");
			((StringBuilder) ((StringBuilder) str).Append(indent)).Append(AsString(pretty));
			return str;
		}
		
		public override string ToString()
		{
			return AsString(false);
		}
		
		private string AsString(bool pretty)
		{
			return "Target." + Support.ToString(Common.GetObjId(this, pretty)) + " (" + Support.ToString(GetAsString()) + ")";
		}
	}
}
