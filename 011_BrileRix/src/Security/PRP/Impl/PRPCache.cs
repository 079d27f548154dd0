/*
 * Holds the policies known here, one per target key string, plus per-target lists of matching
 * policies. Most removals are soft: Remove marks a policy ACTION_DELETE so that lookups stop
 * returning it. A later Add of the same instance revives it, and an Add of another policy for that
 * key replaces it and takes over its unique id and version. RemoveFromCache drops an entry
 * outright, and Clear discards entries that are not cached. Most operations lock on the instance;
 * ContainsValue and GetPolicies take no lock and rely on their callers holding it.
 */
using System;
using System.Collections;
using System.Text;
using BrileRix.Security;
using BrileRix.Security.PRP;
using BrileRix.Logging;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
namespace BrileRix.Security.PRP.Impl
{
	public class PRPCache
	{
		private const string PACKAGE_NAME = "com.brilerix.security.prp.impl";
		private const int ACTION_NONE = 2;
		private const int ACTION_DELETE = 3;
		private const int PROGRESS_CACHED = 256;
		private const int PROGRESS_DELETED = 1024;
		private const int ERROR_DUPLICATE_POLICY = 7;
		private const int ERROR_MISSING_POLICY = 8;
		private static readonly string CLASS_NAME;
		private static Logger Logger;
		private string GroupName;
		/// <summary>
		/// Maps a target string to a private copy of the policy list supplied for it; filled by
		/// Add(string, IJList) and emptied by every Clear.
		/// </summary>
		private JHashMap Matches;
		/// <summary>
		/// Maps a target key (Target.GetAsString) to the single policy stored for it; entries
		/// marked ACTION_DELETE stay here until they are removed or replaced.
		/// </summary>
		private JTreeMap ListAP;
		public PRPCache() : base()
		{
			// no need for synchronization in the constructor
			ListAP = new JTreeMap();
			Matches = new JHashMap();
		}
		
		internal virtual void Clear(bool force)
		{
			lock (this)
			{
                // iterate over the Policy list
                IJIterator it;
                // Without force, only entries reporting progress state PROGRESS_CACHED survive,
                // and removal goes through the iterator so the map is not changed behind the loop;
                // Matches is emptied in both cases.
                if (!force)
                {
                    // remove unchanged policies
                    it = ((BaseMap)ListAP).Values().Iterator();
                    while (it.HasNext())
                    {
                        if (!((PolicyImpl)it.Next()).HasProgressState(PROGRESS_CACHED))
                        {
                            it.Remove();
                        }
                    }
                }
                else
                {
                    // wipe out the policy list
                    ((BaseMap)ListAP).Clear();
                }
                ((BaseMap)Matches).Clear();
			}
		}

        /// <summary>
        /// Replaces any earlier list for target with a new copy, so later changes to appPolicy do
        /// not reach the cache.
        /// </summary>
        internal virtual void Add(string target, IJList appPolicy)
        {
            lock (this)
            {
                JArrayList l = new JArrayList();
                ((BaseMap)Matches).Put(target, l);
                IJIterator it = ((IJCollection)appPolicy).Iterator();
                while (it.HasNext())
                {
                    ((BaseCollection)l).Add(it.Next());
                }
            }
        }
        
		/// <summary>
		/// Tests identity (==, not Equals), so a different object with the same target is not
		/// found; this takes no lock and is only called from methods that hold it.
		/// </summary>
		private bool ContainsValue(object obj)
		{
			// iterate over the TreeMap
			IJIterator it = ((IJCollection) ((BaseMap)ListAP).EntrySet()).Iterator();
			while (it.HasNext())
			{
				IJMap_Entry entry = (IJMap_Entry) it.Next();
				if (entry.GetValue() == obj)
				{
					return true;
				}
			}
			return false;
		}
		
