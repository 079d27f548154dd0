/*
 * Wraps the dbms configuration element and returns its first schema element or its first maps
 * element, or null when the iterator finds none. Each call uses a fresh iterator, so repeated
 * calls return the same first match.
 */
using System.Xml;
using BrileRix.DataStore.Util;
using BrileRix.DOM;

namespace BrileRix.DataStore.Domains.Impl {
	using Common = BrileRix.DataStore.Util.Common;
	public class DBMSDefinition : StoreTypeDefinition {
		public DBMSDefinition(XmlElement elt) : base(elt) {
		}
		public virtual XmlElement GetSchemaDefinition() {
			NodeIterator iter = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(GetConfigurationNode(), Common.BuildSearchTag(Definitions.SCHEMA_ELT));
			return (XmlElement)iter.NextNode();
		}
		public virtual XmlElement GetMapDefinition() {
			NodeIterator iter = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(GetConfigurationNode(), Common.BuildSearchTag(Definitions.MAPS_ELT));
			return (XmlElement)iter.NextNode();
		}
	}
}
