/*
 * Element and attribute names of the domain configuration XML, which the definition classes and
 * DomainsRepository pass to Common.BuildSearchTag or GetAttribute to find nodes and read values.
 */
using System;

namespace BrileRix.DataStore.Domains {
	public class Definitions {
		/* Tag definitions */
		public const String DOMAINDEF_ELT = "domainDefinition";
		public const String OBJECT_LIST_ELT = "objects";
		public const String OBJECT_ELT = "object";
		public const String DOMAIN_ELT = "domain";
		public const String DBMS_ELT = "dbms";
		public const String XML_ELT = "xml";
		public const String MAPS_ELT = "maps";
		public const String MAP_ELT = "map";
		public const String SCHEMA_ELT = "schema";
		public const String PROPERTY_ELT = "property";
		public const String NAME_ATTR = "name";
		public const String REF_ATTR = "ref";
		public const String COLUMN_ATTR = "column";
		/// <summary>
		/// The attribute named "group" holds a domain's application domain, which DomainDefinition
		/// reads.
		/// </summary>
		public const String APPDOMAIN_ATTR = "group";
		public const String MAP_OBJECT_ATTR = "object";
		public const String MAP_ELEMENT_ATTR = "element";
		public const String MAP_SCHEMA_ATTR = "schema";
		public const String ELEMENT_ATTR = "element";
		public const String ATTRIBUTE_ATTR = "attribute";
	}
}