		internal virtual void Add(Policy policy)
		{
			lock (this)
			{
				if (Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, policy == null?"null":((PolicyImpl) policy).Dump());
				}
				
				// The key comes from the policy's current target, so a target changed after
				// insertion yields a different key.
				string key = policy.GetTarget().GetAsString();
				bool hasTarget = ((BaseMap)ListAP).ContainsKey(key);
				bool hasValue = ContainsValue(policy);
				
				// Re-adding the very instance that Remove marked for deletion just revives it in
				// place and returns; it is not stored a second time.
				if (hasValue && policy.HasActionState(ACTION_DELETE))
				{
                    policy.SetState(ACTION_NONE, PROGRESS_CACHED);
					return ;
				}
				
				if (hasTarget)
				{
					// A different policy under the same key that is pending deletion is replaced:
					// the new one inherits its unique id and version and is marked
					// ACTION_NONE/PROGRESS_CACHED before being stored.
					Policy current = (Policy) (((BaseMap)ListAP).Get(key));
					// this policy is unchanged and it either exists in the received set of changed
					// policies or was deleted from the PC.  Either way, the original policy should be used
					// to look in the cache and therefore we need to replace that policy.
					if (current.HasActionState(ACTION_DELETE))
					{
						((BaseMap)ListAP).Remove(key);
						((PolicyImpl) policy).SetUniqueId(current.GetUniqueId());
						((PolicyImpl) policy).SetVersion(current.GetVersion());
						policy.SetState(ACTION_NONE, PROGRESS_CACHED);
						hasTarget = false;
					}
				}

				// Any other collision, either the same instance still live or a live policy under
				// the key, is rejected with ERROR_DUPLICATE_POLICY and nothing is stored.
				if (hasValue || hasTarget)
				{
					throw new PRPException(ERROR_DUPLICATE_POLICY);
				}
				
				
				// set the group name on the target..
				policy.SetGroupName(GroupName);
				((BaseMap)ListAP).Put(key, policy);
			}
		}
		
