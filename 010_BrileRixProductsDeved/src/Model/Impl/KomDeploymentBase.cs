using System;
using System.Text;

using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Framework.Util.JZip;
using BrileRix.Metadata.Impl;
using BrileRix.Protocol;
using BrileRix.Util;
using BrileRix.Wsutility.Wsdl;

namespace BrileRix.Products.Deved.Model.Impl
{	
	/// <summary>
	/// Base class for the development time deployments implementation.
	/// </summary>
	[Serializable]
	public abstract class KomDeploymentBase : OmObjectImpl, KomDeployment
	{
		private string Url;
		
		private string Name;
		
		private string Path;

		private bool Active;

		private KomAgentImpl Agent;
		
		private JHashtable Services;
		
		private JHashSet UndiscoveredServices;
		
		/// <summary>
		///  Simple constructor that creates a deployment which is not active, i.e., cannot
		///  load any WSDLs. 
		/// </summary>
		/// <param name="name">Name of the deployment</param>
		/// <param name="url">Deployment URL</param>  
		/// <param name="path">Deployment path</param>
		/// <param name="isActive">Active or not</param>
		protected internal KomDeploymentBase(string name, string url, string path, bool isActive)
		{
			this.Url = url;
			// A single leading slash is dropped, so "/shop" and "shop" give the same name and id;
			// only one slash is removed.
			this.Name = name.StartsWith("/") ? name.Substring(1) : name;
			this.Path = path;
			this.Active = isActive;
			
			Agent = new KomAgentImpl(this, url);
			Services = new JHashtable();
			UndiscoveredServices = new JHashSet();
		}

		protected internal abstract bool DoSetActive(bool active);

		/// <summary>
		/// Reads wsdlUrls.config in the deployment path, one WSDL address per line; blank lines are
		/// ignored and a missing file loads nothing. Each address is loaded on its own, so one
		/// failure does not stop the rest.
		/// </summary>
		protected internal virtual void LoadCustomWSDLs(UserPasswordCredentials credentials)
		{
			JFile deploymentDir = new JFile(GetPath());
			JFile customWSDLs = new JFile(deploymentDir, "wsdlUrls.config");
			if (customWSDLs.Exists())
			{
				KomLogger.GetLogger().Info("Found custom WSDL file [" + customWSDLs + "]");
				JBufferedReader reader = new JBufferedReader(new JFileReader(customWSDLs));
				try
				{
				while (reader.Ready())
				{
					string wsdlUrl = reader.ReadLine();
					if (wsdlUrl != null)
					{
						wsdlUrl = wsdlUrl.Trim();
						if (wsdlUrl.Length > 0)
						{
							KomLogger.GetLogger().Info("Loading custom WSDL [" + wsdlUrl + "]");
							try
							{
								// Custom descriptions have no service relative URL, so the
								// services are recorded with a null one.
								PerformLoadWSDL(null, wsdlUrl, credentials);
							}
							catch(Exception e)
							{
								// The "CUSTOM-" prefix keeps the ids of custom failures apart from
								// those of discovered services.
								KomUndiscoveredWebServiceImpl undiscoveredWebService = new KomUndiscoveredWebServiceImpl(this, "CUSTOM-" + wsdlUrl, wsdlUrl);
								undiscoveredWebService.AddMessage("Error loading WSDL -- " + e.Message + " (" + e.GetType().FullName + ")");
								AddUndiscoveredWebService(undiscoveredWebService);
								KomLogger.GetLogger().Severe("Error discovering custom service from WSDL = [" + wsdlUrl + "] -- " + e.Message);
							}
						}
					}
				}
				}
				finally
				{
					reader.Close();
				}
			}
		}		
		
