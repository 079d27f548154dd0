/*
 * Gives access to the policies of one named group by sending each read or write to the broker's
 * Dispatch with an action code, the policy or target, the shared cache and the current auto-save
 * flag. The two constructors choose read-only or writable mode, and both call Initialize, which
 * binds the cache to the group name. Write methods first call CheckWriteAccess, and all but
 * Remove(Target) hold the instance lock. Save dispatches the cache's pending list, and switching
 * auto-save back on calls Save. RenameGroup moves cached policies, the cache and the accessor to a
 * new group name together.
 */
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using Support=BrileRix.Framework.Support;

namespace BrileRix.Security.PRP.Impl
{
	/// <summary>
	/// Implementation of PRPAccessor.
	/// Gives access to the policies of one group through
	/// a broker and a local cache.
	/// </summary>
	public class PRPAccessorImpl : PRPAccessor
	{
		private const string PACKAGE_NAME
			= "com.brilerix.security.prp.impl";
		
		private static readonly string CLASS_NAME
			= PACKAGE_NAME + ".PRPAccessorImpl";

		private static Logger Logger
			= Logger.GetLogger(CLASS_NAME);

		private string GroupName;
		private int LeaseTime;
		private bool IsReadOnly;

		private PRPCache Cache;
		private PRPBroker Broker;

		private bool AutoSave;
		private AccessManager AccessMgr;

		public PRPAccessorImpl(AccessManager mgr, string group,
			PRPBroker disp, PRPCache cache)
		{
			// Without a lease time the accessor is read-only, so every write method throws
			// NOT_A_WRITER.
			this.IsReadOnly = true;
			Initialize(mgr, group, disp, cache);
		}

		public PRPAccessorImpl(AccessManager mgr, string group,
			int leaseTime, PRPBroker disp, PRPCache cache)
		{
			this.LeaseTime = leaseTime;
			this.IsReadOnly = false;
			Initialize(mgr, group, disp, cache);
		}

		private void Initialize(AccessManager mgr, string group,
			PRPBroker broker, PRPCache cache)
		{
			this.GroupName = group;
			// Auto-save starts on, so writes carry true to the broker until SetAutoSave(false) is
			// called.
			this.AutoSave  = true;
			this.Broker    = broker;
			this.Cache     = cache;
			this.AccessMgr = mgr;
			this.Cache.SetGroupName(group);
		}

		public virtual PRPResult GetMatchingPolicies(Target target)
		{
			if (Logger.IsLoggable(Level.FINE))
			{
				Logger.Log(Level.FINE, Support.ToString(GroupName) + " - " +
					Support.ToString(target.GetAsString()));
			}
			// An undefined target returns an empty result without calling the broker, so Contains
			// then sees size 0 and returns false.
			if (target.IsDefined() == false) 
			{
				return new PRPResult();
			}

			((TargetImpl) target).SetGroupName(GroupName);
			// The target was cast to TargetImpl and stamped with this group just above, so a
			// Target of another type throws InvalidCastException before dispatch.
			PRPResult result = (PRPResult) Broker.Dispatch(
				PRPAction.GET_MATCHING, null, target, Cache, AutoSave);

			if (Logger.IsLoggable(Level.FINEST))
			{
				Logger.Log(Level.FINEST, "found: " + result.Size());
			}
			return result;
		}

		public virtual PRPResult GetPolicy(Target target)
		{
			if (Logger.IsLoggable(Level.FINE))
			{
				Logger.Log(Level.FINE, Support.ToString(GroupName) + " - " +
					Support.ToString(target.GetAsString()));
			}
			if (target.IsDefined() == false) 
			{
				return new PRPResult();
			}

			((TargetImpl) target).SetGroupName(GroupName);
			PRPResult result = (PRPResult) Broker.Dispatch(
				PRPAction.GET_EQUAL, null, target, Cache, AutoSave);

			if (Logger.IsLoggable(Level.FINEST))
			{
				Logger.Log(Level.FINEST, "found: " + result.Size());
			}
			return result;
		}

