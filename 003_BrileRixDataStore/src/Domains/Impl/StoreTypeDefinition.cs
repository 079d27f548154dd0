/*
 * Common base for the xml and dbms store definitions; it adds nothing to Definition.
 */
using System.Xml;

namespace BrileRix.DataStore.Domains.Impl {
	public class StoreTypeDefinition : Definition {
		public StoreTypeDefinition(XmlElement elt) : base(elt) {
		}
	}
}
