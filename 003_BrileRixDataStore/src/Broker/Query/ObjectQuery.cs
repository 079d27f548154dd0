using BrileRix.Xmlaccess.Xml;
using System;

namespace BrileRix.DataStore.Broker.Query
{
	/// <summary>
	/// Defines the contract for a ObjectQuery. A ObjectQuery
	/// can translate itself to a repository specific query using the relation
	/// mapping defined in a schema van that  broker
	///</summary>
	public interface ObjectQuery
	{
		/// <summary>
		/// A query can render itself either as XML or directly as SQL.
		/// </summary>
		void ToXML(XMLCreator xc);
		String ToSQL();
	}
}
