/*
 * Wraps the xml store configuration element and, like DBMSDefinition, finds its first schema child
 * and its first maps child through a fresh iterator on each call, returning null when none is
 * found.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.DataStore.Util;
using BrileRix.DataStore.Domains.Impl;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Domains.Impl {
	using Common = BrileRix.DataStore.Util.Common;
	public class XMLDefinition : StoreTypeDefinition {
		#region 1.4 Fields
		private static readonly String
			CLASS_NAME = Impl.Package.NAME + ".XMLDefinition";
		private static readonly TextManager
			TxtMgr = Impl.Package.Errors;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		#endregion
		public XMLDefinition(XmlElement elt) : base(elt) {
		}
		public virtual XmlElement GetSchemaDefinition() {
			NodeIterator iter = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(GetConfigurationNode(), Common.BuildSearchTag(Definitions.SCHEMA_ELT));
			// Repeated calls return the same first schema element, never a later one.
			return (XmlElement)iter.NextNode();
		}
		public virtual XmlElement GetMapDefinition() {
			NodeIterator iter = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(GetConfigurationNode(), Common.BuildSearchTag(Definitions.MAPS_ELT));
			return (XmlElement)iter.NextNode();
		}
	}
}
