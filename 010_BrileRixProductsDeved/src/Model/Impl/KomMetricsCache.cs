/*
 * Keeps message and fault counts for web services and their operations in one static map, keyed by
 * deployment id, service name and, for operations, operation name. The public count methods first
 * look up an entry. On a miss they ask the deployment's agent for minute-bucket metrics and then
 * look again, so the second lookup finds something only if that agent call stored an entry, for
 * example through Add. Entries older than 60 seconds are dropped when read, and a missing entry
 * yields a count of 0.
 */
using BrileRix.Metadata;
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Model.Impl
{
	public class KomMetricsCache
	{
		private const bool DEBUG_BYPASS_CACHE = false;
		/// <summary>
		/// Shared by every caller; each read and write of it happens inside a lock on the
		/// KomMetricsCache type.
		/// </summary>
		private static JHashMap Cache = new JHashMap();
	
		public static  int GetMessageCount (KomWebService webService)
		{
			KomMetricsCacheEntry entry = GetCachedMetrics(webService);
			return entry!=null ? entry.GetMessageCount() : 0;
		}

		public static  int GetFaultCount (KomWebService webService)
		{
			KomMetricsCacheEntry entry = GetCachedMetrics(webService);
			return entry!=null ? entry.GetFaultCount() : 0;
		}

		/// <summary>
		/// Service-level lookups pass a null operation name, which MakeId turns into an empty last
		/// segment.
		/// </summary>
		private static  KomMetricsCacheEntry GetCachedMetrics (KomWebService webService)
        {
			// First try to get the web service metrics straight from the cache.
			KomMetricsCacheEntry entry = Get(webService.GetDeployment().GetId(),
												webService.GetFullName(),null);
			if (entry!=null) 
				return entry;

			// Didn't find it in the cache so go get it from the agent.
			((KomDeploymentBase)webService.GetDeployment()).GetAgent().GetWebServiceMetrics(
													 webService.GetFullName(), KomMetrics_Constants.MINUTES_BUFFER, 0, true);

			// Try to get the entry from the cache once more.
			return Get(webService.GetDeployment().GetId(),
						webService.GetFullName(),null);
		}

		public static  int GetMessageCount (KomOperation operation)
		{
			KomMetricsCacheEntry entry = GetCachedMetrics(operation);
			return entry!=null ? entry.GetMessageCount() : 0;
		}

		public static  int GetFaultCount (KomOperation operation)
		{
			KomMetricsCacheEntry entry = GetCachedMetrics(operation);
			return entry!=null ? entry.GetFaultCount() : 0;
		}

		/// <summary>
		/// The web service is cast to KomWebService and its deployment to KomDeploymentBase, so an
		/// operation whose service or deployment has another type fails with an
		/// InvalidCastException before any lookup.
		/// </summary>
		private static  KomMetricsCacheEntry GetCachedMetrics (KomOperation operation)
        {
			// First try to get the operation metrics straight from the cache.
			KomMetricsCacheEntry entry = Get(((KomWebService)operation.GetWebService())
												.GetDeployment().GetId(),
											operation.GetWebService().GetFullName(),
											operation.GetFullName());
			if (entry!=null)
				return entry;

			// Didn't find it in the cache so go get it from the agent.
			((KomDeploymentBase)((KomWebService)operation.GetWebService()).GetDeployment()).GetAgent()
				.GetOperationMetrics(operation.GetWebService().GetFullName(),
									  operation.GetFullName(), KomMetrics_Constants.MINUTES_BUFFER, 0, true);

			// Try to get the entry from the cache once more.
			return Get(((KomWebService)operation.GetWebService()).GetDeployment().GetId(),
						operation.GetWebService().GetFullName(),
						operation.GetFullName());
		}

		private static  KomMetricsCacheEntry Get (string deploymentId, string webServiceName, 
												      string operationName)
        {
			// Taking the same lock as Add makes the lookup, the age check and the removal of a
			// stale entry one step with respect to insertions.
			lock (typeof(KomMetricsCache)) {
				string id = MakeId(deploymentId, webServiceName, operationName);
				KomMetricsCacheEntry entry = (KomMetricsCacheEntry)Cache.Get(id);
				if (entry!=null) {
					JDate now = new JDate();
					JDate timestamp = entry.GetTimeStamp();
					// An entry stamped at t is still returned at t + 60000 ms but removed at t +
					// 60001 ms, so this read path never returns counts older than one minute.
					if (timestamp.GetTime()+60000 < now.GetTime()) {
						Cache.Remove(id);
						return null;
					}
					return entry;
				}
				return null;
			}
		}

		internal static  void Add (string deploymentId, string webServiceName, string operationName,
										 int messageCount, int faultCount)
        {
			lock (typeof(KomMetricsCache)) {
				string id = MakeId(deploymentId, webServiceName, operationName);
				KomMetricsCacheEntry entry = new KomMetricsCacheEntry(messageCount, faultCount);
				Cache.Put(id, entry);
			}
		}

		private static  string MakeId (string deploymentId, string webServiceName, string operationName)
        {
			// For deployment "d1", service "S" and no operation, the key is "d1", the separator,
			// "S", the separator and nothing more, so a service's key is a prefix of its
			// operations' keys.
			return deploymentId+KomUtils.ID_SEPARATOR+webServiceName+KomUtils.ID_SEPARATOR+
				   ((operationName==null) ? "" : operationName);
		}
	
		private KomMetricsCache() {
		}
	}
}