		/// <summary>
		/// Load up the WSDL from the deployment and discover the services/operations available
		/// </summary>
		/// <param name="svcRelUrl">The Service relative URL at its Webapp</param>
		/// <param name="svcName">The name of the Service</param>
		/// <param name="wsdlUrl">The URL to the WSDL for this service</param>
		protected internal virtual void LoadWSDL(string svcRelUrl, string svcName, string wsdlUrl, UserPasswordCredentials credentials) 
		{
			try 
			{
				PerformLoadWSDL(svcRelUrl, wsdlUrl, credentials);
			} 
			catch (Exception e) 
			{
				// With no relative URL the id is just the service name, for example "orders"
				// rather than "app/orders".
				string id = (svcRelUrl != null) ? (svcRelUrl + "/" + svcName) : svcName;
				KomUndiscoveredWebServiceImpl undiscoveredWebService = new KomUndiscoveredWebServiceImpl(this, id, wsdlUrl);
				undiscoveredWebService.AddMessage("Error loading WSDL -- " + e.Message + " (" + e.GetType().FullName + ")");
				AddUndiscoveredWebService(undiscoveredWebService);
				KomLogger.GetLogger().Severe("Error discovering service [" + undiscoveredWebService.GetId() + "], WSDL = [" + wsdlUrl + "] -- " + e.Message);                
			}
		}
		
		/// <summary>
		/// Records one web service per WSDL service, built from its first port with a SOAP binding;
		/// other ports are ignored. A WSDL with no services records nothing and is not an error.
		/// </summary>
		private void PerformLoadWSDL(string relUrl, string wsdlUrl, UserPasswordCredentials credentials) 
		{
			WSDLReader reader = DoLoad(new JUrl(wsdlUrl), credentials);
			long start = JSystem.CurrentTimeMillis();
			IJCollection services = reader.GetServices();			
			if (! services.IsEmpty()) 
			{
				IJMap schemas = null;
				// A schema failure is only a warning; services are still recorded, with the flag
				// passed on so they know no schema data is present.
				bool schemaLoadingError;
				try 
				{
					schemas = reader.GetSchemas();
					schemaLoadingError = false;
				} 
				catch (Exception e) 
				{
					schemaLoadingError = true;
					KomLogger.GetLogger().Warning(e.Message);
					KomLogger.GetLogger().Warning("Failed to load schema information from WSDL [" + wsdlUrl + "].  No schema information will be used.");
				}
				
				for (IJIterator svcs = services.Iterator(); svcs.HasNext(); ) 
				{
                    BrileRix.Wsutility.Wsdl.Service svc = (BrileRix.Wsutility.Wsdl.Service) svcs.Next();
					if (KomLogger.IsFiner()) 
					{
						KomLogger.GetLogger().Finer("Found service: " + svc.GetName());
					}              
                    for (IJIterator ports = svc.GetPorts().Iterator(); ports.HasNext();) 
					{
                        BrileRix.Wsutility.Wsdl.Port port = (BrileRix.Wsutility.Wsdl.Port) ports.Next();
						BrileRix.Wsutility.Wsdl.Binding binding = port.GetBinding();

                        if (binding.GetExtension() is BrileRix.Wsutility.Wsdl.SOAPBinding) 
                        {
                            KomLogger.GetLogger().Finest("Found SOAP binding");

							KomWebServiceImpl webService = new KomWebServiceImpl(this, relUrl, svc.GetLocalname(), port.GetName(), wsdlUrl, schemas, port, schemaLoadingError);
							IJIterator operations = binding.GetOperations().Iterator();
							while (operations.HasNext()) 
							{
								BrileRix.Wsutility.Wsdl.SOAPOperation operation = (BrileRix.Wsutility.Wsdl.SOAPOperation) operations.Next();
							    BrileRix.Wsutility.Wsdl.Operation op = operation.GetOperation();
								BrileRix.Wsutility.Wsdl.Phase inPhase = op.GetInput();
								BrileRix.Wsutility.Wsdl.Phase outPhase = op.GetOutput();
								IJCollection faults = op.GetFaults();
								IJList inParts = ExtractParts(inPhase);
								IJList outParts = ExtractParts(outPhase);
								IJMap faultParts = new JHashMap();
								for (IJIterator faultsIter = faults.Iterator(); faultsIter.HasNext();) 
								{
									BrileRix.Wsutility.Wsdl.Phase fault = (BrileRix.Wsutility.Wsdl.Phase) faultsIter.Next();
									IJList parts = ExtractParts(fault);
									// ExtractParts returns null for a missing phase, so faults
									// without parts are left out of the map.
									if (parts != null) 
									{
										faultParts.Put(fault.GetName(), parts);
									}
								}
			
								if (KomLogger.IsFinest()) 
								{
									KomLogger.GetLogger().Finest("Found operation: " + op.GetName());
								}
								webService.AddOperation(new KomOperationImpl(webService, op.GetName(), operation, inParts, outParts, faultParts, schemaLoadingError));
							}
							AddWebService(webService);
							// Stops at the first SOAP port so each service is recorded once.
							break;
                        }
                    }
					// Measured per service but from the overall start, so each log value is
					// cumulative.
					long stop = JSystem.CurrentTimeMillis();
					if (KomLogger.IsFinest()) 
					{
						KomLogger.GetLogger().Finest("WSDL processing took: " + (stop - start));
					}
                }
			}
		}
		