		public virtual bool Contains(Target target)
		{
			PRPResult result = GetPolicy(target);
			// True only when the lookup status is OK and at least one policy came back.
			return (result.GetStatus() == PRPStatus_Constants.OK &&
				   (result.Size() > 0));
		}

		public virtual PRPResult ListPolicies()
		{
			// This Dispatch overload takes the group name instead of a target and is not passed
			// the auto-save flag.
			return (PRPResult) Broker.Dispatch(
				PRPAction.LIST_GROUP, GroupName, Cache);
		}

		private void CheckWriteAccess()
		{
			if (IsReadOnly)
			{
				// access error: policies cannot be changed
				throw new PRPException(PRPException.NOT_A_WRITER);
			}
		}

		public virtual Policy NewPolicy()
		{
			CheckWriteAccess();
			// CheckWriteAccess has passed, so IsReadOnly is false here and the policy is created
			// writable.
			Policy policy = new PolicyImpl(GroupName, IsReadOnly);
			
			if (Logger.IsLoggable(Level.FINE))
			{
				Logger.Log(Level.FINE, policy.ToString());
			}
			return policy;
		}

		public virtual Target NewTarget()
		{
			// Building a target needs no write access, so read-only accessors can create targets
			// for lookups.
			Target target = new TargetImpl(null, GroupName);

			if (Logger.IsLoggable(Level.FINE))
			{
				Logger.Log(Level.FINE, target.ToString());
			}
			return target;
		}

		public virtual Target NewTarget(
			string webServiceName, string operation, int phase)
		{
			Target target = new TargetImpl(null, GroupName);
			target.SetWebServiceName(webServiceName);
			target.SetOperationName (operation);
			target.SetPhase(phase);
			return target;
		}

		public virtual PRPStatus Add(Policy policy)
		{
			lock (this) 
			{
				if (Logger.IsLoggable(Level.FINE))
				{
					Logger.Log(Level.FINE,
						Support.ToString(GroupName) + "-" +  
						Support.ToString(policy.ToString()));
				}

				CheckWriteAccess();

				// Only policies whose action state includes ADD or REMOVE are accepted; any other
				// throws STATE_UNINITIALIZED.
				if ((policy.HasActionState(PRPAction.ADD) == false) &&
 					(policy.HasActionState(PRPAction.REMOVE) == false)) 
				{
					// error: status not initialized
					throw new PRPStubException(
						PRPException.STATE_UNINITIALIZED);
				}

				policy.SetState(PRPState_Constants.CACHE_IGNORE,
					PRPState_Constants.IGNORE_ALL_EXCEPT_PENDING);

				// The group is overwritten, so a policy built for another group is added under
				// this one.
				policy.SetGroupName(GroupName);
				return Broker.Dispatch(PRPAction.ADD, 
					policy, null, Cache, AutoSave);
			}
		}

		public virtual PRPStatus Update(Policy policy)
		{
			lock (this) 
			{
				if (Logger.IsLoggable(Level.FINE))
				{
					Logger.Log(Level.FINE,
						Support.ToString(GroupName) + "-" +  
						Support.ToString(policy.ToString()));
				}

				CheckWriteAccess();

				// static state can never be used for update
				if((policy.HasState(PRPState_Constants.POLICY_MODE, PRPState_Constants.CACHE)     == false) &&
					(policy.HasState(PRPState_Constants.POLICY_MODE, PRPState_Constants.PENDING)  == false))
				{
					// Reached when the policy's mode is neither CACHE nor PENDING.
					throw new PRPStubException(
						"Cannot perform update for policy " + 
						Support.ToString(policy.ValueOf()));
				}
						
				policy.SetState(PRPState_Constants.CACHE_IGNORE,
					PRPState_Constants.IGNORE_ALL_EXCEPT_PENDING);

				return Broker.Dispatch(PRPAction.UPDATE, 
					policy, null, Cache, AutoSave);
			}
		}

