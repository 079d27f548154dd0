using System;
using BrileRix.DataStore.Store.DBMS;

namespace BrileRix.Tests.DataStore
{
	/// <summary>
	/// The PostgreSQL test database that .ci/run starts on 127.0.0.1; BRILERIX_TEST_DB overrides the
	/// connection string. The connection class NpgsqlConnection picks the PostgreSQL provider.
	/// </summary>
	public static class TestDatabase
	{
		public static string ConnectionString()
		{
			string cs = Environment.GetEnvironmentVariable("BRILERIX_TEST_DB");
			if (string.IsNullOrEmpty(cs))
			{
				cs = "Host=127.0.0.1;Port=5432;Database=brilerix_test;User ID=brilerix;Password=brilerix;";
			}
			return cs + "APConnectionClass=NpgsqlConnection;";
		}

		public static ADOConfig NewConfig()
		{
			return new ADOConfig(ConnectionString());
		}
	}
}
