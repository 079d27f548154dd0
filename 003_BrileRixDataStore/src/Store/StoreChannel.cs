using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Util;
using BrileRix.Framework.IO;
using System;

namespace BrileRix.DataStore.Store
{
	using ErrorNotifier = BrileRix.DataStore.Util.ErrorNotifier;
	using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;

	/// <summary>
	/// Defines the contract for a StoreChannel. A Store channel can
	/// have multiple StoreChannel Units that can be used in a multithreaded
	/// environment. A StoreChannelUnit understands operations at the store
	/// level.
	/// </summary>
	public interface StoreChannel 
	{
		/// <summary>
		/// Every unit checked out must be checked in again; writeAccess asks for a unit that can
		/// change the store.
		/// </summary>
		StoreChannelUnit CheckOut(bool writeAccess);
		void CheckIn(StoreChannelUnit wu);
		void Close();
	}

	/// <summary>
	/// Defines the contract for a Store Channel Writable Unit. It can carry out
	/// basic operations on the store
	/// </summary>
	public interface StoreChannelUnit
	{
		/// <summary>
		/// Errors are passed to the notifier rather than thrown.
		/// </summary>
		void Commit(ErrorNotifier notify);
		void Rollback(ErrorNotifier notify);
		/// <summary>
		/// Frees the unit's resources once it is no longer needed.
		/// </summary>
		void Release();

		QueryResult ExecuteQuery(String query, ErrorNotifier notify);
		/// <summary>
		/// These overloads take no notifier, so how they report errors is not set by this contract.
		/// </summary>
		QueryResult ExecuteQuery(String query);

		bool ExecuteCommand(String command, ErrorNotifier notify);
		bool ExecuteCommand(String command);
		/// <summary>
		/// Executes several commands read from the reader, such as a script split into commands.
		/// </summary>
		void ExecuteCommand(JBufferedReader commands, ErrorNotifier notify);

		StoreMetaData GetMetaData();
	}

}
