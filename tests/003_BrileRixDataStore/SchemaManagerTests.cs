/*
 * Exercises the schema manager against a live database and against configurations alone. Each test
 * loads an XML schema descriptor, asks for a status code and DDL, and, where it has a channel,
 * runs Upgrade and loads again to see the new state. The constructor drops t_schema before every
 * test and Dispose closes the channel, so each test starts with no table. The tests expect 1 where
 * the table has to be created, 2 where the database matches, 3 where columns are missing and -1
 * for a descriptor or database the manager reports as inconsistent.
 */
using System;
using System.Xml;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.DBMS;
using Xunit;

namespace BrileRix.Tests.DataStore
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel with each other, so these tests can't
	/// race on the shared table.
	/// </summary>
	[Collection("database")]
	public class SchemaManagerTests : IDisposable
	{
		/// <summary>
		/// Version numbers 1 and 2 map to the names "1.0" and "2.0". The table and its label index
		/// belong to version 1, and the note column belongs only to version 2.
		/// </summary>
		private const string Descriptor =
			"<ap:schema xmlns:ap='http://namespace.brilerix.com/amf'>" +
			"<ap:versions><ap:version number='1' name='1.0'/><ap:version number='2' name='2.0'/></ap:versions>" +
			"<ap:table name='t_schema' version='1'>" +
			"<ap:column name='id' type='long' nullable='false' key='oid'/>" +
			"<ap:column name='label' type='text255'/>" +
			"<ap:column name='note' type='text512' version='2'/>" +
			"<ap:index name='ix_schema_label' column='label'/>" +
			"</ap:table></ap:schema>";

		private readonly ADOConfig config = TestDatabase.NewConfig();
		private readonly StoreChannel channel;

		public SchemaManagerTests()
		{
			channel = config.OpenStoreChannel();
			StoreChannelUnit unit = channel.CheckOut(true);
			// xUnit makes a new instance for each test, so this drop runs before every test.
			// Commit and then Release hand the unit back to the channel.
			unit.ExecuteCommand("drop table if exists t_schema");
			unit.Commit(null);
			unit.Release();
		}

		public void Dispose()
		{
			channel.Close();
		}

		private static XmlNode Load(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		[Fact]
		public void DatabaseIsCreatedThenUpgradedWithTheMissingColumn()
		{
			// Removing the note column leaves a descriptor with no version-2 content, so the first
			// upgrade only creates the table.
			XmlNode first = Load(Descriptor.Replace("<ap:column name='note' type='text512' version='2'/>", ""));
			SchemaStatus status = new SchemaManager().Load(first, channel, config);
			Assert.Equal(1, status.GetStatus());
			status.Upgrade();
			Assert.Equal(2, new SchemaManager().Load(first, channel, config).GetStatus());

			// The table created above lacks note, so status 3 and one alter statement come back.
			// After Upgrade, a fresh load matches again.
			status = new SchemaManager().Load(Load(Descriptor), channel, config);
			Assert.Equal(3, status.GetStatus());
			Assert.Equal("alter table t_schema add column note varchar(512) null", status.ToDDL().Get(0));
			status.Upgrade();
			Assert.Equal(2, new SchemaManager().Load(Load(Descriptor), channel, config).GetStatus());
		}

		[Fact]
		public void DialectDecidesTheDdlBetweenVersions()
		{
			// The dialect comes from the connection string alone, and this one writes "add" where
			// the test database's dialect writes "add column".
			ADOConfig sqlServer = new ADOConfig("Provider=SQLOLEDB;Data Source=db1;User ID=sa;Password=pw");
			SchemaStatus status = new SchemaManager().Load(Load(Descriptor), sqlServer, "1.0", "2.0");
			Assert.Equal(3, status.GetStatus());
			Assert.Equal("alter table t_schema add note varchar(512) null", status.ToDDL().Get(0));

			// With a single version name the DDL creates the schema at that version. Note (version
			// 2) is left out, and the index statement follows the table.
			status = new SchemaManager().Load(Load(Descriptor), config, "1.0");
			Assert.Equal(1, status.GetStatus());
			Assert.Equal("create table t_schema (\n    id bigint not null,\n    label varchar(255) null)", status.ToDDL().Get(0));
			Assert.Equal("create index ix_schema_label on t_schema(label)", status.ToDDL().Get(1));
		}

		[Fact]
		public void IndexOfANewColumnComesWithItsVersion()
		{
			XmlNode indexed = Load(Descriptor.Replace("</ap:table>", "<ap:index name='ix_schema_note' column='note' unique='true' version='2'/></ap:table>"));
			// At 1.0 the two statements are the table and the label index, because the note index
			// waits for version 2.
			Assert.Equal(2, new SchemaManager().Load(indexed, config, "1.0").ToDDL().Size());
			SchemaStatus status = new SchemaManager().Load(indexed, config, "1.0", "2.0");
			Assert.Equal("alter table t_schema add column note varchar(512) null", status.ToDDL().Get(0));
			Assert.Equal("create unique index ix_schema_note on t_schema(note)", status.ToDDL().Get(1));
			// Even without its own version, the index on note is left out at 1.0, since its column
			// arrives only with version 2.
			XmlNode unversioned = Load(Descriptor.Replace("</ap:table>", "<ap:index name='ix_schema_note' column='note'/></ap:table>"));
			Assert.Equal(2, new SchemaManager().Load(unversioned, config, "1.0").ToDDL().Size());
		}

		[Fact]
		public void MissingTableBesideATableFoundTwiceIsReported()
		{
			StoreChannelUnit unit = channel.CheckOut(true);
			// A second t_schema in schema_copy makes the table appear twice, and t_schema_more is
			// dropped so that it is missing.
			unit.ExecuteCommand("create table t_schema (id bigint not null, label varchar(255), note varchar(512))");
			unit.ExecuteCommand("create schema schema_copy");
			unit.ExecuteCommand("create table schema_copy.t_schema (like t_schema)");
			unit.ExecuteCommand("drop table if exists t_schema_more");
			unit.Commit(null);
			unit.Release();
			try
			{
				XmlNode twoTables = Load(Descriptor.Replace("</ap:schema>", "<ap:table name='t_schema_more'><ap:column name='id' type='long'/></ap:table></ap:schema>"));
				Assert.Equal(-1, new SchemaManager().Load(twoTables, channel, config).GetStatus());
			}
			finally
			{
				unit = channel.CheckOut(true);
				// Cascade drops the copied table together with its schema, so later tests see only
				// the default schema.
				unit.ExecuteCommand("drop schema schema_copy cascade");
				unit.Commit(null);
				unit.Release();
			}
		}

		[Fact]
		public void BadDescriptorsAreRefusedOrReported()
		{
			// A descriptor without a versions element and an unknown version name both throw,
			// while a non-numeric version number is reported as status -1 instead.
			Assert.Throws<InvalidOperationException>(() => new SchemaManager().Load(Load("<ap:schema xmlns:ap='http://namespace.brilerix.com/amf'/>"), config));
			Assert.Throws<InvalidOperationException>(() => new SchemaManager().Load(Load(Descriptor), config, "9.9"));
			XmlNode badNumber = Load(Descriptor.Replace("number='1'", "number='one'"));
			Assert.Equal(-1, new SchemaManager().Load(badNumber, config, "1.0").GetStatus());
		}
	}
}
