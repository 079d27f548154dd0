using System;
using BrileRix.Framework.Util;
using BrileRix.Framework.Net;
using BrileRix.DataStore.Domains;
using BrileRix.DataStore.Broker.Query;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsm.Model;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Xmlaccess;
using BrileRix.Logging;
using BrileRix.Framework.IO;
using BrileRix.Metadata;
using JSupport = BrileRix.Framework.Support;
using BrileRix.Framework.Lang;

namespace BrileRix.Wsm.Deploy.Impl
{
	/// <summary> This class is a singleton which should provide all
	/// externally accessible method calls that are needed to deploy
	/// from the GUI or other external client of the WSM.
	/// </summary>
	public class Deployer:DeployOps
	{
		/// <summary>Supply a method to initialize what can be initialized statically (at
		/// class load time): registers the schema repository once.
		/// </summary>
		public static void  Initialize()
		{
			// Makes repeated calls do nothing. The flag is set even when the resource is missing,
			// so a failed load is not retried.
			if (SInitialized)
				return ;
			
			JInputStream db_io = BrileRix.Util.Resources.GetResourceAsStream("com/brilerix/wsm/deploy/impl/resources/" + SCHEMA_FILENAME, typeof(Deployer));
			if (db_io == null)
			{
				SLogger.Severe("Cannot open resource: com/brilerix/wsm/deploy/impl/resources/" + SCHEMA_FILENAME);
			}
			else
				Repository.AddRepository(new BrileRix.DataStore.Domains.Impl.DomainsRepository(db_io));
			
			SInitialized = true;
		}
		
		/// <returns> the singleton instance.
		/// 
		/// </returns>
		public static Deployer GetInstance()
		{
			// Returns the same instance each time; INSTANCE is created when the class is
			// initialized.
			return INSTANCE;
		}
		
		public virtual void  SetImplementation(DeployOps impl)
		{
			MImpl = impl;
		}
		
        /// <summary>
        /// SOAP body holding an empty ap:startupMessage element, sent once by Bootstrap.
        /// </summary>
        internal class StartupMesg : SOAPCreator
        {
            public StartupMesg()
            {
                SoapHeader();
                BeginElement("ap:startupMessage");
                AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
                EndElement();
                SoapTrailer();
            }
        }

		/// <summary> Bootstrap the Deployer.  The one required argument is a URL string
		/// representing the URL of the ExM server, which is expected to be running
		/// in the same process as the HTTP server.
		/// 
		/// </summary>
		/// <param name="mgmtURL">URL to the EXM system, e.g.,
		/// "http://myhost:8080/exm/brilerix/management"
		/// 
		/// </param>
		/// <throws>  DeploymentException if the URL is invalid, or the server returns a fault </throws>
		public virtual void  Bootstrap(System.String mgmtURL)
		{
			try
			{
				
				// A null URL falls back to localhost:8080, which then also triggers the localhost
				// warning below.
				MDeployURL = (mgmtURL == null)?new JUrl(JSupport.ToString("http://localhost:8080/exm/brilerix/management"))
                                              :new JUrl(mgmtURL);
				if (IsLocalHost(MDeployURL.GetHost()))
					SLogger.Warning("starting ExM with a host setting of 'localhost' -- edit web.xml and use a real host name for ExMServerURL");
			}
			catch (System.UriFormatException e)
			{
				System.Exception m_ex = new DeploymentException(e.Message);
				throw m_ex;
			}
			
			WsClient = new WebServiceClient(MDeployURL, "");
			MHttpSession = new HTTPSession();
			
			// Sends the startup message right away, so Bootstrap fails when the server cannot be
			// reached or returns a fault.
			DocumentInstance reply = WsClient.Call(MHttpSession, new Deployer.StartupMesg().ToString());
			
			SOAPFaultGrok fg = SOAPFaultGrok.CreateIfFault(reply.GetDOM());
			if (fg != null)
				throw new DeploymentException(fg.GetString());
			
			// An implementation set earlier through SetImplementation is kept; the messaged
			// implementation is only the default.
			if (MImpl == null)
				MImpl = new MessagedDeployer(this.WsClient);
		}
		
