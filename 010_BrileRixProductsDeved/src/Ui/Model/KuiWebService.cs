/*
 * Wraps one container web service for the UI. The constructor takes a snapshot of its operations
 * as KuiOperation wrappers, kept in a tree map keyed by operation id. Operation lookups read that
 * snapshot, while names, managed state, WSDL URL, port and metrics resolve the live KomWebService
 * by id on each call and throw KuiWebServiceNotFoundException when it is gone. Counts fall back to
 * 0 on any exception, as they do in KuiOperation. KuiModel rebuilds these wrappers whenever the
 * container signals a change.
 */
using System;
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Ui.Model
{
	using BrileRix.Metadata;
	using BrileRix.System_Mappings;
	using BrileRix.Products.Deved.Ui.Ws;
	using BrileRix.Products.Deved.Model;

	public class KuiWebService : KuiObject
	{
		private JTreeMap Operations;
		/// <summary>
		/// Built with the private parameterless constructor, so Operations and all inherited fields
		/// are null; methods that read Operations fail on this instance.
		/// </summary>
		public static readonly KuiWebService EMPTY_WEB_SERVICE = new KuiWebService();

		private KuiWebService() 
		{
		}
		internal KuiWebService(KomWebService webService) : base(webService.GetId(), WsMainPageHandler.MakeLink(webService.GetId()), WsMainPageHandler.GetOverrideStateMap(webService.GetId()))
		{
			ShortDisplayName = webService.GetDisplayName();
			Operations = new JTreeMap();
			IJIterator iterator = webService.GetOperations().Iterator();
			while (iterator.HasNext())
			{
				KuiOperation kuiOperation = new KuiOperation((KomOperation) iterator.Next());
				Operations.Put(kuiOperation.GetId(), kuiOperation);
			}
		}

		/// <summary>
		/// Adds the deployment path and the part of the service's full name before its last slash.
		/// For example, deployment "app" and full name "a/b/Svc" give "&lt;display&gt; (app/a/b)".
		/// A slash only at index 0, as in "/Svc", is ignored and gives "&lt;display&gt; (app)".
		/// </summary>
		protected internal static string GetDisplayNameWithPath(KomWebService ws)
		{
			string path = ws.GetDeployment().GetFullName();
			string fullName = ws.GetFullName();
			int slashIndex = fullName.LastIndexOf('/');
			if (slashIndex > 0)
			{
				path = path + "/" + BrileRix.Framework.Support.ToString(BrileRix.Framework.Lang.StringSupport.Substring(fullName, 0, slashIndex));
			}
			return BrileRix.Framework.Support.ToString(ws.GetDisplayName()) + " (" + BrileRix.Framework.Support.ToString(path) + ")";
		}
		
		protected internal virtual void MakeShortDisplayName()
		{
			ShortDisplayName = GetDisplayNameWithPath(GetWebService());
		}

		public virtual KomWebService GetWebService()
		{
			KomWebService service = KuiModel.GetContainer().GetWebService(GetId());
			if (service == null)
			{
				throw new KuiWebServiceNotFoundException(GetId());
			}
			return service;
		}

		public override string GetDisplayName()
		{
			return GetWebService().GetDisplayName();
		}

		public virtual bool IsManaged()
		{
			return GetWebService().IsManaged();
		}

		public virtual IJCollection GetOperations()
		{
			return (Operations.Values());
		}
		
		/// <summary>
		/// Returns null for a service without operations; otherwise returns the first key of the
		/// tree map's ordering.
		/// </summary>
		public virtual string GetFirstOperationId()
		{
			if (Operations.Size() == 0)
			{
				return (null);
			} 
			else 
			{
				return ((string) Operations.FirstKey());
			}
		}

		/// <summary>
		/// Reads the snapshot only, so an operation added after construction returns null until
		/// KuiModel rebuilds the list.
		/// </summary>
		public virtual KuiOperation GetOperation(string operationId)
		{
			return (KuiOperation) Operations.Get(operationId);
		}

		public virtual string GetWsdlUrl()
		{
			return GetWebService().GetWsdlUrl();
		}

		public virtual string GetPort()
		{
			return GetWebService().GetPort();
		}

		public virtual KomMetrics GetMetrics(int bufferId)
		{
			return GetWebService().GetMetrics(bufferId);
		}
		public virtual int GetMessageCount()
		{
			try 
			{
				return KomMetricsCacheAccessor.GetMessageCount(GetWebService());
			} 
			catch (Exception) 
			{
				return 0;
			}
		}
		public virtual int GetFaultCount()
		{
			try 
			{
				return KomMetricsCacheAccessor.GetFaultCount(GetWebService());
			} 
			catch (Exception)
			{
				return 0;
			}
		}

		public virtual int GetFaultCountNormalized()
		{
			return KuiCountNormalizer.GetFaultCountNormalized(GetFaultCount());
		}

		public virtual int GetMessageCountNormalized()
		{
			return KuiCountNormalizer.GetMessageCountNormalized(GetMessageCount());
		}
	
		public virtual int GetFaultPercentage()
		{
			int result = KuiCountNormalizer.GetFaultPercentage(GetMessageCount(), GetFaultCount());
			return result;
		}

		public virtual int GetMessagePercentage()
		{
			int result = KuiCountNormalizer.GetMessagePercentage(GetMessageCount(), GetFaultCount());
			return result;
		}
	
		/// <summary>
		/// Appends a null service if it is no longer in the container; Operations.Size() must still
		/// be readable, which the EMPTY_WEB_SERVICE instance does not meet.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			KomWebService service = null;
			try 
			{
				service = GetWebService();
			} 
			catch (KuiWebServiceNotFoundException) {}
			StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(BrileRix.Framework.Lang.StringBufferSupport.Append(StringBuilder.append(result, "KuiWebService: "), service), " nbOperations="), "" + Operations.Size()), " shortDisplayName=["), GetShortDisplayName()), "]");
			return result.ToString();
		}
	}
}
