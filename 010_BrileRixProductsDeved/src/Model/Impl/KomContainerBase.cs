/*
 * Holds a container's deployments keyed by full name and runs discovery over them. Discover calls
 * PerformDiscover, which empties the deployment tables and asks the subclass's DoDiscover to
 * refill them through AddDeployment. It then checks each active deployment's configuration and
 * deactivates those that fail. Registered listeners get event 0 after a successful discovery. When
 * KomContainerFactory reports an IIS container, names are lowercased on add, remove and lookup, so
 * case does not matter. Lookups walk from deployment to service to operation, and Dump renders the
 * same tree as indented text.
 */
using System;


using System.Text;



using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using BrileRix.Protocol;

using BrileRix.Xmlaccess;
namespace BrileRix.Products.Deved.Model.Impl
{
	#region Enums
    /// <summary>
    /// These are bit flags combined with | and tested by Dump with &amp;; ALL sets the three bits
    /// 2, 4 and 8.
    /// </summary>
    public enum WhatToDump
    {
        ALL = 14,
        NOTHING = 0,
        DEPLOYMENTS = 2,
        SERVICES = 4,
        OPERATIONS = 8
    }
    #endregion
	
	[Serializable()]
	public abstract class KomContainerBase : OmObjectImpl, KomContainer
	{
		#region Constants
		private const String WS_INDENT = "  ";
		private const String OP_INDENT = "    ";
		#endregion

		#region Instance Fields
		private String Id;
		/// <summary>
		/// Maps the full deployment name, lowercased under IIS, to its KomDeployment;
		/// ResetDeployments replaces it with a new empty table.
		/// </summary>
		private JHashtable Deployments;
		private JHashSet UndiscoveredDeployments;
		
        /// <summary>
        /// Name of config file to inject to WLP.
        /// </summary>
        public String ConfigFileName = "BrileRixDefConfig.xml";
		/// <summary>
		/// InitAfterDeserialize replaces this with an empty list, dropping earlier registrations.
		/// </summary>
		private IJList Listeners;
		/// <summary>
		/// The one-argument constructor leaves this null until InitAfterDeserialize sets it, and
		/// GetAgentConfig dereferences it.
		/// </summary>
		private KomContainerInfo ContainerInfo;
		private static readonly String NL = JSystem.GetProperty("line.separator");
		#endregion

		#region Constructor
        protected internal KomContainerBase(String id, KomContainerInfo containerInfo)
			:base()
		{
			this.Id = id;
			this.ContainerInfo = containerInfo;
			this.Init();
		}
		protected internal KomContainerBase(String id)
			:base()
		{
			this.Id = id;
			this.Init();
		}
		private void Init()
		{
			Listeners = new JArrayList();
			ResetDeployments();

		}
		#endregion

		#region Abstract Methods
		public abstract bool IsDiscoverable();
		#endregion
		
		#region Protected methods
		protected internal virtual void SetId(String id)
		{
			this.Id = id;
		}
		#endregion
		
		#region Methods overridden from super class
		/// <summary>
		/// Container id is same as container name
		/// </summary>
		/// <returns></returns>
		public override String GetId()
		{
			return this.Id;
		}
		public override String GetFullName()
		{
			return GetId();
		}
		#endregion Methods overridden from super class
		
		#region Methods implemented from KomContainer
		public virtual KomContainerInfo GetContainerInfo()
		{
			return this.ContainerInfo;
		}
		#endregion Methods implemented from KomContainer

		/// <summary>
		/// Listeners run in the order they were added; an exception from one stops the rest and
		/// reaches the caller.
		/// </summary>
		internal virtual void RaiseEvent(int evt, OmObject obj)
		{
			IJIterator iter = Listeners.Iterator();
			while(iter.HasNext())
			{
				KomListener listener = (KomListener)iter.Next();
				listener.HandleEvent(evt, obj);
			}
		}

