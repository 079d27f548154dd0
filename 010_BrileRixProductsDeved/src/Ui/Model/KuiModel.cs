/*
 * Static facade between the UI and the container model. InitModel creates the container through
 * KomContainerFactory, registers a private KuiModel instance as its listener and starts the
 * metrics refresh thread. Every container event rebuilds the WebServices snapshot. Lookups read
 * that snapshot and raise the not-found exceptions when it holds no match. Callers may register
 * one listener per id, which is told whenever that id is looked up. Shutdown stops the refresh
 * thread. Discover and SetManaged lock the container object, so they never run at the same time.
 */
using System.Threading;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Module;
using Logger = BrileRix.Logging.Logger;
namespace BrileRix.Products.Deved.Ui.Model
{
	using BrileRix.Metadata;
	using BrileRix.System_Mappings;
	using BrileRix.Products.Deved.Ui.Util;
	
	public abstract class KuiModelListener_Constants
	{
		/// <summary>
		/// Only event code passed to id listeners, sent by SendIdEvent when a lookup touches their
		/// id.
		/// </summary>
		public const int EVENT_ON_ID = 1;
	}

	public class KuiModel : KomListener
	{
		private const string WS_INDENT = "  ";
		private const string OP_INDENT = "    ";
		private static KuiModel Instance;
		private static readonly string NL = JSystem.GetProperty("line.separator");
		/// <summary>
		/// Stays null until ResetFromModel runs; the getters that read it without a null check
		/// throw until then.
		/// </summary>
		private static KuiWebServiceList WebServices = null;
		/// <summary>
		/// One listener per id: Put replaces any earlier listener registered under the same id.
		/// </summary>
		private static JHashMap IdListeners = new JHashMap();
		private static RefreshMetricsCacheThread _refreshThread;

		public static void ResetFromModel(KomContainer container)
		{	
			// The new instance replaces the earlier one in the static field only; listeners added
			// to earlier containers are not removed here.
			Instance = new KuiModel();
			container.AddListener(Instance);

			//just trigger update from model
			WebServices = new KuiWebServiceList();
		}

		public static void InitModel(KomContainerInfo containerInfo)
		{
			if (DevedLogger.IsFine()) DevedLogger.GetLogger().Fine("Initalizing KuiModel");
			ResetFromModel(KomContainerFactory.Create(containerInfo));
			_refreshThread = new RefreshMetricsCacheThread();
			// Runs the refresh loop on its own thread; Shutdown stops it by calling
			// SetActive(false), which is why the reference is kept in _refreshThread.
			Thread aThread = ThreadSupport.newRunnableThread(_refreshThread);
		    aThread.Start();
		}

		public static bool Discover()
		{
			KomContainer container;
			if (DevedLogger.IsFine()) DevedLogger.GetLogger().Fine("Starting discovery on container " + BrileRix.Framework.Support.ToString(GetContainer()));
			bool result;
			// Locks the container instance returned by the factory, the same monitor SetManaged
			// takes.
			lock (container = GetContainer())
			{
				result = GetContainer().Discover();
			}
			return result;
		}

		public static void SetManaged(KomWebService webService, bool managed) 
		{
		    KomContainer container;
			lock (container = GetContainer()) 
			{
				webService.SetManaged(managed);
			}
		}

		public static void SetIdListener(string id, KuiModelListener listener)
		{
			IdListeners.Put(id, listener);
		}
		
		public static void RemoveIdListener(string id)
		{
			IdListeners.Remove(id);
		}

		public static void RemoveIdListeners()
		{
			IdListeners.Clear();
		}

		public static KomContainer GetContainer()
		{
			return KomContainerFactory.GetContainer();
		}

		public static bool IsIISContainer() 
		{
			return KomContainerFactory.IsIISContainer();
		}

		private KuiModel() {}

		/// <summary>
		/// Counts from the UI snapshot, while the overload below counts straight from the
		/// container's deployments, filtered by managed state.
		/// </summary>
		public static int GetNbWebServices()
		{
		    return WebServices.GetWebServices().Size();
		}

	    public static int GetNbWebServices(bool managed)
		{
			int nb = 0;
			IJIterator iterator = GetContainer().GetDeployments(managed).Iterator();
			while (iterator.HasNext())
			{
				KomDeployment deployment = (KomDeployment) iterator.Next();
				nb += deployment.GetNbWebServices(managed);
			}
			return nb;
		}

