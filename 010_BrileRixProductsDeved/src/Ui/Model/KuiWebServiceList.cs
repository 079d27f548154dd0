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
			// Keys are service ids, but they are ordered by the comparator's managed-first,
			// case-insensitive name order, not by id text.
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
						// Only the first service with each display name is kept here, so every
						// later duplicate shortens both itself and that first one.
						if (uniqueNameMap.ContainsKey(displayName)) {
							wssKuiWs.MakeShortDisplayName();
							((KuiWebService)uniqueNameMap.Get(displayName)).MakeShortDisplayName();
						} else {
							uniqueNameMap.Put(displayName, wssKuiWs);
						}
					} catch (KuiWebServiceNotFoundException e) {
						// The exception is created for logging and not thrown, so the service is
						// still listed below; displayName may still be null.
						new LoggedDevedException("Web Service [" + Support.ToString(displayName) + "] will not be used", e);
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
				// Any lookup failure is reported as null.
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
				// This is the first service in sort order, so a managed one when any exists.
				return (string)List.FirstKey();
			}
		}
		internal class WebServiceComparator : IComparer {
			private KuiWebServiceList _AP_this;
			internal WebServiceComparator(KuiWebServiceList _AP_this) {
				this._AP_this = _AP_this;
			}
			public virtual int Compare(object oLeft, object oRight) {
				// Each comparison looks both ids up in the container again.
				KomWebService left = KuiModel.GetContainer().GetWebService((string)oLeft);
				KomWebService right = KuiModel.GetContainer().GetWebService((string)oRight);
				if (left.IsManaged()) {
					if (! right.IsManaged()) {
						return - 1;
					}
				} else {
					if (right.IsManaged()) {
						return 1;
					}
				}
				string lefts = KuiWebService.GetDisplayNameWithPath(left);
				string rights = KuiWebService.GetDisplayNameWithPath(right);
				return string.Compare(lefts, rights, true);
			}
		}
	}
}
