/*
 * Hands out AccessManager instances: one lazily built default manager, plus one cached manager per
 * server URL. Both kinds are built through an AccessManagerInstantiator, and this class is also
 * the stock instantiator, creating AccessManagerImpl objects. URL lookups and store keeper calls
 * lock on the factory's Type, so concurrent callers asking for the same URL get one shared
 * manager.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Security.PRP.Impl;
using BrileRix.Security.PRP.Storekeeper;

namespace BrileRix.Security.PRP
{
    public class AccessManagerFactory : AccessManagerInstantiator
    {
        private static AccessManagerInstantiator DefaultInstantiator = new AccessManagerFactory();
        private static AccessManager DefaultAM = null;
        private static JHashMap AmMap = new JHashMap();

        public AccessManagerFactory()
        {
        }

        /// <summary>
        /// Dropping the cached default makes the next default request build a fresh one through the
        /// new instantiator; managers already cached per URL are kept.
        /// </summary>
        public static void SetDefaultInstantiator(AccessManagerInstantiator instantiator)
        {
            DefaultInstantiator = instantiator;
            DefaultAM = null;
        }

        private static AccessManager GetDefaultAM()
        {
            if (DefaultAM == null)
            {
                DefaultAM = DefaultInstantiator.NewInstance();
            }
            return DefaultAM;
        }

        public static AccessManager GetAccessManager()
        {
            return GetDefaultAM();
        }

        /// <summary>
        /// Never cached: each call yields a new manager.
        /// </summary>
        public static AccessManager GetAccessManager(AccessManagerInstantiator instantiator)
        {
            return instantiator.NewInstance();
        }

        public static AccessManager GetAccessManager(string url, Login login)
        {
            lock (typeof(AccessManagerFactory))
            {
                return GetAccessManager(url, login, DefaultInstantiator);
            }
        }

        public static AccessManager GetAccessManager(string url, Login login, AccessManagerInstantiator instantiator)
        {
            lock (typeof(AccessManagerFactory))
            {
                // A null or empty URL means the default manager; the login and instantiator are
                // then ignored.
                if (url == null || url.Equals(""))
                {
                    return GetDefaultAM();
                }
                AccessManager manager = (AccessManager)AmMap.Get(url);
                // The instantiator only matters the first time a URL is seen; on later calls the
                // cached manager is logged in again with the given login, which is null when
                // reached through the single-argument overload.
                if (manager == null)
                {
                    manager = instantiator.NewInstance(url, login);
                    AmMap.Put(url, manager);
                }
                else
                {
                    manager.Login(login);
                }
                return manager;
            }
        }

        public static AccessManager GetAccessManager(string url)
        {
            lock (typeof(AccessManagerFactory))
            {
                return GetAccessManager(url, (Login)null);
            }
        }

        public static void StartLocalStoreKeeper(SKConfig config)
        {
            lock (typeof(AccessManagerFactory))
            {
                GetDefaultAM().StartStoreKeeper(config);
            }
        }

        public static void StopLocalStoreKeeper()
        {
            lock (typeof(AccessManagerFactory))
            {
                GetDefaultAM().StopStoreKeeper();
            }
        }

        public virtual AccessManager NewInstance()
        {
            return new AccessManagerImpl();
        }

        public virtual AccessManager NewInstance(string url, Login login)
        {
            return new AccessManagerImpl(url, login);
        }
    }
}
