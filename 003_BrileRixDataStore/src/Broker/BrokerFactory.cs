/*
 * Creates a broker for a named domain. It first looks up the domain's definitions in the
 * repositories registered through AddRepository, then falls back to the global repository lookup,
 * and picks the broker class from the runtime type of the channel config. Registration and
 * creation share the static list _domainRepositories, so a repository must be added before
 * NewInstance runs in order to be searched first.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.DataStore.Util;
using BrileRix.DataStore.Domains;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Broker.DBMS;
using BrileRix.DataStore.Broker.XML;
using BrileRix.DataStore.Store.DBMS;
using BrileRix.DataStore.Store.XML;
namespace BrileRix.DataStore.Broker{
	using Support = BrileRix.Framework.Support;
	using Repository = BrileRix.DataStore.Domains.Repository;
public class BrokerFactory
{
   private static readonly String CLASS_NAME = "com.brilerix.datastore.broker" +".BrokerFactory";
   private static readonly BrileRix.Util.Text.TextManager TxtMgr = Package.Errors;
   private static readonly BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
   /// <summary>
   /// Static list shared by every caller of the factory; AddRepository recreates it if it has been
   /// set to null.
   /// </summary>
   private static JArrayList _domainRepositories = new JArrayList();
   public static void AddRepository(Repository repository)
   {
      if (_domainRepositories == null)
      {
         _domainRepositories = new JArrayList();
      }
      _domainRepositories.Add(repository);
   }

	public static Broker NewInstance(String domain, StoreChannelConfig channelConfig)
   {
      // Locally registered repositories take precedence; the global lookup runs only when none of
      // them defines the domain.
      IJList domainDefinitions = Repository.FindDefinitions(domain,_domainRepositories);
      if (domainDefinitions.Size() == 0)
      {
         domainDefinitions = Repository.FindDefinitions(domain);
      }
      if (domainDefinitions.Size() == 0)
      {
         // The error text carries dumps of both the local and the global repositories, so the log
         // shows where the domain was looked for.
         String d_msg =  Repository.Dump(_domainRepositories);
         d_msg = d_msg + Support.ToString( Repository.Dump(Repository.GetRepositories()));
			   String msg = TxtMgr.GetText("no-domain-definitions-err", new Object[] {domain, d_msg});
         TraceHelper.Error(Logger, msg);
         throw new DomainBrokerException(msg);
      }
      // Dispatch is by the config's subtype, with DBMSChannelConfig tested first; any other config
      // type ends in no-store-type-broker-err.
      if (channelConfig is DBMSChannelConfig)
      {
         return new DBMSBroker(domainDefinitions, channelConfig);
      }
      else if (channelConfig is XMLChannelConfig)
      {
         return new XMLBroker(domainDefinitions, channelConfig);
      }
      else {
         String msg = TxtMgr.GetText("no-store-type-broker-err", channelConfig.GetType().FullName);
         TraceHelper.Error(Logger, msg);
         throw new DomainBrokerException(msg);
      }
   }
	
}
}
