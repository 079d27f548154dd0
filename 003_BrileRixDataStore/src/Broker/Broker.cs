using BrileRix.DataStore.Broker.Mapping;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Data;
using BrileRix.Framework.Util;
using System;
using System.Text;

namespace BrileRix.DataStore.Broker
{
	/// <summary> 
	/// Store objectory contract for database access.
	/// </summary>
	public interface Broker
	{

		/// <summary> Complete the initialization of this factory.
		/// </summary>
		void  Initialize();

		/// <summary>Completes the initialization of this factory with options</summary>
		void Initialize(int options);

		/// <summary> Completely closes this objectory and release the data store resources.
		/// </summary>
		void  Close();

		/// <summary> Store an object.
		/// </summary>
		/// <param name="obj">Object to store.
		/// </param>
		void  Store(Object obj);

		/// <summary> Remove an object from the store.
		/// </summary>
		/// <param name="obj">Object to remove.
		/// </param>
		void  Remove(Object obj);

		/// <summary> Update an object.
		/// </summary>
		/// <param name="obj">Object to update.
		/// </param>
		void  Update(Object obj);

		/// <summary>Returns the data holder for a new instance of a given name.
		/// Primary keys may be generated.</summary>
		/// <param name="name">exm file name</param>
		/// <returns>data holder fill with the required data</returns>
		DataHolder NewInstance(String name);

		/// <summary>
		/// Turns tracing on or off and returns a builder, which suggests the trace text is gathered
		/// there.
		/// </summary>
		StringBuilder EnableTrace(bool enable);
		bool HasEnableTrace();

		/// <summary>
		/// Begin, Commit and Rollback mark the bounds of a unit of work, which makes their call
		/// order significant.
		/// </summary>
		void  Begin();

		void  Commit();

		void  Rollback();

		/// <summary>
		/// Name is the object type name as used by NewInstance.
		/// </summary>
		IJList ReadAll(String name);

		/// <summary>
		/// The id is passed as a string regardless of the key's real type, and a list is returned
		/// even for a single match.
		/// </summary>
		IJList ReadById(String name, String id);

		/// <summary>
		/// Returns the factory that builds data holders for the named object type.
		/// </summary>
		DataHolderFactory GetDataHolderFactory(String objectName);

		/// <summary> Returns the store channel configuration to be used with this broker</summary>
		/// <returns>
		/// storechannel configuration
		/// </returns>
		Store.StoreChannelConfig GetStoreChannelConfig();

		/// <summary> Return a Query Object to the class of a given name</summary>
		/// <param name="s">name of the class
		/// </param>
		SimpleQuery BuildQuery(String s, Criterion criterion);

		/// <summary>
		/// The orderBy list sets the sort order of the results.
		/// </summary>
		SimpleQuery BuildQuery(String s, Criterion criterion, IJList orderBy);

		/// <summary>
		/// Converter between object values and store values for this broker.
		/// </summary>
		TypeConverter GetTypeConverter();
	}
}