		/// <summary> Determine whether hostName is "localhost" or "127.0.0.1", the
		/// typical "no good" host settings for the ExMServerURL and ExMConnectorURL.
		/// Some problems with localhost settings appear early on, those related
		/// to connecting to the agent; others are subtler -- agent network errors.
		/// 
		/// </summary>
		/// <param name="hostName">the server of the URL provided to Deployer.
		/// </param>
		/// <returns> true if this looks like someone needed to change the value.
		/// </returns>
		private bool IsLocalHost(System.String hostName)
		{
			return StringSupport.EqualsIgnoreCase("localhost", hostName) ||
				   "127.0.0.1".Equals(hostName);
		}
		
		#region Query methods

		/// <summary> get all Action Lists from the server and load them into a list
		/// which is passed back.
		/// 
		/// </summary>
		/// <returns> the list of Action Lists.
		/// </returns>
		public virtual IJList FetchActionLists()
		{
			// Every delegating method below follows this pattern and throws DeploymentException
			// when no implementation has been set yet.
			IJList list = null;
			if (MImpl != null)
				list = MImpl.FetchActionLists();
			else
				throw new DeploymentException("no deployment implementation");
			return list;
		}
		
		/// <summary> get WSDL reader</summary>
		public virtual WSDLReader FetchWSDL(WebServiceDef wsDef)
		{
			WSDLReader kWSDLReader = null;
			if (MImpl != null)
				kWSDLReader = MImpl.FetchWSDL(wsDef);
			else
				throw new DeploymentException("no deployment implementation");
			return kWSDLReader;
		}
		#endregion

		#region Exception domain methods

		/// <summary> update the exception instance on the server</summary>
		public virtual void  UpdateException(ExcInstance exc)
		{
			if (MImpl != null)
				MImpl.UpdateException(exc);
			else
				throw new DeploymentException("no deployment implementation");
		}

