/*
 * Base for configuration definitions; it keeps the XML element it was built from, plus a name that
 * subclasses set and that stays null until SetName runs.
 */
using System;
using System.Xml;

namespace BrileRix.DataStore.Domains {
	public abstract class Definition {
		private String _name;
		private XmlElement _configNode;

		public Definition(XmlElement elt) {
			_configNode = elt;
		}

		protected internal virtual void SetName(string name) {
			_name = name;
		}
		public virtual string GetName() {
			return _name;
		}
		public virtual XmlElement GetConfigurationNode() {
			return _configNode;
		}
	}
}