        private bool PerformDiscover()
	    {
            // Clearing first means DoDiscover always starts from empty tables.
            this.ResetDeployments();
            bool discovered = this.DoDiscover();

            if (discovered)
            {
                //loop through the active deployments, and check their configurations
                for (IJIterator iter = GetDeployments().Iterator(); iter.HasNext(); )
                {
                    // Every deployment must derive from KomDeploymentBase, or this cast throws
                    // InvalidCastException.
                    var deployment = (KomDeploymentBase)iter.Next();
                    if (deployment.IsActive())
                    {
                        bool valid = false;
                        try
                        {
                            // Any exception from the check counts as an invalid configuration
                            // rather than a discovery failure.
                            valid = deployment.CheckConfiguration();
                        }
                        catch (Exception e)
                        {
                            KomLogger.GetLogger().Warning("Error checking if '" + deployment.GetFullName()+
                                                          "' configuration was valid: " + e);
                            valid = false;
                        }

                        if (!valid)
                        {
                            //if not valid, print a warning, deactivate the deployment, and
                            //ignore it
                            KomLogger.GetLogger()
                                .Warning("Invalid configuration found for deployment '" + deployment.GetFullName() +
                                         "'.  Deactivating deployment");
                            try
                            {
                                // Only KomActivationException is caught here; any other exception
                                // from SetActive ends the discovery.
                                deployment.SetActive(false);
                            }
                            catch (KomActivationException)
                            {
                                KomLogger.GetLogger().Warning(
                                                              "Error attempting to deactivate '" + deployment.GetFullName());
                            }
                        }
                    }
                }
            }

            // Deactivated deployments stay in the table and do not change the result, which is
            // DoDiscover's own return value.
            return discovered;
        }

		/// <summary>
		/// Discover the container config
		/// </summary>
		/// <returns></returns>
		public bool Discover()
		{
			if(PerformDiscover())
			{
				// Listeners are notified only after a successful discovery; a false result
				// notifies no one.
				this.RaiseEvent(0, this);
				return true;
			}
			return false;
		}

		protected internal abstract String GetResourceDir();
		protected internal abstract bool DoDiscover();

		protected internal virtual void ResetDeployments()
		{
			this.Deployments = new JHashtable();
			this.UndiscoveredDeployments = new JHashSet();
		}

		public virtual KomDeployment GetDeployment(String name)
		{
			// For .Net containers, normalize the deployment name to lower case for lookup purposes.
			String normalizedName = KomContainerFactory.IsIISContainer() ? name.ToLower() : name;
			// Example: under IIS, a deployment added as "MyApp" is stored as "myapp", so
			// GetDeployment("MYAPP") finds it; a null name throws on ToLower there.
			return (KomDeployment)this.Deployments.Get(normalizedName);
		}
		/// <summary>
		/// Fetch deployments based on the active state
		/// </summary>
		/// <param name="active">if true specifies active deployments, if false specifies inactive deployments</param>
		/// <returns></returns>
		public virtual IJCollection GetDeployments(bool active)
		{
			IJIterator iter = this.Deployments.Values().Iterator();
			JArrayList col = new JArrayList();
			while(iter.HasNext())
			{
				KomDeployment deployment = (KomDeployment)iter.Next();
				// Keeps deployments whose IsActive equals the argument, in the table's iteration
				// order.
				if(deployment.IsActive() == active)
				{
					col.Add(deployment);
				}
			}
			return col;
		}

		public virtual IJCollection GetDeployments()
		{
			return new JArrayList(Deployments.Values());
		}
		/// <summary>
		/// id is of the form container::deploymentName/WebService
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public virtual KomWebService GetWebService(String id)
		{
			KomWebService ws = null;
			// KomUtils splits the id into service and deployment parts; if either the deployment
			// or the service is not found, the method returns null.
			String serviceName = KomUtils.GetServiceName(id);
			String deploymentName = KomUtils.GetDeploymentName(id);
			KomDeployment dep = GetDeployment(deploymentName);
			if(dep != null && ((ws = dep.GetWebService(serviceName)) != null))
			{
				return ws;
			}
			return null;
		}

		/// <summary>
		/// Get the operation from a container. operationId has the format
		/// containerId::deploymentName/ServiceId/OpId
		/// </summary>
		/// <param name="operationId"></param>
		/// <returns></returns>
		public virtual KomOperation GetOperation(String operationId)
		{
			OmOperation op = null;
			String serviceId = KomUtils.GetServiceId(operationId);
			String operation = KomUtils.GetOperationName(operationId);
			KomWebService svc = GetWebService(serviceId);
			// Under IIS only the operation part is lowercased here; GetDeployment lowercases the
			// deployment part, and the service name goes to GetWebService unchanged.
			String lookupName = operation;
			// For .Net containers, normalize the operation name to lower case for lookup purposes.
			if (KomContainerFactory.IsIISContainer())
				lookupName = lookupName.ToLower();
			// A missing service or operation yields null, and a found OmOperation must also be a
			// KomOperation for the cast.
			if(svc != null && (op = svc.GetOperation(lookupName)) != null)
			{
				return (KomOperation)op;
			}
			return null;
		}

