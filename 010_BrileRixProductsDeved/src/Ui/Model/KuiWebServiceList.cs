/*
 * Builds a sorted list of UI web service wrappers from every web service in every deployment of
 * the model container, once, at construction. Init wraps each service, shortens display names that
 * clash, skips services whose display name lookup throws, and stores the rest keyed by service id.
 * The nested comparator orders those ids by looking each one up in the container, and the
 * accessors read that sorted map.
 */
using System;
using System.Collections;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Ui.Model {
	internal class KuiWebServiceList {
		private JTreeMap List;
		private static readonly KuiWebService[] EMPTY_WEB_SERVICE_ARRAY = new KuiWebService[0];
		internal KuiWebServiceList() {
			Init();
		}
		private void Init() {
			if (DevedLogger.IsFine()) {
				DevedLogger.GetLogger().Fine("Initalizing KuiWebServicesList from container " + Support.ToString(KuiModel.GetContainer()));
			}
			if (DevedLogger.IsFiner()) {
				DevedLogger.GetLogger().Finer(KuiModel.GetContainer().Dump());
			}
			// The comparator sets the map's iteration order, which ToArray, GetWebServices and
			// GetFirstWebServiceId all expose.
			List = new JTreeMap(new WebServiceComparator(this));
			JHashMap uniqueNameMap = new JHashMap();
			IJIterator iterDeployment = KuiModel.GetContainer().GetDeployments().Iterator();
			while (iterDeployment.HasNext()) {
				KomDeployment dep = (KomDeployment)iterDeployment.Next();
				IJIterator iterWses = dep.GetWebServices().Iterator();
				while (iterWses.HasNext()) {
					KomWebService wss = (KomWebService)iterWses.Next();
					KuiWebService wssKuiWs = new KuiWebService(wss);
					string displayName = null;
					try {
						displayName = wssKuiWs.GetDisplayName();
						// On a repeated name, both the new service and the first one stored under
						// that name switch to short names; only the first stays in uniqueNameMap,
						// so a third duplicate shortens it again.
						if (uniqueNameMap.ContainsKey(displayName)) {
							wssKuiWs.MakeShortDisplayName();
							((KuiWebService)uniqueNameMap.Get(displayName)).MakeShortDisplayName();
						} else {
							uniqueNameMap.Put(displayName, wssKuiWs);
						}
					} catch (KuiWebServiceNotFoundException e) {
						// The exception is created for logging and not thrown, and the service is
						// not listed; displayName may still be null.
						new LoggedDevedException("Web Service [" + Support.ToString(displayName) + "] will not be used", e);
						continue;
					}
					List.Put(wssKuiWs.GetId(), wssKuiWs);
				}
			}
			if (DevedLogger.IsFiner()) {
				DevedLogger.GetLogger().Finer("KuiWebServicesList Initialized " + Support.ToString(KuiModel.Dump()));
			}
		}
		internal virtual KuiWebService GetWebService(string id) {
			try {
				// Any exception from the lookup yields null, the same result as an unknown id.
				return (KuiWebService)List.Get(id);
			} catch (Exception) {
				return null;
			}
		}
		internal virtual IJCollection GetWebServices() {
			return List.Values();
		}
		internal virtual KuiWebService[] ToArray() {
			return (KuiWebService[])List.Values().ToArray(EMPTY_WEB_SERVICE_ARRAY);
		}
		internal virtual string GetFirstWebServiceId() {
			if (null == List || 0 == List.Size()) {
				return null;
			} else {
				// The first key is the id that sorts first, so a managed service whenever one is
				// listed.
				return (string)List.FirstKey();
			}
		}
		internal class WebServiceComparator : IComparer {
			private KuiWebServiceList _AP_this;
			private JHashMap _known = new JHashMap();
			internal WebServiceComparator(KuiWebServiceList _AP_this) {
				this._AP_this = _AP_this;
			}
			/// <summary>
			/// Only found services are cached, so an id the container does not know is looked up
			/// again on every comparison.
			/// </summary>
			private KomWebService Lookup(string id) {
				KomWebService ws = (KomWebService)_known.Get(id);
				if (null == ws) {
					ws = KuiModel.GetContainer().GetWebService(id);
					if (null != ws) {
						_known.Put(id, ws);
					}
				}
				return ws;
			}
			public virtual int Compare(object oLeft, object oRight) {
				// Each id is looked up in the container once and then remembered.
				KomWebService left = Lookup((string)oLeft);
				KomWebService right = Lookup((string)oRight);
				// Ids found in the container sort before unknown ones; two unknown ids fall back
				// to ordinal order, so "B" sorts before "a".
				if (null == left || null == right) {
					if (null != left) {
						return - 1;
					}
					if (null != right) {
						return 1;
					}
					return string.CompareOrdinal((string)oLeft, (string)oRight);
				}
				// Managed services sort before unmanaged ones whatever their names.
				if (left.IsManaged()) {
					if (! right.IsManaged()) {
						return - 1;
					}
				} else {
					if (right.IsManaged()) {
						return 1;
					}
				}
				string leftName = KuiWebService.GetDisplayNameWithPath(left);
				string rightName = KuiWebService.GetDisplayNameWithPath(right);
				// Passing true ignores case, so "orders" and "Orders" compare as equal.
				return string.Compare(leftName, rightName, true);
			}
		}
	}
}