		private WSDLReader DoLoad(JUrl url, UserPasswordCredentials credentials) 
		{
			long start = JSystem.CurrentTimeMillis();
			
			KomContainerBase container = ((KomContainerBase) KomContainerFactory.GetContainer());
			// The cache directory is created under the driver temp directory even though the
			// reader below does not use it.
			string cacheDir = "" + container.GetContainerInfo().GetDriverContext().GetTempDir() + "/wsdl/";

			JFile tmpDir = new JFile(cacheDir);
			if (! tmpDir.Exists()) 
			{
				tmpDir.Mkdirs();
			}
			
			WSDLReader secReader = new WSDLReader();
			secReader.SetCredentials(credentials);
			secReader.Read(url);
			
			long stop = JSystem.CurrentTimeMillis();
			KomLogger.GetLogger().Finest("WSDL load (non-cached) for " + url.ToString() + " Using Credentials: " + (credentials != null) + " took: " + (stop - start));
			
			return secReader;
		}
		
		/// <summary>
		/// Null stands for an absent phase, such as the output of a one-way operation; callers must
		/// allow for it.
		/// </summary>
		private IJList ExtractParts(BrileRix.Wsutility.Wsdl.Phase phase)
		{
			if (phase == null) 
			{
				return null;
			} 
			else 
			{
				return new JLinkedList(phase.GetMessage().GetParts());
			}
		}
			
         public virtual bool CheckConfiguration()
         {
            // True only when the agent holds a configuration under the definition namespace.
            return (this.GetAgent().GetConfiguration(KomAgentImpl.DEFINITION_CONFIG_NS) != null);
         }
         
 		/// <summary>
        ///  Retrieve the full name of the deployment, containing unique identifier that 
 		///  can be used by the command line
 		/// 
 		/// </summary>
        /// <returns>Fullname of the deployment</returns>  		 
 		public override string GetFullName()
 		{
 			return Name;
 		}
 		
 		/// <summary>
 		///  Get the unique identifier for the deployment
 		/// </summary>
 		/// <returns>A unique identifier</returns>
		public override string GetId()
 		{
 			return GetFullName();
 		}
 		
        /// <summary>
        ///  Returns the number of webServices in the deployment
        /// 
        /// </summary>
        /// <returns>number of webservices in the deployment</returns>  		 
 		public virtual int GetNbWebServices()
 		{
 			return Services.Size();
 		}
 		
        /// <summary>
        ///  Returns the number of webServices with the specified managed state.
        /// </summary>
        /// <param name="managed">return services that are managed or not</param>
        /// <returns>number of webservices</returns>  		 
 		public virtual int GetNbWebServices(bool managed)
 		{
 			int result = 0;
			for (IJIterator svcs = Services.Values().Iterator(); svcs.HasNext(); ) 
			{
				KomWebService ws = (KomWebService) svcs.Next();
				if (ws.IsManaged() == managed) 
				{
					result++;
				}
			}
			return result;
 		}
 		
        /// <summary>
        ///  Return the Collection of webservices
        ///  
        /// </summary>
        /// <returns> Collection of webservices</returns>  		 		 		
 		public virtual IJCollection GetWebServices()
 		{
 			// Returns a copy, so callers may change it without altering the deployment's services.
 			return new JArrayList(Services.Values());
 		}
 		
