using BrileRix.DataStore.Broker.Mapping;
using System;

namespace BrileRix.DataStore.Store.DBMS
{

	/// <summary>
	/// Provides access to information required for configuring a DBMS Channel
	/// </summary>
	public interface DBMSChannelConfig:StoreChannelConfig, SQLConverter
	{
		/// <summary>Username to use when connecting</summary>
		String GetUserName();

		/// <summary>Password to use when connecting</summary>
		String GetPassword();

		/// <summary>Driver to use when connecting</summary>
		String GetDriver();

		/// <summary>URL to use when connecting</summary>
		String GetUrl();

		/// <summary>
		/// Lets the connection URL be replaced after the configuration is built.
		/// </summary>
		void SetUrl(String url);
	}

}