		/// <summary>remove an exception instance
		/// 
		/// </summary>
		/// <param name="excId">ID of the ExcInstance that's to be removed
		/// </param>
		public virtual void  RemoveExcInstance(long excId)
		{
			if (MImpl != null)
				MImpl.RemoveExcInstance(excId);
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		
		/// <summary> remove all Exception Instances matching the specified Criterion</summary>
		public virtual void  RemoveExceptions(Criterion criterion)
		{
			if (MImpl != null)
				MImpl.RemoveExceptions(criterion);
			else
				throw new DeploymentException("no deployment implementation");
		}
		#endregion

		#region Stats methods
		/// <summary> set the persistence store on the implementation.
		/// </summary>
		/// <param name="persistence">the persistence store to use.
		/// </param>
		public virtual void  SetStore(OmPersistence persistence)
		{
			if (MImpl != null)
				MImpl.SetStore(persistence);
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		public virtual Stats FetchStats(Stats stats)
		{
			if (MImpl != null)
				return MImpl.FetchStats(stats);
			else
				throw new DeploymentException("no deployment implementation");
		}
		#endregion

		#region App deployment methods

		/// <summary> deploy the application and replace it in the model with
		/// the deployed version.
		/// 
		/// </summary>
		/// <param name="application">the application being deployed.
		/// </param>
		/// <param name="model">the deployed ExceptionManager.
		/// 
		/// </param>
		/// <returns> the ApplicationDef that's placed in the ExceptionManager
		/// 
		/// </returns>
		public virtual ApplicationDef Deploy(ApplicationDef application, ExceptionManager model)
		{
            if (MImpl != null)
            {
                ApplicationDef update = MImpl.Deploy(application, model);
                // The deployed version returned by the implementation replaces the application in
                // the model before it is returned.
                model.ReplaceApp(update);
                return update;
            }
            else throw new DeploymentException("no deployment implementation");
		}

		/// <summary> undeploy the application.
		/// 
		/// </summary>
		/// <param name="appId">the number used to identify the application to
		/// the Agent that's doing the actual data gathering.
		/// </param>
		public virtual void  Undeploy(int appId)
		{
			if (MImpl != null)
				MImpl.Undeploy(appId);
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		/// <summary> reset the application to be the same as what's deployed on
		/// the server.  This is the opposite of deploy().
		/// 
		/// </summary>
		/// <param name="idNumber">the app ID.
		/// </param>
		/// <param name="model">the ExceptionManager.
		/// 
		/// </param>
		/// <returns> ApplicationDef see if caller cares what changed.
		/// 
		/// </returns>
        public virtual ApplicationDef ResetFromDeployed(int idNumber, ExceptionManager model)
        {
            if (MImpl != null)
            {
                ApplicationDef update = MImpl.ResetFromDeployed(idNumber, model);
                model.ReplaceApp(update);
                return update;
            }
            else throw new DeploymentException("no deployment implementation");
        }
		
		public virtual IJList FetchGroupDefns(Criterion crit, ExceptionManager model)
		{
			if (MImpl != null)
				return MImpl.FetchGroupDefns(crit, model);
			else
				throw new DeploymentException("no deployment implementation");
		}

		/// <summary> re-set the ExceptionManager using all deployed App info.
		/// 
		/// </summary>
		public virtual ExceptionManager ResetAllFromDeployed()
		{
			// Returns null without throwing when there is no implementation and Bootstrap has
			// never run, because MHttpSession is still null.
			ExceptionManager exm = null;
			if (MImpl != null)
				exm = MImpl.ResetAllFromDeployed();
			else if (MHttpSession != null)
				throw new DeploymentException("no deployment implementation");

			return exm;
		}
		#endregion

		#region Agent management methods

		/// <summary> add an agent to the list of Agents to deploy to, no deployment yet
		/// 
		/// </summary>
		/// <param name="agent">the AgentInstance
		/// </param>
		public virtual IJList AddAgentToDeployed(OmAgent agent)
		{
			if (MImpl != null)
				return MImpl.AddAgentToDeployed(agent);
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		/// <summary> remove the named agent from the list.</summary>
		public virtual void  RemoveAgentFromDeployed(AgentDef agent)
		{
			if (MImpl != null)
				MImpl.RemoveAgentFromDeployed(agent);
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		/// <summary> refresh the contents of the named agent, plus updating the agent to server</summary>
		public virtual IJList RefreshAgent(System.String agentName, ExceptionManager model)
		{
			if (MImpl != null)
			{
				return MImpl.RefreshAgent(agentName, model);
			}
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		/// <summary> update all agents to match what's on the server (does include sending
		/// changes to the agents).
		/// 
		/// </summary>
		/// <param name="model">the ExceptionManager
		/// 
		/// </param>
		/// <returns> the list returned by the implementation
		/// 
		/// </returns>
		public virtual IJList RefreshAgents(ExceptionManager model)
		{
            if (MImpl != null)
            {
                return MImpl.RefreshAgents(model);
            }
            else
                throw new DeploymentException("no deployment implementation");
		}
		
		/// <summary> update the name of an agent both locally and
		/// on the agent.
		/// 
		/// </summary>
		/// <param name="oldName">the current name of the agent
		/// </param>
		/// <param name="newName">the desired new name of the agent
		/// 
		/// </param>
		public virtual void  RenameAgent(System.String oldName, System.String newName)
		{
			if (MImpl != null)
				MImpl.RenameAgent(oldName, newName);
			else
				throw new DeploymentException("no deployment implementation");
		}
		#endregion

		#region Exception methods
		
		/// <summary> query for exceptions</summary>
		public virtual IJList FetchExceptions()
		{
			// Skip 0 and result size -1 with no criterion.
			return FetchExceptions(DeployOps_Constants.QUERY_ADHOC, 0, - 1, null);
		}

        /// <summary> This method fetches the Exception Instance for a given
        /// ID from the datastore.
        /// </summary>
        /// <param name="id">The ID of the ExcInstance to fetch</param>
        /// <returns>The ExcInstance for the specified ID</returns>
		public virtual ExcInstance FetchExcInstance(long id)
		{
			if (MImpl != null)
            {
                ExcInstanceImpl impl = (ExcInstanceImpl) MImpl.FetchExcInstance(id);
                if (impl == null)
                    return null;

				// Attaches a group built from the ID only; no group data is fetched here.
				GroupInstance group = new GroupInstanceImpl(impl.GetGroupId());
				impl.SetGroupInstance(group);				
				return impl;
			}
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		public virtual GroupInstance FetchGroup(long groupId)
		{
			if (MImpl != null)
				return MImpl.FetchGroup(groupId);
			else
				throw new DeploymentException("no deployment implementation");			
		}
		
		public virtual void  RemoveGroup(long groupInstanceID)
		{
			if (MImpl != null)
				MImpl.RemoveGroup(groupInstanceID);
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		public virtual void  RemoveGroups(Criterion crit)
		{
			if (MImpl != null)
				MImpl.RemoveGroups(crit);
			else
				throw new DeploymentException("no deployment implementation");
		}

		/// <summary> Obtain a list of exceptions filtered based on a query.
		/// 
		/// </summary>
		/// <param name="queryType">SYSTEM_DEFINED or ADHOC.
		/// </param>
		/// <param name="skip">The number of elements to skip in the results.
		/// </param>
		/// <param name="resultSize">The number in the result set.
		/// </param>
		/// <param name="crit">The filtering criteria for required ADHOC queries
		/// </param>
		/// <returns> The current exception list
		/// </returns>
		public virtual IJList FetchExceptions(int queryType, int skip, int resultSize, 
											Criterion crit)
		{
			IJList exceptions = null;
			if (MImpl != null)
			{
				exceptions =  MImpl.FetchExceptions(queryType, skip, resultSize, crit);
				// Assumes the implementation returns a non-null list of ExcInstanceImpl; a null
				// list throws here.
				SetupReferencedGroups(exceptions);
			}
			else
				throw new DeploymentException("no deployment implementation");
			
			return exceptions;
		}
		
		/// <summary> Obtain a list of group instances filtered based on a query.
		/// 
		/// </summary>
		/// <param name="queryType">SYSTEM_DEFINED or ADHOC.
		/// </param>
		/// <param name="skip">The number of elements to skip in the results.
		/// </param>
		/// <param name="resultSize">The number in the result set.
		/// </param>
		/// <param name="crit">The filtering criteria for required ADHOC queries
		/// </param>
		/// <returns> The current group list</returns>
		public virtual IJList FetchGroups(int queryType, int skip, int resultSize,
										Criterion crit)
		{
			if (MImpl != null)
				return MImpl.FetchGroups(queryType, skip, resultSize, crit);
			else
				throw new DeploymentException("no deployment implementation");
		}
		
		private void  SetupReferencedGroups(IJList exceptions)
		{
			// Exceptions with the same group ID share one GroupInstanceImpl object.
			JHashMap instanceMap = new JHashMap();
			for (IJIterator i = exceptions.Iterator(); i.HasNext(); )
			{
				ExcInstanceImpl excInst = (ExcInstanceImpl) i.Next();
                JLong oGroupID = new JLong(excInst.GetGroupId());
                GroupInstance gpInstance = (GroupInstance)instanceMap.Get(oGroupID);
				if (gpInstance == null)
				{
					gpInstance = new GroupInstanceImpl(excInst.GetGroupId());
					instanceMap.Put(oGroupID, gpInstance);
				}
				excInst.SetGroupInstance(gpInstance);
			}
		}
		#endregion
		
		// The single Deployer object used for performing all
		// non-static operations.
		protected internal static readonly Deployer INSTANCE = new Deployer();

		/// <summary> flag indicating that class has been initialized (see initialize()).</summary>
		private static bool SInitialized = false;

		/// <summary> logger for this class </summary> 
		private static Logger SLogger = Logger.GetLogger(JSupport.ToString(PACKAGE_NAME) + ".Deployer");

		/// <summary> the name of the package containing the Deployment classes </summary>
		private const System.String PACKAGE_NAME = "com.brilerix.wsm.deploy.impl";
		
		/// <summary> schema document resource </summary>
		protected internal const System.String SCHEMA_FILENAME = "exm-schema.xml";
		
		/// <summary> name of the domain in the schema document </summary>
		protected internal const System.String EXM_DOMAIN = "Correlation";

		/// <summary> the URL to get messages from, probably http://host:port/exm/management?wsdl </summary>
		internal JUrl MDeployURL;
		
		/// <summary> the Deployer implementation which wraps all this level's operations</summary>
		internal DeployOps MImpl;
		
		/// <summary> WebServiceClient used for making web service calls </summary>
		internal WebServiceClient WsClient;
		
		/// <summary> HTTPSession object/handle for maintaining a session with the EXM Server</summary>
		internal HTTPSession MHttpSession;
	}
}
