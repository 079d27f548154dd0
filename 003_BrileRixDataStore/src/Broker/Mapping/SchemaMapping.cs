using BrileRix.DataStore.Store;
using System;

namespace BrileRix.DataStore.Broker.Mapping
{
	/// <summary>
	/// Interface to store a version of a schema mapping from a datastore schema
	/// to a model implementation such as XSD schema for XML store, a mapping table
	/// for a DBMS etc
	/// </summary>
	public interface SchemaMapping
	{
		/// <summary>
		/// Mappings are kept per channel configuration, so one schema can map differently per
		/// store.
		/// </summary>
		void SetSchemaMapping(StoreChannelConfig config, Object schema);
		Object GetSchemaMapping(StoreChannelConfig config);
	}
}