        /// <summary>
        ///  Add a webservice to the deployment
        ///  
        /// </summary>
        /// <param name="webService">A webService object</param>
		public virtual void AddWebService(KomWebServiceImpl webService) 
		{
			string fullName = webService.GetFullName();
			// In IIS containers keys are stored lower-case so lookups are case-insensitive;
			// GetWebService must apply the same rule or lookups will miss. Two services whose
			// names differ only in case share one key, and the later one replaces the earlier.
			string id = KomContainerFactory.IsIISContainer() ? fullName.ToLower() : fullName;
			Services.Put(id, webService);
		}

 		/// <summary>
        ///  Return a Collection containing the webservices in the deployment that are managed
        ///  or not managed, depending on the parameter
        ///  
        /// </summary>
        /// <param name="managed">Get managed or non managed services</param>
        /// <returns> Collection of webservices</returns>  		 		 		
		public virtual IJCollection GetWebServices(bool managed) 
		{
			IJIterator svcs = Services.Values().Iterator();
			JArrayList result = new JArrayList();
			while (svcs.HasNext()) 
			{
				KomWebService ws = (KomWebService) svcs.Next();
				if (ws.IsManaged() == managed) 
				{
					result.Add(ws);
				}
			}
			return result;
		}
		
        /// <summary>
        ///  Return a webservice with the given name in the deployment
        ///  
        /// </summary>
        /// <param name="name">The name of the webservice</param>
		public virtual KomWebService GetWebService(string name) 
		{
			// Must match the key rule used in AddWebService.
			string id = KomContainerFactory.IsIISContainer() ? name.ToLower() : name;
			return (KomWebService) Services.Get(id);
		}

		/// <summary>
		///  Determine whether the deployment has been activated.
		/// </summary>
		public virtual bool IsActive() 
		{
			return Active;
		}
		
		/// <summary>
		/// Activates or deactivates the deployment depending on the boolean parameter
		/// </summary>
		/// <param name="activate">Whether to activate or de-activate</param>
		public virtual void SetActive(bool activate) 
		{
			try 
			{
				if (Active != activate) 
				{
					// Deactivation is refused while the agent is in use; activation always goes
					// through. A refused deactivation still falls through to raise the event
					// below.
					if (activate || !GetAgent().AgentInUse()) 
					{
						KomLogger.GetLogger().Finer("Setting active state to [" + BrileRix.Framework.Support.ToString(activate) + "] for deployment [" + GetId() + "]");
						// Active takes whatever DoSetActive reports, so a subclass may decline the
						// change by returning the old state.
						Active = DoSetActive(activate);
					} 
					else 
					{
						KomLogger.GetLogger().Finer("Ignoring de-activate for deployment [" + GetId() + "] because agent is in use");
					}
				} 
				else 
				{
					KomLogger.GetLogger().Finer("Request to set active state to [" + BrileRix.Framework.Support.ToString(activate) +"] for deployment [" + GetId() + "] ignored because the deplpyment is already in that state");
					return;
				}
			}
			catch (Exception e) 
			{
				// Wraps the failure in a KomActivationException whose message takes the inner
				// exception's text when an ExceptionWithCause carries one, so the caller sees the
				// root reason rather than the wrapper's message.
				Exception old = e;
                string text = e.Message;
                // Last caused-by
                if (e is ExceptionWithCause && ((ExceptionWithCause) e).InnerException != null) 
				{
                    text = ((ExceptionWithCause) e).InnerException.Message;
                }
                Exception _tmp = new KomActivationException("Failed to activate the deployment [" + GetFullName() + "] -- " + text);
                // The new exception was just allocated, so it can never equal the caught one; this
                // branch always throws the wrapper.
                if (_tmp == old)
                {
                    throw;              // re-throw in case it's an instanceof the new being allocated...
                }
                else
                {
                    throw _tmp;              // re-throw in case it's an instanceof the new being allocated...
                }
			}
			// Runs only after the state actually changed; an early return above skips the
			// configuration push and the event when nothing changed.
			try 
			{
				if (activate) 
				{
					// The definition configuration is pushed only on activation; deactivation just
					// raises the event.
					Agent.SendDefinitionConfiguration();
				}
				((KomContainerBase) KomContainerFactory.GetContainer()).RaiseEvent(2, this);
			} 
			catch (Exception e) 
			{
				Exception old = e;
				// A failed push must not leave the deployment looking active, so the flag is
				// cleared before the rollback and stays cleared even if DoSetActive(false) throws.
				Active = false;
				try 
				{
					DoSetActive(false);
				} 
				catch (Exception ex) 
				{
					// A rollback failure is only logged so that the original push failure is the
					// one reported to the caller.
					KomLogger.GetLogger().Warning("Failed to de-activate the deployment [" + GetFullName() + "] after failing to send the BrileRix Agent template configuration -- " + ex.Message);
				}
                string text = e.Message;
                // Last caused-by
                if (e is ExceptionWithCause && ((ExceptionWithCause) e).InnerException != null) 
				{
                    text = ((ExceptionWithCause) e).InnerException.Message;
                }
				Exception _tmp = new KomActivationException("Failed to send BrileRix Agent definition configuration in deployment [" + GetFullName() + "] -- " + text);
                if (_tmp == old) 
				{
                    throw;              // re-throw in case it's an instanceof the new being allocated...
                } 
				else 
				{
                    throw _tmp;         // re-throw in case it's an instanceof the new being allocated...
                }
			}
		}
			
