/*
 * Serves policy storekeeper requests and swaps the storekeeper's configuration while the agent
 * runs. All state is static and shared by every instance: one SKDispatcher, the last configuration
 * that loaded without error, and an EntryControl gate. Notify and LocalDispatch pass through the
 * gate around each dispatch. Configure locks the gate and waits for all callers to leave before it
 * changes anything. If a new configuration fails, Configure falls back to the previous valid one.
 * On a first-time configuration it also imports the default policies.
 */
using System;
using BrileRix.Xmlaccess;
using BrileRix.Util;
using BrileRix.Util.Security;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Logging;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.DataStore;
using BrileRix.Framework.IO;
using BrileRix.Security.PRP;
using BrileRix.Security.PRP.Util;
using BrileRix.Security.PRP.Storekeeper;
using BrileRix.Security.PRP.Transport;
using System.Xml;

namespace BrileRix.Security.PRP.Storekeeper
{
	using Common = BrileRix.Security.PRP.Util.Common;
	public class PolicyStoreAction : BrileRix.AgentNS.Action
	{
		private const String PACKAGE_NAME = "com.brilerix.security.prp.storekeeper";
		private const String CLASS_LOCAL = "PolicyStoreAction";
		private const String ACTION_NAME = "PolicyStoreAction";

		private static readonly String CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;

		private static Logger logger = Logger.GetLogger(CLASS_NAME);
		/// <summary>
		/// Stays null until the first Configure call creates it. While it is null, Dispatch does
		/// nothing.
		/// </summary>
		private static SKDispatcher skDispatcher = null;
		private static EntryControl skAccess = new EntryControl();
		
		private const String FAULT_CODE = "Server.StorekeeperUnavailable";
		/// <summary>
		/// Set only after the dispatcher has initialized with it. It is cleared when restoring the
		/// old configuration also fails.
		/// </summary>
		private static SKConfig validConfig = null;


		public PolicyStoreAction() : base(ACTION_NAME)
		{
		}


		/// <summary>
		/// Passes through the gate so that a running Configure cannot swap the dispatcher in the
		/// middle of processing.
		/// </summary>
		public static void LocalDispatch(PRPRequest req)
		{
			try
			{
				skAccess.Enter();
				Dispatch(req);
			}
			finally
			{
				skAccess.Exit();
			}
		}

		public override String GetSynopsis()
		{
			return ACTION_NAME;
		}

		/// <summary>
		/// Takes no gate itself, so callers must hold it. The reply is written into req, which is
		/// dumped again after processing and read back by Notify.
		/// </summary>
		public static void Dispatch(PRPRequest req)
		{
			if (skDispatcher != null)
			{
				if (logger.IsLoggable(Level.FINER))
					logger.Log(Level.FINER, "Received request:\n" + Common.DumpRequest(req));

				skDispatcher.Process(req);

				if (logger.IsLoggable(Level.FINER))
					logger.Log(Level.FINER, "Replying request:\n" + Common.DumpRequest(req));
			}
		}

		/// <summary>
		/// Wraps a storekeeper-unavailable SOAP fault in a document. If the generated fault cannot
		/// be parsed, an InvalidOperationException carrying the fault text is thrown.
		/// </summary>
		private DocumentInstance CreateFault(String reason, String detail)
		{
			SOAPCreator fault = SOAPCreator.CreateFaultDetail(FAULT_CODE, reason, detail);
			try
			{
				return DocumentInstanceFactory.Create(fault.ToString(), false);
			}
			catch (Exception e)
			{
				InvalidOperationException e2 = new InvalidOperationException("Failed to processed internal generated fault document: " + fault.ToString());
				if (e2 == e)
				{
					throw;
				}
				else
				{
					throw e2;
				}
			}
		}

        /// <summary>
        /// Needs both values to be set. After a failed rollback the dispatcher still exists but
        /// validConfig is null, so requests are refused.
        /// </summary>
        public static bool IsPolicyStoreInitialized()
        {
            return skDispatcher != null && validConfig != null;
        }

