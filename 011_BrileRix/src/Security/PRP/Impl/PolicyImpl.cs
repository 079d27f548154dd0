/*
 * Holds a policy as a group name, a target, a rule list, a description, a unique id, a version, a
 * read-only flag and a packed state integer. The constructor creates a fresh target and rule list,
 * both tied to this policy. SetTarget and Clone call CheckWriteAccess first, which throws
 * PRPException on a read-only policy. The state keeps an action in its low byte and a progress
 * value in its second byte, and the setters can replace one half while keeping the other. A static
 * counter, incremented under a lock, supplies the stamps that Touch records. Dump and ValueOf
 * print the policy line, then its target and rules indented by two more spaces.
 */
using System;
using System.Text;

using BrileRix.Framework;

using BrileRix.Framework.Util;
using BrileRix.Protocol;

using BrileRix.Framework.IO;


using BrileRix.Security.PRP.Util;

	namespace BrileRix.Security.PRP.Impl
{ 
	using Common = BrileRix.Security.PRP.Util.Common;
	public class PolicyImpl: Policy, ICloneable, BrileRix.Security.PRP.Util.CheckReader, PRPState
	{

		/// <summary>
		/// A new policy starts in state NEW with no progress (value 1, printed as "new.none"). Its
		/// target and rule list are created here with this policy as their owner.
		/// </summary>
		public PolicyImpl (string group, bool isReadOnly)
		{
			GroupName = group;

			this.Target = new TargetImpl (this, GroupName);
			Rules = new RuleListImpl ((this));
			ReadOnly = isReadOnly;
			State = NEW;
		}

		internal static int GetModificationID ()
		{
			// The lock is on the shared type object, so concurrent callers each get a distinct
			// value. The counter starts at 0, so the first stamp handed out is 1.
			lock (typeof(PolicyImpl))
			{
				return ++ModificationID;
			}
		}

		internal virtual void Touch ()
		{
			ModificationStamp = GetModificationID ();
		}

		internal virtual int GetModificationStamp ()
		{
			return ModificationStamp;
		}

		public virtual void SetTarget (BrileRix.Security.PRP.Target target)
		{
			CheckWriteAccess ();

			// The ownership check throws before anything changes. The old target is detached with
			// SetParent(null) before the swap. A target that is not a TargetImpl fails at the
			// cast.
			if (target != null)
			{
				if (target.GetPolicy () != null)
				{
					throw new System.InvalidOperationException ("target object belongs to another policy");
				}

				this.Target.SetParent (null);
				this.Target = (TargetImpl) target;
				((TargetImpl) target).SetParent (this);
			}
			else
			{
				throw new System.ArgumentException ("cannot set null target");
			}
		}

		public virtual BrileRix.Security.PRP.Target GetTarget ()
		{
			return this.Target;
		}

		public virtual BrileRix.Security.PRP.RuleList GetRuleList ()
		{
			return Rules;
		}

		public virtual string GetDescription ()
		{
			return Description;
		}

		public virtual void SetDescription (string description)
		{
			Description = description;
		}

		public virtual string GetUniqueId ()
		{
			return UniqueId;
		}

		internal virtual void SetUniqueId (string id)
		{
			UniqueId = id;
		}

		public virtual int GetVersion ()
		{
			return Version;
		}

		public virtual void SetVersion (int version)
		{
			Version = version;
		}

		public virtual bool HasUniqueId ()
		{
			return UniqueId != null;
		}

		public virtual void SetGroupName (string group)
		{
			GroupName = group;
		}

		public virtual string GetGroupName ()
		{
			return GroupName;
		}

		public virtual object Clone ()
		{
			CheckWriteAccess ();

				// The copy keeps this policy's group and read-only flag. Unique id, version and
				// state are not copied, so the copy is in state NEW.
				PolicyImpl copy    = new PolicyImpl  (GroupName, ReadOnly);

			copy.SetDescription   (Description);
			Target t =          copy.GetTarget ();
			Target copytarget = GetTarget ();
			// Only the service name, operation name and phase are copied into the copy's own
			// target, which keeps its parent link.
			t.SetWebServiceName (copytarget.GetWebServiceName ());
			t.SetOperationName  (copytarget.GetOperationName ());
			t.SetPhase          (copytarget.GetPhase ());
			RuleList c =        copy.GetRuleList ();
			RuleList r =        GetRuleList ();
			int n =             r.Size ();

			for (int i = 0; i < n; ++ i)
			{
				Rule      el;
				el = (Rule) r.Get (i);
				// Null entries in the rule list are skipped, so the copy may hold fewer rules than
				// the original.
				if (el != null)
				{
					
					Rule elcopy = (Rule) el.Clone ();
					c.AddRule (elcopy);
				}
			}

			return copy;
		}