		public virtual PRPStatus Remove(Policy policy)
		{
			lock (this) 
			{
				if (Logger.IsLoggable(Level.FINE))
				{
					Logger.Log(Level.FINE,
						Support.ToString(GroupName) + "-" +  
						Support.ToString(policy.ToString()));
				}

				CheckWriteAccess();
				// The policy is rejected only when it is in neither CACHE nor PENDING mode and its
				// target is also undefined; any one of the three lets removal go ahead.
				if (policy.HasState(PRPState_Constants.POLICY_MODE, PRPState_Constants.CACHE)    == false &&
					policy.HasState(PRPState_Constants.POLICY_MODE, PRPState_Constants.PENDING)  == false &&
					policy.GetTarget().IsDefined()                            == false)
				{
					throw new PRPStubException(
						PRPException.STATE_NOT_MANAGED);
				}

				policy.SetState(3,
					PRPState_Constants.IGNORE_ALL_EXCEPT_PENDING);

				return Broker.Dispatch(PRPAction.REMOVE,
					policy, null, Cache, AutoSave);
			}
		}

		public virtual PRPStatus Remove(Target target)
		{
			if (Logger.IsLoggable(Level.FINE))
			{
				Logger.Log(Level.FINE,
					Support.ToString(GroupName) + "-" +  
					Support.ToString(target.ToString()));
			}
			CheckWriteAccess();

			// A cached policy with the same target string is removed through Remove(Policy), which
			// applies its mode checks and lock. Otherwise REMOVE is dispatched with only the
			// target.
			Policy policy = Cache.GetEqual(target.GetAsString());
			if (policy != null)
			{
				// ensure access rules apply
				return Remove(policy);
			}
			return Broker.Dispatch(
				PRPAction.REMOVE, null, target, Cache, AutoSave);
		}

		public virtual PRPStatus SetAutoSave(bool auto)
		{
			lock (this) 
			{
				if (Logger.IsLoggable(Level.FINE))
				{
					Logger.Log(Level.FINE, (new JBoolean(auto)).ToString());
				}
				CheckWriteAccess();

				PRPStatus status = null;
				// Save runs only on a switch from off to on. For example, on to on or on to off
				// returns an empty result. Save is called inside this lock, which is allowed
				// because C# locks are reentrant.
				if ((AutoSave == false) && (auto == true))
				{
					status = Save();
				}
				else 
				{
					status = new PRPResult();
				}
				// The flag is set after Save, so a failed Save throws before auto-save is turned
				// on.
				AutoSave = auto;
				return status;
			}
		}

		public virtual PRPStatus Save()
		{
			lock (this) 
			{
				if (Logger.IsLoggable(Level.FINE))
				{
					Logger.Log(Level.FINE, "-");
				}
				
				CheckWriteAccess();
				IJList pending = Cache.ListPending();
				// The pending list is dispatched without the auto-save flag, so the current
				// setting does not affect the save.
				return Broker.Dispatch(Cache.ListPending(), Cache);
			}
		}

		public virtual void ClearCache()
		{
			lock (this)
			{
				// Same as ClearCache(false), but without logging.
				Cache.Clear(false);
			}
		}

		public virtual void ClearCache(bool force)
		{
			lock (this)
			{
				if (Logger.IsLoggable(Level.FINE))
				{
					Logger.Log(Level.FINE, (new JBoolean(force)).ToString());
				}
				Cache.Clear(force);
			}
		}

		public virtual string GetGroupName()
		{
			return GroupName;
		}

		internal virtual void RenameGroup(string name)
		{
			// Every cached policy is renamed first, then the cache, then this field, so reads
			// afterwards use the new group name.
			PRPResult result = Cache.GetAll();
			for(int i = 0; i < result.Size(); i++)
			{
				result.GetPolicy(i).SetGroupName(name);
			}
			Cache.SetGroupName(name);
			this.GroupName = name;
		}

		public virtual AccessManager GetAccessManager()
		{
			return AccessMgr;
		}
	}
}
