/*
 * Runs statements against the test database through a StoreChannel, whose units are checked out,
 * committed or rolled back, and released. The constructor opens the channel and drops t_channel in
 * its own unit, so each test starts without that table, and Dispose closes the channel. The
 * "database" collection keeps xunit from running these tests in parallel with other classes in the
 * same collection.
 */
using System;
using BrileRix.DataStore;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.DBMS;
using BrileRix.DataStore.Util;
using BrileRix.Framework.IO;
using ErrorNotifier = BrileRix.DataStore.Util.ErrorNotifier;
using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
using Xunit;

namespace BrileRix.Tests.DataStore
{
	[Collection("database")]
	public class StoreChannelTests : IDisposable
	{
		private readonly ADOConfig config = TestDatabase.NewConfig();
		private readonly StoreChannel channel;

		public StoreChannelTests()
		{
			channel = config.OpenStoreChannel();
			// Units that write are checked out with true here, and the read-only query unit with
			// false.
			StoreChannelUnit unit = channel.CheckOut(true);
			unit.ExecuteCommand("drop table if exists t_channel");
			unit.Commit(null);
			unit.Release();
		}

		public void Dispose()
		{
			channel.Close();
		}

		[Fact]
		public void ScriptAndCommandsAreCommittedAndReadBack()
		{
			StoreChannelUnit unit = channel.CheckOut(true);
			// The script holds a #-comment line, a create table spanning two lines, a blank line
			// and an insert; both statements must run for the reads below to find row 1.
			unit.ExecuteCommand(new JBufferedReader(new JStringReader(
				"# the table\ncreate table t_channel (\n id int not null, name varchar(20) null)\n\ninsert into t_channel values (1, 'one')\n")), null);
			Assert.True(unit.ExecuteCommand("insert into t_channel values (2, 'two')"));
			unit.Commit(null);
			unit.Release();

			unit = channel.CheckOut(false);
			QueryResult result = unit.ExecuteQuery("select id, name from t_channel order by id");
			Assert.True(result.Next());
			Assert.Equal(1, result.GetInt("id"));
			Assert.Equal("one", result.GetString("name"));
			Assert.True(result.Next());
			// GetString(2) reads the second selected column, name, by position.
			Assert.Equal("two", result.GetString(2));
			Assert.False(result.Next());
			result.Release();
			unit.Release();
		}

		private class Notifier : ErrorNotifier
		{
			public string Reason;
			public void NotifyError(string reason, Exception e) { Reason = reason; }
		}

		[Fact]
		public void FailingSqlThrowsOrGoesToTheNotifier()
		{
			StoreChannelUnit unit = channel.CheckOut(true);
			// A failing query throws DataStoreException, and the rollback after it resets the unit
			// before it is used again.
			Assert.Throws<DataStoreException>(() => unit.ExecuteQuery("select * from t_missing_table"));
			unit.Rollback(null);
			Notifier notifier = new Notifier();
			// Given a notifier, the failing command returns false and hands over a reason instead
			// of throwing.
			Assert.False(unit.ExecuteCommand("insert into t_missing_table values (1)", notifier));
			Assert.NotNull(notifier.Reason);
			unit.Rollback(null);
			unit.Release();
		}
	}
}