        /// <summary>
        /// Takes the amf "request" element from the message body and dispatches it. It then wraps
        /// the processed node in an accessPolicyStore SOAP header and stores it as "response". The
        /// gate is left in the finally block on every path, including the fault path.
        /// </summary>
        public override BrileRix.AgentNS.Action.Result Notify(Context ctx)
		{
			try
			{
				skAccess.Enter();
				if (IsPolicyStoreInitialized())
				{
					logger.Log(Level.FINE, "Receiving request for the policy storekeeper");
					XmlNode body = ctx.GetMessageBody();
					XmlNode doc = Common.SearchChild(body, "request", "http://namespace.brilerix.com/amf");
					PRPRequestWrapper req = new PRPRequestWrapper(doc);

					Dispatch(req);

					String resp = Common.SOAPHeaderDecorator(PolicyStoreModule.CHANGE_POLICY_ACTION, req.GetNode(), true);
					try
					{
						ctx.Add("response", DocumentInstanceFactory.Create(resp, false));
						return Result.STOP_PHASE;
					}
					catch (Exception e)
					{
						InvalidOperationException e2 = new InvalidOperationException("Failed to processe response document");
						if (e2 == e)
						{
							throw;
						}
						else
						{
							throw e2;
						}
					}
				}
				else
				{
					String reason;
					// A missing dispatcher means this agent was never configured as a storekeeper.
					// A dispatcher without a valid config means the last configuration attempt
					// failed.
					if (skDispatcher == null)
					{
						reason = "Received a policy storekeeper request although the agent is not a policy storekeeper.";
					}
					else
					{
						reason = "Received a policy storekeeper request but the policy storekeeper doesn't have a valid configuration.";
					}
					logger.Log(Level.FINE, reason);
					ctx.Add("response", CreateFault(reason + " The request cannot be processed.", null));
					return Result.PROCESSING_FAULT;
				}

			}
			finally
			{
				skAccess.Exit();
			}
		}

		/// <summary>
		/// Returns true when the new configuration is active. On failure it reports the error to
		/// newConf and returns false, keeping or restoring the previous configuration where it can.
		/// </summary>
		internal virtual bool Configure(AgentConfig newConf, XmlElement psConfigElem, PolicyStoreModule ps)
		{			
			Exception newConfException = null;
			Exception oldConfException = null;

			// New entries are locked before waiting, so the wait can end while requests keep
			// arriving.
			skAccess.LockEntry();
			skAccess.WaitEveryoneExit();
			try
			{
				SKConfig newSkConfig = SKConfig.NewInstance(psConfigElem, ps.GetEncryptor(), ps.GetBackplane());
				
				// The old dispatcher is closed only if it was running with a valid config. On the
				// first call a new dispatcher is created instead.
				if (skDispatcher != null)
				{
					if (validConfig != null)
					{
						skDispatcher.Close();
					}
				}
				else
				{
					skDispatcher = new SKDispatcher();
				}
				skDispatcher.Initialize(newSkConfig);

				validConfig = newSkConfig;
			}
			catch (Exception ex)
			{
				newConfException = ex;
				// Rollback: the dispatcher is reinitialized with the last valid configuration, so
				// requests keep working.
				if (validConfig != null)
				{
					try
					{
						skDispatcher.Initialize(validConfig);
					}
					catch (Exception ex2)
					{
						try
						{
							skDispatcher.Close();
						}
						catch (Exception ign)
						{}
						// When both the new and the old configuration fail, the store stays
						// unusable until a later Configure succeeds.
						validConfig = null;
						oldConfException = ex2;
					}
				}
			}
			// The gate is released before logging and reporting, so requests resume while errors
			// are written.
			skAccess.ReleaseEntry();
			if (newConfException != null)
			{
				String reasonMsg = "";
				logger.Log(Level.WARNING, "Failed to configure the policy storekeeper", newConfException);
				String fault;
				// A PRPException contributes its reason string followed by its message in
				// parentheses. Other exceptions contribute only their message.
				if (newConfException is PRPException)
				{
					fault = ((PRPException) newConfException).GetStringReason() + " (" + newConfException.Message + ")";
				}
				else
				{
					fault = newConfException.Message;
				}
				if (oldConfException != null)
				{
					reasonMsg = "Failed restoring a valid configuration: " + oldConfException.Message + " - the policy storekeeper is not configured properly anymore and therefore cannot process requests anymore.";
					logger.Log(Level.WARNING, reasonMsg, oldConfException);
				}
				else
				{
					if (validConfig != null)
					{
						reasonMsg = "The policy storekeeper is still running using the most recent valid configuration.";
					}
					else
					{
						reasonMsg = "The policy storekeeper is not configured and therefore cannot process any request.";
					}
					logger.Log(Level.WARNING, reasonMsg);
				}

				newConf.ReportError(AgentConfig_Constants.WARNING, psConfigElem, newConfException, "Failed to initialize the storekeeper: {0} {1}", new Object[] {fault, reasonMsg});
				return false;
			}
			else
			{
				// Default policies are imported only for an initial configuration. A failed import
				// is only reported as a warning, and the method still returns true.
				if (validConfig.IsInitialConfiguration())
				{
					try
					{
						JInputStream defPoliciesInStream = Resources.GetServicesResourceAsStream("com.brilerix.security.defaultPolicies.xml", this.GetType());
						DBValidator.ImportPolicies(defPoliciesInStream);
						logger.Log(Level.INFO, "Imported default protection policies");
					}
					catch (Exception e)
					{
						String msg = "Failed to import the default protection policies";
						logger.Log(Level.WARNING, msg + ": " + e.Message);
						newConf.ReportError(AgentConfig_Constants.WARNING, psConfigElem, e, msg + " because of: {0}", new Object[] {e.Message});
					}
				}
				return true;
			}
		}
	}
}
