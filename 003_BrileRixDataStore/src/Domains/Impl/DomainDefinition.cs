/*
 * Reads a domain element's name, ref and group attributes once, at construction. The ref names the
 * object definition the domain uses, and the group lets one name select several domains.
 */
using System;
using System.Xml;
using BrileRix.DataStore.Util;
using BrileRix.DOM;

namespace BrileRix.DataStore.Domains.Impl {
	public class DomainDefinition : Definition {
		private String _objectRef, _application;

		public DomainDefinition(XmlElement elt) : base(elt) {
			base.SetName(elt.GetAttribute(Definitions.NAME_ATTR));
			_objectRef   = elt.GetAttribute(Definitions.REF_ATTR);
			_application = elt.GetAttribute(Definitions.APPDOMAIN_ATTR);
		}
		public virtual String GetReference() {
			return _objectRef;
		}

		public virtual bool IsGrouped(String name) {
			// A missing group attribute is read as an empty string, not null, so an empty name
			// matches a domain that has no group.
			return name.Equals(_application);
		}

		public virtual String GetApplicationDomain() {
			return _application;
		}
	}
}
