/*
 * Manages policy groups through a PRPBroker, sending each request as a numeric operation code with
 * a string argument and reading back a PRPStatus. Read and write accessors are cached per group
 * name in RAccess and WAccess, so repeated requests for a group return the same PRPAccessorImpl.
 * RenameGroup and RemoveGroup keep those caches in step with the broker after a successful call. A
 * null group means the broker's active group, fetched again on every such call. Login and logout
 * reach the broker only for managers built with a URL.
 */
using System.Xml.XPath;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Security.PRP.Util;
using BrileRix.Security.PRP.Storekeeper;
using BrileRix.Logging;

namespace BrileRix.Security.PRP.Impl
{
    public class AccessManagerImpl : AccessManager
    {
        private const string PACKAGE_NAME = "com.brilerix.security.prp.impl";
        private static readonly string CLASS_NAME = PACKAGE_NAME + ".AccessManagerImpl";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        private string Url;
        /// <summary>
        /// Zero until SetLeaseValue is called; used as the lease for write accessors requested
        /// without a time.
        /// </summary>
        private int LeaseTime;
        private PRPBroker Dispatcher;
        internal JHashMap RAccess = new JHashMap();
        internal JHashMap WAccess = new JHashMap();

        public AccessManagerImpl()
        {
            Url = null;
            Dispatcher = new PRPBroker();
        }

        public AccessManagerImpl(string url, Login login)
        {
            Url = url;
            Dispatcher = new PRPBroker(url, login);
        }

        public virtual PRPAccessor GetWriteAccessor()
        {
            return GetWriteAccessor(null, LeaseTime);
        }

        public virtual PRPAccessor GetWriteAccessor(string group)
        {
            return GetWriteAccessor(group, LeaseTime);
        }

        public virtual PRPAccessor GetWriteAccessor(int time)
        {
            return GetWriteAccessor(null, time);
        }