		protected internal virtual void AddDeployment(KomDeployment deployment)
		{
			String fullName = deployment.GetFullName();
			// For .Net containers, normalize the deployment name to lower case for lookup purposes.
			String normalizedName = KomContainerFactory.IsIISContainer() ? fullName.ToLower() : fullName;
			// Put replaces an entry with the same key, so under IIS two deployments whose names
			// differ only in case keep only the later one.
			Deployments.Put(normalizedName, deployment);
		}

		protected internal virtual void RemoveDeployment(KomDeployment deployment)
		{
			String fullName = deployment.GetFullName();
			// For .Net containers, normalize the deployment name to lower case for lookup purposes.
			String normalizedName = KomContainerFactory.IsIISContainer() ? fullName.ToLower() : fullName;
			Deployments.Remove(normalizedName);
		}
		public virtual void AddListener(KomListener listener)
		{
			// A listener already registered is not added again, so it receives each event once.
			if(!Listeners.Contains(listener))
			{
				Listeners.Add(listener);
			}
		}
		public virtual void RemoveListener(KomListener listener)
		{
			Listeners.Remove(listener);
		}

		/// <summary>
		/// Dump all deployments, web services and operations
		/// </summary>
		/// <returns></returns>
		public virtual String Dump()
		{
			return Dump((int)WhatToDump.ALL);
		}
		/// <summary>
		/// ALL is WhatToDump.DEPLOYMENTS + WhatToDump.SERVICES + WhatToDump.OPERATIONS
		/// </summary>
		/// <returns></returns>
		public virtual String Dump(int what)
		{
			StringBuilder buf = new StringBuilder();
			IJIterator deployments = GetDeployments().Iterator();
			while(deployments.HasNext())
			{
				KomDeployment dep = (KomDeployment)deployments.Next();
				// Example: what = 8 skips deployment and service lines and prints only operations
				// indented four spaces, while what = 6 prints deployments and services.
				if((what & (int)WhatToDump.DEPLOYMENTS) != 0)
				{
					// Every entry starts with the line separator, so non-empty output begins with
					// one.
					buf.Append(NL).Append(dep.ToString());
				}
				// Services are walked when either the service or the operation bit is set, because
				// operations are reached through their services.
				if((what & ((int)WhatToDump.SERVICES + (int)WhatToDump.OPERATIONS)) != 0)
				{
					for(IJIterator wsIter = dep.GetWebServices().Iterator(); wsIter.HasNext(); )
					{
						KomWebService ws = (KomWebService)wsIter.Next();
						if((what & (int)WhatToDump.SERVICES) != 0)
						{
							buf.Append( NL ).Append(WS_INDENT).Append(ws.ToString());
						}
						if((what & (int)WhatToDump.OPERATIONS) != 0)
						{
							for(IJIterator opIter = ws.GetOperations().Iterator(); opIter.HasNext() ; )
							{
								KomOperation op = (KomOperation)opIter.Next();
								buf.Append(NL).Append(OP_INDENT).Append(op.ToString());
							}
						}
					}
				}
			}
			return buf.ToString();
		}
        protected internal virtual JInputStream GetAgentConfig()
        {
            // The resource dir must end with a separator because it is joined directly to the file
            // name, e.g. "/resources/" + "BrileRixDefConfig.xml".
            String cfgFile = GetResourceDir() + ConfigFileName;
            KomLogger.GetLogger().Finer("Activating agent using the template config in [" + cfgFile + "]");
            // ContainerInfo must have been set by the two-argument constructor or
            // InitAfterDeserialize, or this line throws.
            JInputStream configInput = ContainerInfo.GetDriverContext().GetResourceAsStream(cfgFile);
            
            // A missing resource is reported as an activation failure that names the path tried.
            if(configInput == null)
            {
                throw new KomActivationException("Cannot find the BrileRix Agent template config file [" + cfgFile + "]");
            }
            return configInput;
        }


        /// <summary>
        /// Call this after deserialization and before raising events or reading the agent config.
        /// </summary>
        public virtual void InitAfterDeserialize(KomContainerInfo containerInfo)
		{
			Listeners = new JArrayList();
			this.ContainerInfo = containerInfo;
		}

		public virtual IJCollection GetUndiscoverableDeployments()
		{
			return new JHashSet(UndiscoveredDeployments);
		}

		protected internal virtual void AddUndiscoveredDeployment(KomUndiscoveredDeployment kud)
		{
			// Entries last until the next ResetDeployments, which runs at the start of every
			// discovery.
			UndiscoveredDeployments.Add(kud);
		}

        #region ABL Methods
        /// <summary>
        /// Does nothing here; CassiniContainer overrides it to record a deployment for its next
        /// discovery.
        /// </summary>
        public virtual void SetDeployment(String name, String url, String path)
        {
            
        }
        #endregion ABL Methods
	}
}
