/*
 * Loads a domain configuration XML document and answers which domain definitions exist for a name.
 * Loading registers each object element with this instance's DataHolderFactory and keeps the first
 * xml and first dbms elements as store type definitions. It then builds one DomainDefinition per
 * domain element, rejecting any domain whose ref names no registered object. Lookups scan the
 * domains in document order, matching by name or group. The constructor does not add the
 * repository to the static Repository registry.
 */
using System;
using System.Xml;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Logging;
using BrileRix.Framework.Util;
using BrileRix.DOM;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Util;
using BrileRix.Xmlaccess;
using BrileRix.Framework.IO;

namespace BrileRix.DataStore.Domains.Impl {
	using Common = BrileRix.DataStore.Util.Common;
	public class DomainsRepository : Repository {
		private static readonly String 
			CLASS_NAME = Package.NAME + ".DomainsRepository";
		private static readonly BrileRix.Util.Text.TextManager 
			TxtMgr = Package.Errors;
		private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);

		/// <summary>
		/// Domain definitions in document order; ListDomains hands this list out directly.
		/// </summary>
		private JArrayList _domains = new JArrayList();
		private JArrayList _objectDefinitions = new JArrayList();
		/// <summary>
		/// Store type definitions keyed by "dbms" and "xml"; a key maps to null when its element is
		/// absent.
		/// </summary>
		private JHashMap _schemaDefinition = new JHashMap();
		/// <summary>
		/// Holds the object definitions read from this document's objects element.
		/// </summary>
		private DataHolderFactory _factory = new DataHolderFactory();

		public DomainsRepository(String resource) {
			DocumentInstance di = null;

			// The resource is first fetched through Common.GetDatabaseResource. If that throws,
			// the resource is opened as a file path instead, and only a failure to open the file
			// is reported, wrapping that second exception.
			try {
				di = Common.GetDatabaseResource(resource, GetType());
			} catch (System.Exception e) {
				JFileInputStream r = null;
				try { 
					r = new JFileInputStream(resource);
				} catch (Exception e2) {
					String err = TxtMgr.GetText("failed-loading-domain-definitions-err", e2.Message);
					TraceHelper.Error(Logger, err, e2);
					throw new DomainRepositoryException(err, e2);
				}
				if (r != null) {
					Initialize(r);
				}
			}
			// A null result without an exception leaves the repository empty.
			if (di != null) {
				Initialize(di);
			}
		}
		
		public DomainsRepository(JInputStream @in) {
			Initialize(@in);
		}
		private void Initialize(JInputStream @in) {
			try {
				DocumentInstance di = DocumentInstanceFactory.Create(@in, false);
				Initialize(di);
			} catch (Exception e) {
				String err = TxtMgr.GetText("failed-loading-domain-definitions-err", e.Message);
				TraceHelper.Error(Logger, err, e);
				throw new DomainRepositoryException(err, e);
			}
		}

		private void Initialize(DocumentInstance di) {
			XmlNode defelt = null;
			DBMSDefinition dbmsDefinition = null;
			XMLDefinition xmlDefinition = null;
			JArrayList definedObjects = new JArrayList();
			try {
				XmlNode node = di.GetDOM().DocumentElement;
				String tagname = Common.BuildSearchTag(Definitions.OBJECT_LIST_ELT);
				NodeIterator defs = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(node, tagname);
				// Only the first objects element is read. An object name the factory already knows
				// is skipped, so a duplicate name keeps its first definition.
				if ((defelt = defs.NextNode()) != null) {
					tagname = Common.BuildSearchTag(Definitions.OBJECT_ELT);
					NodeIterator objects = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(defelt, tagname);
					while ((defelt = objects.NextNode()) != null) {
						String name = ((XmlElement)defelt).GetAttribute(Definitions.NAME_ATTR);
						if (!_factory.HasObjectDefinition(name)) {
							if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST)) {
								Logger.Finest("Adding object definition " + name + " to the object factory");
							}
							_factory.AddHolderClass((XmlElement) defelt);
						}
					}
				}
				// A second objects element fails the load, after the objects of the first have
				// already been registered.
				if(defs.NextNode() != null) {
					String err = 
						TxtMgr.GetText(
							       "found-too-many-objects-elements-err",
							       Definitions.OBJECT_LIST_ELT);
					TraceHelper.Error(Logger, err);
					throw new DomainRepositoryException(err);
				}
				tagname = Common.BuildSearchTag(Definitions.XML_ELT);
				defs = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(node, tagname);
				// Only the first xml element is used; any further ones are ignored without error,
				// and the same holds for dbms below.
				if ((defelt = defs.NextNode()) != null) {
					xmlDefinition = new XMLDefinition((XmlElement)defelt);
				}
				tagname = Common.BuildSearchTag(Definitions.DBMS_ELT);
				defs = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(node, tagname);
				if ((defelt = defs.NextNode()) != null) {
					dbmsDefinition = new DBMSDefinition((XmlElement)defelt);
				}
				tagname = Common.BuildSearchTag(Definitions.DOMAIN_ELT);
				defs = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(node, tagname);
				while ((defelt = defs.NextNode()) != null) {
					DomainDefinition domain = new DomainDefinition((XmlElement) defelt);
					// All objects are registered before any domain is read, so a domain may
					// reference an object declared later in the file. An unknown ref stops the
					// load, with the domains read so far already added.
					if (!_factory.HasObjectDefinition(domain.GetReference())) {
						String err = 
							TxtMgr.GetText(
								       "no-object-def-for-domain-err",
								       domain.GetName(),
								       domain.GetReference(),
								       Common.ListToString(definedObjects));
						TraceHelper.Error(Logger, err);
						throw new DomainRepositoryException(err);
					}
					_domains.Add(domain);
				}
				// Both keys are always stored, with null for a missing element.
				SetSchemaDefinition(Definitions.DBMS_ELT, dbmsDefinition);
				SetSchemaDefinition(Definitions.XML_ELT, xmlDefinition);
			} finally {
			}
		}

		public virtual void SetSchemaDefinition(String type, StoreTypeDefinition sDef) {
			_schemaDefinition.Put(type, sDef);
		}

		public virtual StoreTypeDefinition GetSchemaDefinition(String type) {
			return (StoreTypeDefinition) _schemaDefinition.Get(type);
		}

		public override bool HasDefinitionFor(String domain) {
			for (int i = 0; i < _domains.Size(); i++) {
				DomainDefinition dd = (DomainDefinition) _domains.Get(i);
				// Returns true at the first domain whose name or group equals the argument; for
				// example, a domain named "orders" in group "shop" matches both "orders" and
				// "shop".
				if (dd.GetName().Equals(domain) || dd.IsGrouped(domain)) {
					return true;
				}
			}
			return false;
		}

		public override IJList GetDefinitions(String domain) {
			// Builds a new list on each call, holding every matching domain in document order.
			JArrayList list = new JArrayList();
			for (int i = 0; i < _domains.Size(); i++) {
				DomainDefinition dd = (DomainDefinition) _domains.Get(i);
				if (dd.GetName().Equals(domain) || dd.IsGrouped(domain)) {
					list.Add(dd);
				}
			}
			return list;
		}
		public override IJList ListDomains() {
			// This is the live internal list, so changes made by a caller alter the repository.
			return _domains;
		}
		public virtual DataHolderFactory GetObjectFactory() {
			return _factory;
		}
	}
}