		/// <summary>
		///  Unzip the contents of an Other Means Agent library (binary) file and store them in an
		///  expanded-out structure within the deployment.
		/// </summary>
		/// <param name="missingZipIsOk">If false, fail when the zip doesn't exist.</param>
		public virtual void InstallAgentRuntimeLibs(bool missingZipIsOk) 
		{
			string zipFile = "" + ((KomContainerBase) KomContainerFactory.GetContainer()).GetResourceDir() + "BrileRixAgentLibs.zip";
			JInputStream ins = ((KomContainerBase) KomContainerFactory.GetContainer()).GetContainerInfo().GetDriverContext().GetResourceAsStream(zipFile);

			if (ins == null) 
			{
				if (missingZipIsOk) 
				{
					return;
				} 
				else 
				{
					throw new KomActivationException("Cannot find the zip file containing the BrileRix Agent runtime libraries [" + zipFile + "]");
				}
			}

			int filesExtracted = 0;
			try 
			{
				JZipInputStream zin = new JZipInputStream(ins);
				JZipEntry ze;
				while((ze = zin.GetNextEntry()) != null) 
				{
					byte[] buffer = new byte[1024];
					string fileName = "" + GetPath() + "/" + ze.GetName();
					JFile fil = new JFile(fileName);
					if (ze.IsDirectory()) 
					{
						if(! fil.Exists()) 
						{
							fil.Mkdir();
						}
					} 
					else 
					{
						// An entry that already exists on disk is left untouched and not
						// overwritten, so a re-install keeps earlier files and does not count them
						// as extracted.
						if (! fil.CreateNewFile()) 
						{
							KomLogger.GetLogger().Finer("Existing file '" + fil.GetPath() + " found while inserting agent runtime - using it.");
						}
						else 
						{
							JFileOutputStream fout = new JFileOutputStream(fil);
							JBufferedOutputStream bos = new JBufferedOutputStream(fout, 1024);
							int count;
							// Reading from the zip stream stops at the end of the current entry,
							// returning -1 there, so each file gets only its own bytes.
							while ((count = zin.Read(buffer, 0, 1024)) != -1) 
							{
								bos.Write(buffer, 0, count);
							}
							bos.Flush();
							bos.Close();
							filesExtracted++;
						}
					}
				}
				zin.Close();
			} 
			catch (Exception e) 
			{
				Exception old = e;
				Exception _tmp = new KomActivationException("Error unzipping the BrileRix Agent libraries at [" + zipFile + "] -- " + e.ToString());
				if (_tmp == old) 
				{
					throw;              // re-throw in case it's an instanceof the new being allocated...
				} 
				else 
				{
					throw _tmp;              // re-throw in case it's an instanceof the new being allocated...
				}					
			}
			// Zero can also mean every file was already present, so this only warns and does not
			// fail.
			if (filesExtracted == 0) 
			{
				KomLogger.GetLogger().Warning("Error unzipping the BrileRix Agent libraries at [" + zipFile + "] -- 0 files extracted");
			}
		}

