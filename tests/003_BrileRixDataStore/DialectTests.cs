/*
 * Checks how ADOConfig parses connection strings and rewrites DDL macros. A SQLOLEDB string maps
 * to the MSSQL dialect, with the user name and password pulled out of it. The test database
 * string, which names NpgsqlConnection, maps to the generic dialect.
 */
using BrileRix.DataStore.Store.DBMS;
using Xunit;

namespace BrileRix.Tests.DataStore
{
	public class DialectTests
	{
		[Fact]
		public void OleDbConnectionStringIsSplitAndMatchedToItsDialect()
		{
			ADOConfig config = new ADOConfig("Provider=SQLOLEDB;Data Source=db1;User ID=sa;Password=secret");
			Assert.Equal("sa", config.GetUserName());
			Assert.Equal("secret", config.GetPassword());
			Assert.Equal("OleDbConnection", config.GetDriver());
			Assert.Equal(DBMSConfig.DB_TYPE_MSSQL, config.DatabaseType());
			Assert.Contains("User ID=sa;", config.GetUrl());
		}

		[Fact]
		public void UnlistedProviderIsGenericAndConvertsTypeMacros()
		{
			ADOConfig config = TestDatabase.NewConfig();
			Assert.Equal("NpgsqlConnection", config.GetDriver());
			Assert.Equal(DBMSConfig.DB_TYPE_GENERIC, config.DatabaseType());
			// Expansion of each macro: ddl-create-table becomes create table, long becomes bigint,
			// text255 becomes varchar(255), and ddl-not-null and ddl-null become not null and
			// null.
			Assert.Equal("create table t (a bigint not null, b varchar(255) null, c text null)",
				config.Convert("ddl-create-table t (a long ddl-not-null, b text255 ddl-null, c text ddl-null)"));
			// The second argument picks the dialect, so timestamp converts to datetime under
			// MSSQL.
			Assert.Equal("datetime", config.Convert("timestamp", DBMSConfig.DB_TYPE_MSSQL));
		}

		[Fact]
		public void OnlyWholeWordsAreTypeMacros()
		{
			// longitude and context contain the macros long and text but stay unchanged, so a
			// macro matches only as a whole word.
			Assert.Equal("create table t (longitude bigint null, context text null)",
				TestDatabase.NewConfig().Convert("ddl-create-table t (longitude long ddl-null, context text ddl-null)"));
		}
	}
}