        /// <summary>
        /// The lease takes effect only when the group's accessor is first made; later calls for a
        /// cached group return it unchanged, whatever time they pass.
        /// </summary>
        public virtual PRPAccessor GetWriteAccessor(string group, int time)
        {
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, Support.ToString(group) + " " + time);
            }
            if (group == null)
            {
                group = GetActiveGroup();
            }
            else
            {
                // A named group is checked with the broker first. A non-OK status becomes a
                // PRPException flagged ACCESS_GROUP_FAILED, carrying the SOAP fault when there is
                // one; the active group skips this check.
                PRPStatus status = CheckGroup(group);
                if (status.GetStatus() != PRPStatus_Constants.OK)
                {
                    PRPException exception = new PRPException(status.GetErrorInfo(), PRPException.ACCESS_GROUP_FAILED);
                    if (status.IsSOAPFault())
                    {
                        exception.SetFault(status);
                    }
                    throw exception;
                }
            }
            if (!WAccess.ContainsKey(group))
            {
                WAccess.Put(group, new PRPAccessorImpl(this, group, time, Dispatcher, new PRPCache()));
            }
            return (PRPAccessor)WAccess.Get(group);
        }

        public virtual PRPAccessor GetReadAccessor()
        {
            return GetReadAccessor(null);
        }

        /// <summary>
        /// Unlike the write path, a named group is not checked with the broker before a read
        /// accessor is cached for it.
        /// </summary>
        public virtual PRPAccessor GetReadAccessor(string group)
        {
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, group);
            }
            if (group == null)
            {
                group = GetActiveGroup();
            }
            if (!RAccess.ContainsKey(group))
            {
                RAccess.Put(group, new PRPAccessorImpl(this, group, Dispatcher, new PRPCache()));
            }
            return (PRPAccessor)RAccess.Get(group);
        }

        public virtual void SetLeaseValue(int time)
        {
            LeaseTime = time;
        }

        public virtual PRPStatus RenameGroup(string oldGroup, string newGroup)
        {
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, Support.ToString(oldGroup) + " " + Support.ToString(newGroup));
            }
            // Sends both names as one argument joined by a colon, so renaming a to b sends a:b;
            // the caches change only after an OK status.
            PRPStatus status = Dispatcher.Dispatch(13, Support.ToString(oldGroup) + ":" + Support.ToString(newGroup), null);
            if (status.GetStatus() == PRPStatus_Constants.OK)
            {
                PRPAccessor reader = (PRPAccessor)RAccess.Get(oldGroup);
                PRPAccessor writer = (PRPAccessor)WAccess.Get(oldGroup);
                if (reader != null)
                {
                    ((PRPAccessorImpl)reader).RenameGroup(newGroup);
                    RAccess.Remove(oldGroup);
                    RAccess.Put(newGroup, reader);
                }
                if (writer != null)
                {
                    // The writer's rename and its move to the new key happen while holding the
                    // writer's lock, so other code locking that accessor sees both steps done
                    // together.
                    lock (writer)
                    {
                        ((PRPAccessorImpl)writer).RenameGroup(newGroup);
                        WAccess.Remove(oldGroup);
                        WAccess.Put(newGroup, writer);
                    }
                }
            }
            return status;
        }

        public virtual PRPStatus CopyGroup(string group, string newGroup)
        {
            // Not supported here; every call throws.
            throw new System.NotSupportedException();
        }

        public virtual PRPStatus MergeGroup(string group, string merge, bool @override)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Cached accessors for the removed group leave both maps once the broker reports success.
        /// </summary>
        public virtual PRPStatus RemoveGroup(string group)
        {
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, group);
            }
            // A non-OK status leaves both caches as they were and is handed back to the caller.
            PRPStatus status = Dispatcher.Dispatch(14, group, null);
            if (status.GetStatus() == PRPStatus_Constants.OK)
            {
                RAccess.Remove(group);
                WAccess.Remove(group);
            }
            return status;
        }

        public virtual PRPStatus SetActiveGroup(string group)
        {
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, group);
            }
            return Dispatcher.Dispatch(9, group, null);
        }

        public virtual string GetActiveGroup()
        {
            // The reply is cast to PRPResult and its first item read as the group name; a non-OK
            // reply becomes a PRPException, with the SOAP fault attached when present, instead of
            // returning a value.
            PRPResult result = (PRPResult)Dispatcher.Dispatch(10, null, null);
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, result.GetStatus() == PRPStatus_Constants.OK ? (string)result.Get(0) : result.GetErrorInfo());
            }
            if (result.GetStatus() != PRPStatus_Constants.OK)
            {
                PRPException exception = new PRPException(result.GetErrorInfo());
                if (result.IsSOAPFault())
                {
                    exception.SetFault(result);
                }
                throw exception;
            }
            return (string)result.Get(0);
        }

        public virtual PRPStatus CreateGroup(string group)
        {
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, group);
            }
            return Dispatcher.Dispatch(12, group, null);
        }

        public virtual PRPStatus CheckGroup(string group)
        {
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, group);
            }
            return Dispatcher.Dispatch(11, group, null);
        }

        public virtual PRPResult ListGroups()
        {
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, "");
            }
            // Goes to the broker as code 7 with no argument; the reply is cast to PRPResult so the
            // caller can read the groups from it.
            return (PRPResult)Dispatcher.Dispatch(7, null, null);
        }

        public virtual void StartStoreKeeper(object config)
        {
            // The config must be an SKConfig; anything else fails the cast.
            Dispatcher.StartStoreKeeper((SKConfig)config);
        }

        public virtual void StopStoreKeeper()
        {
            Dispatcher.StopStoreKeeper();
        }

        public virtual void Login()
        {
            Login(null);
        }

        public virtual void Login(Login login)
        {
            // A manager made with the parameterless constructor has no URL, so login and logout do
            // nothing for it.
            if (Url != null)
            {
                Dispatcher.Login(login);
            }
        }

        public virtual void Logout()
        {
            if (Url != null)
            {
                Dispatcher.Logout();
            }
        }
    }
}
