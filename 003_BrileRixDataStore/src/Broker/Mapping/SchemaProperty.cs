/*
 * Pairs schema-side names with data-holder metadata, and keeps a lookup from store channel
 * configurations to schema objects. The two abstract types only store the name and holder
 * reference given at construction, while SchemaMappingImpl holds whatever schema object was last
 * set for each configuration.
 */
namespace BrileRix.DataStore.Broker.Mapping {
	using System;
	using BrileRix.Framework.Util;
	using BrileRix.DataStore.Data;
	using BrileRix.DataStore.Broker.DBMS;
	public abstract class SchemaProperty {
		private string _name;
		private DataHolderProperty _holderProperty;

		public SchemaProperty(string name, DataHolderProperty dhp) {
			_name = name;
			_holderProperty = dhp;
		}	

		public virtual DataHolderProperty GetHolderProperty() {
			return _holderProperty;
		}

		public virtual String GetName() {
			return _name;
		}
	}



	public abstract class SchemaType {
		private DataHolderClass _holderClass;
		private string _name;
		
		public SchemaType(string name, DataHolderClass dhc) {
			_name = name;
			_holderClass = dhc;
		}

		public virtual DataHolderClass GetHolderClass() {
			return _holderClass;
		}

		public virtual String GetName() {
			return _name;
		}

   }

   public class SchemaMappingImpl {
	   /// <summary>
	   /// Keys are the StoreChannelConfig objects passed to SetSchemaMapping, so lookups depend on
	   /// how that type defines equality.
	   /// </summary>
	   JHashMap _schemaMappings = new JHashMap();
   
	   public virtual void SetSchemaMapping(BrileRix.DataStore.Store.StoreChannelConfig config, Object schema) {
		   _schemaMappings.Put(config, schema);
	   }
   
	   public virtual Object GetSchemaMapping(BrileRix.DataStore.Store.StoreChannelConfig config) {
		   return _schemaMappings.Get(config);
	   }
   }

}