		public  override bool Equals (System.Object obj)
		{
			if (this == obj)
				return true;
			if (obj is Policy)
			{
			Policy compareObj   = (Policy)obj;
				// Unique id, version, read-only flag and state take no part in equality. GroupName
				// must be non-null on this side, or the call throws.
				return GroupName.Equals (compareObj.GetGroupName ())
				&& Common.CompareObjects (Description, compareObj.GetDescription ())
				&& this.Target.Equals (compareObj.GetTarget ())
				&& Rules.Equals (compareObj.GetRuleList ());
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}


		internal virtual void CheckWriteAccess ()
		{
			if (IsReadOnly ())
			{
				throw new PRPException (12);
			}
		}

		public virtual bool IsReadOnly ()
		{
			return ReadOnly;
		}

		public virtual string ValueOf ()
		{
			return DumpIt  (new StringBuilder (), "", true).ToString ();
		}

		public virtual string Dump ()
		{
			return DumpIt (new StringBuilder (), "", false).ToString ();
		}

		/// <summary>
		/// Appends to the caller's builder and returns that same builder. A missing target or rule
		/// list is written as a marker line at the current indent.
		/// </summary>
		internal virtual StringBuilder DumpIt (StringBuilder str, string indent, bool pretty)
		{
			System_Mappings.StringBuilder.append (System_Mappings.StringBuilder.append (str, indent), AsString(pretty));
			if (this.Target != null)
			{
				this.Target.DumpIt (str, Support.ToString (indent)
				                    + Support.ToString ("  "), pretty);
			}
			else
			{
				System_Mappings.StringBuilder.append
					(System_Mappings.StringBuilder.append
							(System_Mappings.StringBuilder.append (str, "\n"), indent),
					 "target = null !!!");
			}
			if (Rules != null)
			{
				Rules.DumpIt (str, Support.ToString (indent) +
				              Support.ToString ("  "), pretty);
			}
			else
			{
				System_Mappings.StringBuilder.append
						(System_Mappings.StringBuilder.append
								(System_Mappings.StringBuilder.append (str, "\n"), indent), "policy = null !!!");
			}
			return str;
		}

		public override string ToString ()
		{
			return AsString (false);
		}

		private string AsString (bool pretty)
		{
			// Renders the object id, group, id, "ro" or "rw", the decoded state and the
			// description, or "no desc" when the description is null.
			return "Policy."
					+ Support.ToString (Common.GetObjId (this, pretty))
					+ " (gp=" + Support.ToString (GroupName)
					+ ", id=" + Support.ToString (UniqueId)
					+ ", "    + Support.ToString (ReadOnly ? "ro" : "rw")
					+ ", state=" + Support.ToString (StateToString (State)) + ") "
					+ Support.ToString ((Description == null ? "no desc" : Description));
		}


		public virtual int GetState ()
		{
			return State;
		}

		/// <summary>
		/// Nothing is masked here, so action must fit in the low byte and progress must sit in the
		/// second byte. For example, UPDATE|STATE_PENDING = 2|256 = 258.
		/// </summary>
		public virtual void SetState (int action, int progress)
		{
			State = action | progress;
		}

		public virtual bool HasState (int action, int progress)
		{
			// This matches both halves exactly. HasActionState and HasProgressState each test only
			// one half.
			return (State == (action | progress));
		}

		public virtual bool HasActionState (int action)
		{
			return ((State & STATE_ACTION_MASK) == action);
		}

		public virtual bool HasProgressState (int progress)
		{
			return ((State & STATE_PROG_MASK) == progress);
		}

		public virtual void SetActionState (int action)
		{
			// This keeps the progress bits and masks the new action. For example, with state 258,
			// SetActionState(3) gives 256|3 = 259.
			State = ((State & STATE_PROG_MASK) | (action & STATE_ACTION_MASK));
		}

		public virtual void SetProgressState (int progress)
		{
			State = ((State & STATE_ACTION_MASK) | (progress & STATE_PROG_MASK));
		}

		public static string StateToString (int state)
		{
			string result;
			// Each half is decoded separately and joined with a dot, so 1025 gives
			// "new.processed". An unknown action 7 gives "?action= 7?".
			switch (state & STATE_ACTION_MASK)
			{
				case NONE    : result = "none";break;
				case NEW     : result = "new";break;
				case UPDATE  : result = "update";break;
				case REMOVE  : result = "remove";break;
				case INVALID : result = "invalid";break;
				default      : result= "?action= " + (state & STATE_ACTION_MASK) + "?";break;

			}
			result += ".";
			switch (state & STATE_PROG_MASK)
			{
				case STATE_NONE      : result += "none";break;
				case STATE_PENDING   : result += "pending";break;
				case STATE_PROCESSING: result += "processing";break;
				case STATE_REPROCESSING: result += "processing";break;
				case STATE_PROCESSED : result += "processed";break;
				case STATE_STALE     : result += "stale";break;
				default              : result += "?progress= "+ (state & STATE_PROG_MASK) + "?";break;
			}
			return result;
		}

		private const int         NONE               = 0;

		private const int         NEW                = 1;

		private const int         UPDATE             = 2;

		private const int         REMOVE             = 3;

		private const int         INVALID            = 4;

		/// <summary>
		/// 255 selects bits 0–7 for the action and 65280 selects bits 8–15 for progress. Bits above
		/// 15 are ignored by both masks.
		/// </summary>
		private const int         STATE_ACTION_MASK  = 255;

		private const int         STATE_PROG_MASK    = 65280;

		private const int         STATE_NONE         = 0;

		private const int         STATE_PENDING      = 256;

		private const int         STATE_PROCESSING   = 512;

		private const int         STATE_REPROCESSING = 768;

		private const int         STATE_PROCESSED    = 1024;

		private const int         STATE_STALE        = 1280;

		private string            GroupName;

		private string            UniqueId;

		private TargetImpl        Target;

		private RuleListImpl      Rules;

		private bool              ReadOnly;

		private string            Description;

		private int               State;

		/// <summary>
		/// This counter is shared by all instances and is only read and incremented inside
		/// GetModificationID.
		/// </summary>
		private static int        ModificationID;

		/// <summary>
		/// This stays 0 until Touch is first called, and after that it holds the latest shared
		/// counter value.
		/// </summary>
		private int               ModificationStamp;

		private int               Version;

	}
}