		/// <summary>
		/// Hard removal by identity: the instance is marked ACTION_DELETE/PROGRESS_DELETED and
		/// dropped from ListAP, and it is returned, or null when this exact object is absent.
		/// Matches lists keep their copies, but GetPolicies skips them because of the delete mark.
		/// </summary>
		internal virtual Policy RemoveFromCache(Policy policy)
		{
			lock (this)
			{
				if (Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, policy == null?"null":((PolicyImpl) policy).Dump());
				}
				IJIterator it = ((IJCollection) ((BaseMap)ListAP).EntrySet()).Iterator();
				while (it.HasNext())
				{
					IJMap_Entry entry = (IJMap_Entry) it.Next();
					if (entry.GetValue() == policy)
					{
                        policy.SetState(ACTION_DELETE, PROGRESS_DELETED);
						it.Remove();
						return policy;
					}
				}
				return null;
			}
		}
		
		/// <summary>
		/// Hard removal by key: whatever policy is stored for the target is marked deleted and
		/// removed, and that policy is returned, or null when no entry exists.
		/// </summary>
		internal virtual Policy RemoveFromCache(Target target)
		{
			lock (this)
			{
				if (Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, target == null?"null":target.GetAsString());
				}
				
				string key = target.GetAsString();
				bool hasTarget = ((BaseMap)ListAP).ContainsKey(key);

				if (hasTarget)
				{
                    Policy current = (Policy)(((BaseMap)ListAP).Get(key));
                    current.SetState(ACTION_DELETE, PROGRESS_DELETED);
					return (Policy) ((BaseMap)ListAP).Remove(target.GetAsString());
				}
				return null;
			}
		}
        
        /// <summary>
        /// Expects the instance to be cached already; otherwise it prints a warning and throws
        /// ERROR_MISSING_POLICY.
        /// </summary>
        internal virtual void Update(Policy policy)
        {
            lock (this)
            {
                if (Logger.IsLoggable(Level.FINEST))
                {
                    Logger.Log(Level.FINEST, policy == null ? "null" : ((PolicyImpl)policy).Dump());
                }

                string key = policy.GetTarget().GetAsString();
                bool hasTarget = ((BaseMap)ListAP).ContainsKey(key);
                bool hasValue = ContainsValue(policy);

                if (hasValue)
                {
                    // The instance is present but nothing is stored under its current key. For
                    // example, it was stored as "Svc::op::input" and its phase later changed to
                    // output, so it is removed and re-added under "Svc::op::output". The nested
                    // calls re-enter the same lock, which C# monitors allow, and the final
                    // SetState clears the ACTION_DELETE that RemoveFromCache set. When an entry
                    // exists under the key, nothing changes.
                    if (!hasTarget)
                    {
                        // once removed, it cannot be logically updated.  This is more of
                        // a sanity check be really shouldn't happen.
                        RemoveFromCache(policy);
                        Add(policy);
                        policy.SetState(ACTION_NONE, PROGRESS_CACHED);
                    }
                }
                else
                {
                    JSystem.Out.Println("!!! Policy should be in the cache!");
                    // it means that the view got corrupted or the policy is missing all together
                    throw new PRPException(ERROR_MISSING_POLICY);
                }
            }
        }

        /// <summary>
        /// Soft delete: the policy stays in ListAP but is marked ACTION_DELETE with
        /// PROGRESS_CACHED, so GetAll, GetByMatch and GetEqual hide it while ListPending still
        /// lists it. When only another object shares the key, that stored policy is marked instead;
        /// when neither exists, the call does nothing.
        /// </summary>
        internal virtual void Remove(Policy policy)
        {
            lock (this)
            {
                if (Logger.IsLoggable(Level.FINEST))
                {
                    Logger.Log(Level.FINEST, policy == null ? "null" : ((PolicyImpl)policy).Dump());
                }

                string key = policy.GetTarget().GetAsString();
                bool hasTarget = ((BaseMap)ListAP).ContainsKey(key);
                bool hasValue = ContainsValue(policy);

                // Either this exact policy is in the cache, which means that the policy
                // cannot be logically updated.  Any updates from the PTO must come together
                // with a new policy.
                if (hasValue)
                {
                    policy.SetState(ACTION_DELETE, PROGRESS_CACHED);
                }
                else
                {
                    // or there is a policy with the same key
                    if (hasTarget)
                    {
                        Policy current = (Policy)(((BaseMap)ListAP).Get(key));
                        current.SetState(ACTION_DELETE, PROGRESS_CACHED);
                    }
                }
            }
        }

        /// <summary>
        /// Key-based form of Remove(Policy): it marks the policy stored for the target, or does
        /// nothing if there is none.
        /// </summary>
        internal virtual void Remove(Target target)
        {
            lock (this)
            {
                if (Logger.IsLoggable(Level.FINEST))
                {
                    Logger.Log(Level.FINEST, target == null ? "null" : target.GetAsString());
                }

                string key = target.GetAsString();
                bool hasTarget = ((BaseMap)ListAP).ContainsKey(key);

                // this policy is in the cache, which means that the policy
                // cannot be logically updated.  Any updates from the PTO must come together
                // with a new policy.
                if (hasTarget)
                {
                    Policy current = (Policy)(((BaseMap)ListAP).Get(key));
                    current.SetState(ACTION_DELETE, PROGRESS_CACHED);
                }
            }
        }

		/// <summary>
		/// Linear scan over unique ids; policies without an id never match, and entries marked for
		/// deletion still count.
		/// </summary>
		internal virtual bool HasPolicyById(string id)
		{
			lock (this)
			{
				IJIterator it = ((BaseMap)ListAP).Values().Iterator();
				
				while (it.HasNext())
				{
					Policy p = (Policy) it.Next();
					string uid = p.GetUniqueId();
					if (uid != null && uid.Equals(id))
					{
						return true;
					}
				}
				
				return false;
			}
		}
		
		/// <summary>
		/// Unlike most methods, this reads ListAP without locking, and it reports entries pending
		/// deletion as well, whereas GetEqual hides them. At Level.ALL the whole cache is dumped
		/// first.
		/// </summary>
		internal virtual bool HasPolicy(string key)
		{
			if (Logger.IsLoggable(Level.ALL))
			{
				Logger.Log(Level.ALL, Dump());
			}
			
			bool b = ((BaseMap)ListAP).ContainsKey(key);
			if (Logger.IsLoggable(Level.FINEST))
			{
				Logger.Log(Level.FINEST, Support.ToString(key) + ": " + Support.ToString(b));
			}
			
			return b;
		}
		
		/// <summary>
		/// Builds a result from the given policies, dropping null entries and any marked
		/// ACTION_DELETE; callers must hold the lock.
		/// </summary>
		private PRPResult GetPolicies(IJCollection cc)
		{
            PRPResult result = new PRPResult();
			IJIterator it = cc.Iterator();
			while (it.HasNext())
			{
				Policy p = (Policy) it.Next();
				if (p != null && !p.HasActionState(ACTION_DELETE))
				{
					((BaseCollection) result).Add(p);
				}
			}
			return result;
		}
		
		internal virtual PRPResult GetAll()
		{
			lock (this)
			{
				return GetPolicies(((BaseMap)ListAP).Values());
			}
		}
		
		/// <summary>
		/// Returns null when no list was stored for target since the last Clear, and a possibly
		/// empty result otherwise, so callers can tell an unknown target from one with no live
		/// policies.
		/// </summary>
		internal virtual PRPResult GetByMatch(string target)
		{
			lock (this)
			{
				object match = ((BaseMap)Matches).Get(target);
				if (match != null)
					return GetPolicies((IJList) match);
				else
					return null;
			}
		}
		
		/// <summary>
		/// Exact-key lookup that treats a policy pending deletion as absent.
		/// </summary>
		internal virtual Policy GetEqual(string target)
		{
			lock (this)
			{
				Policy p = (Policy) ((BaseMap)ListAP).Get(target);
				if (p != null && p.HasActionState(ACTION_DELETE))
				{
					p = null;
				}
				return p;
			}
		}
		
		/// <summary>
		/// Collects policies with progress PROGRESS_CACHED, including those soft-deleted by Remove
		/// and those revived or replaced by Add, and returns them oldest modification stamp first.
		/// </summary>
		internal virtual IJList ListPending()
		{
            lock (this)
            {
            // return list of policies that are in the cached progress state
            JArrayList list = new JArrayList();
            IJIterator it = ((BaseMap)ListAP).Values().Iterator();
            while (it.HasNext())
            {
                Policy p = (Policy)it.Next();
                if (p.HasProgressState(PROGRESS_CACHED))
                {
                    ((BaseCollection) list).Add(p);
                }
            }
            // the policy are searched by target.  Their relevant order is the order in which they
            // arrived in thsi PEP.
            JCollections.Sort(list, new PolicyOrderComparator(this));
            return list;
            }
        }

        /// <summary>
        /// Orders PolicyImpl instances by ascending modification stamp; for example, stamps 5 and 9
        /// give 5 - 9 = -4, so the first sorts earlier. Any pair involving another type compares as
        /// -1.
        /// </summary>
        internal class PolicyOrderComparator : IComparer
        {
            public virtual int Compare(object o1, object o2)
            {
                if ((o1 is PolicyImpl) && (o2 is PolicyImpl))
                {
                    PolicyImpl p1 = (PolicyImpl)o1;
                    PolicyImpl p2 = (PolicyImpl)o2;

                    return (p1.GetModificationStamp() - p2.GetModificationStamp());
                }
                return -1;
            }
            internal PolicyOrderComparator(PRPCache _AP_this)
            {
                this._AP_this = _AP_this;
            }
            private PRPCache _AP_this;
        }
		
		/// <summary>
		/// Entries are numbered from 1 in ListAP iteration order, and every stored entry is
		/// included, deletion-marked ones as well.
		/// </summary>
		public virtual string Dump()
		{
			StringBuilder buff = new StringBuilder();
			((StringBuilder) buff).Append("\n>>> PRPCache dump -----");
			((StringBuilder) ((StringBuilder) buff).Append("\n    listAP.size() = ")).Append(((BaseMap)ListAP).Size());
			IJIterator it = ((BaseMap)ListAP).Values().Iterator();
			int i = 0;
			while (it.HasNext())
			{
				i++;
				Policy p = (Policy) it.Next();
				((StringBuilder) ((StringBuilder) ((StringBuilder) ((StringBuilder) buff).Append("\n    P")).Append(i)).Append(". ")).Append(((PolicyImpl) p).Dump());
			}
			((StringBuilder) buff).Append("\n<<< PRPCache dump -----");
			return buff.ToString();
		}
		
		/// <summary>
		/// Affects only policies stored by later Add calls; existing entries keep their group
		/// names.
		/// </summary>
		internal virtual void SetGroupName(string group)
		{
			GroupName = group;
		}

		/// <summary>
		/// Runs once before first use, so Logger is set before any instance logs.
		/// </summary>
		static PRPCache()
		{
			CLASS_NAME = PACKAGE_NAME + ".PRPCache";
			Logger = Logger.GetLogger(CLASS_NAME);
		}
	}
}