		/// <summary>
		///  Process an Other Means Agent library (binary) zip file and remove any files.
		/// </summary>
		protected internal virtual void UninstallAgentRuntimeLibs() 
		{
			string zipFile = "" + ((KomContainerBase) KomContainerFactory.GetContainer()).GetResourceDir() + "BrileRixAgentLibs.zip";
			JInputStream ins = KomContainerFactory.GetContainer().GetContainerInfo().GetDriverContext().GetResourceAsStream(zipFile);

			if (ins == null) 
			{
				throw new KomActivationException("Cannot find the zip file containing the BrileRix Agent runtime libraries [" + zipFile + "]");
			}

			int filesRemoved = 0;
			try 
			{
				JZipInputStream zin = new JZipInputStream(ins);
				JZipEntry ze;
				while((ze = zin.GetNextEntry()) != null) 
				{
					string fileName = "" + GetPath() + "/" + ze.GetName();
					JFile fil = new JFile(fileName);
					if (ze.IsDirectory()) 
					{
						// don't handle this case, without special checking, we could remove a number of
						// directories containing files we are not responsible for removing.
					} 
					else 
					{
						// remove the file if it exists.
						if(fil.Exists()) 
						{
							bool remSuccess = fil.Delete();
							if (! remSuccess) 
							{
								// A file that cannot be deleted is logged and skipped; the removal
								// goes on with the remaining entries.
								KomLogger.GetLogger().Finer("Unable to delete '" + fil.GetAbsolutePath() + " while removing agent runtime - is file in use?");
							} 
							else 
							{
								filesRemoved++;
							}
						}
					}
				}
				zin.Close();
			} 
			catch (Exception e) 
			{
				Exception old = e;
				Exception _tmp = new KomActivationException("Error removing the BrileRix Agent libraries at [" + zipFile + "] -- " + e.ToString());
				if (_tmp == old) 
				{
					throw;              // re-throw in case it's an instanceof the new being allocated...
				} 
				else 
				{
					throw _tmp;              // re-throw in case it's an instanceof the new being allocated...
				}					
			}
			// Unlike install, removing nothing is an error, which also fires when every listed
			// file was already absent or could not be deleted.
			if (filesRemoved == 0) 
			{
				throw new KomActivationException("Error removing the BrileRix Agent libraries at [" + zipFile + "] -- Empty ZIP archive");
			}
		}

		/// <summary>
		/// Retrieve a String representation of the deployment
		/// @returns <String> that represents the deployment
		/// </summary>
		public override string ToString()
		{
            StringBuilder buffer = new StringBuilder();
			buffer.Append("Deployment {")
		   .Append("name=[").Append(Name).Append("] ").Append("url=[")
		   .Append(Url).Append("] ").Append("path=[").Append(Path).Append("] ").Append("active=").Append(StringSupport.ValueOf(Active)).Append("}");
			return buffer.ToString();
		}

		public virtual KomAgentImpl GetAgent()
		{
			return this.Agent;
		}

		public virtual void SetAgent(KomAgentImpl a)
		{
			this.Agent = a;
		}

		protected internal virtual string GetPath()
		{
			return Path;
		}

		protected internal virtual string GetUrl()
		{
			return Url;
		}

		/// <summary>
		/// Sets the flag directly, skipping DoSetActive, the agent check, the configuration push
		/// and the event.
		/// </summary>
		public virtual void SetActiveState(bool a)
		{
			this.Active = a;
		}

		public virtual IJCollection GetUndiscoverableWebServices()
		{
			// A copy; adding to it does not record an undiscovered service.
			return new JHashSet(UndiscoveredServices);
		}
		
		protected internal virtual void AddUndiscoveredWebService(KomUndiscoveredWebService kuws)
		{
			UndiscoveredServices.Add(kuws);
		}
	}
}
