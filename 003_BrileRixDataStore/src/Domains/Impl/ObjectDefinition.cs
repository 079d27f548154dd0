/*
 * Names an object definition by its element's name attribute, which must be present because
 * GetAttributeNode's result is read directly.
 */
using System.Xml;

namespace BrileRix.DataStore.Domains.Impl {
	public class ObjectDefinition : Definition {
		public ObjectDefinition(XmlElement elt) : base(elt) {
			base.SetName(elt.GetAttributeNode(Definitions.NAME_ATTR).Value);
		}
	}
}