		/// <summary>
		/// Ignores the event code and object and rebuilds the whole snapshot, so any container
		/// change refreshes every web service and operation wrapper.
		/// </summary>
		public virtual void HandleEvent(int @event, object o)
		{
			if (DevedLogger.IsFine())
				DevedLogger.GetLogger().
					Fine("KuiModel received event [" + @event + "] for object [" + BrileRix.Framework.Support.ToString(o) + "]");
			//just trigger update from model
			WebServices = new KuiWebServiceList();
		}

		private static void SendIdEvent(string id)
		{
			if (IdListeners.ContainsKey (id))
				((KuiModelListener) IdListeners.Get (id)).HandleEvent(KuiModelListener_Constants.EVENT_ON_ID);
		}

		public static IJCollection GetWebServices()
		{
			return WebServices.GetWebServices();
		}

		public static string GetFirstWebServiceId()
		{
			return WebServices.GetFirstWebServiceId();
		}
		
		public static KuiWebService[] GetWebServicesArray()
		{
			return WebServices.ToArray();
		}

		public static KuiWebService GetWebService(string webServiceId)
		{
			// Listeners are notified before the null checks, so they receive the event even when
			// the lookup then throws.
			SendIdEvent(webServiceId);
			if (WebServices == null)
			{
				throw new KuiWebServiceNotFoundException(webServiceId, "The list of webServices in the model has not been initialized");
			}
			KuiWebService webService = WebServices.GetWebService(webServiceId);
			if (webService == null)
			{
				throw new KuiWebServiceNotFoundException(webServiceId);
			}
			return webService;
		}

		public static string GetWebServiceName(string webServiceId)
		{
			// GetWebService sends the same event again, so a listener on this id is notified twice
			// per call.
			SendIdEvent(webServiceId);
			KuiWebService webService = GetWebService(webServiceId);
			return webService.GetDisplayName();
		}

		public static string GetOperationName(string operationId)
		{
			SendIdEvent(operationId);
			KuiOperation operation = GetOperation(operationId);
			return operation.GetDisplayName();
		}

		/// <summary>
		/// Resolves the operation in the live container first to find its owning web service id,
		/// then returns the wrapper from that service's snapshot; the result is null if the
		/// snapshot predates the operation.
		/// </summary>
		public static KuiOperation GetOperation(string operationId)
		{
			SendIdEvent(operationId);
			KomOperation kOperation = GetContainer().GetOperation(operationId);
			if (kOperation == null)
			{
				throw new KuiOperationNotFoundException(operationId);
			}
			KuiWebService kuiWebService = GetWebService(kOperation.GetWebService().GetId());
			return kuiWebService.GetOperation(operationId);
		}

		public static KuiWebService GetWebServiceFromOperation(string operationId)
		{
			SendIdEvent(operationId);
			KomOperation kOperation = GetContainer().GetOperation(operationId);
			if (kOperation == null)
			{
				throw new KuiOperationNotFoundException(operationId);
			}
		    return GetWebService(kOperation.GetWebService().GetId());
		}

		public static string Dump()
		{
			// 14 sets both the 4 bit (web service lines) and the 8 bit (operation lines), so the
			// default dump lists everything.
			return Dump(14);
		}
		
		/// <summary>
		/// The container's text always comes first; the 4 and 8 bits are tested separately, so
		/// passing 8 alone lists the operations without their service lines.
		/// </summary>
		public static string Dump(int what)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(GetContainer().ToString());
			StringBuilder.append(stringBuilder, NL);
			if (WebServices != null && GetWebServices() != null)
			{
				IJIterator serviceIterator = GetWebServices().Iterator();
				while (serviceIterator.HasNext())
				{
					KuiWebService kuiWebService = (KuiWebService) serviceIterator.Next();
					if ((what & 4) != 0)
					{
						StringBuilder.append(StringBuilder.append(StringBuilder.append(stringBuilder, NL), WS_INDENT), kuiWebService.ToString());
					}
					if ((what & 8) != 0)
					{
						IJIterator operationIterator = kuiWebService.GetOperations().Iterator();
						while (operationIterator.HasNext())
						{
							KuiOperation kuiOperation = (KuiOperation) operationIterator.Next();
							StringBuilder.append(StringBuilder.append(StringBuilder.append(stringBuilder, NL), OP_INDENT), kuiOperation.ToString());
						}
					}
				}
			}
			return stringBuilder.ToString();
		}
		public static void Shutdown()
		{
			if (null != _refreshThread) _refreshThread.SetActive(false);
		}
	}
}
