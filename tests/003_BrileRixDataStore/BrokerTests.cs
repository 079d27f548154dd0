/*
 * xUnit tests for brokers made by BrokerFactory from four domain definitions, which the static
 * constructor registers once. Two definitions map objects to database tables, one maps an object
 * to an XML element, and one has no mapping but shares the "shop" group with the XML one. Database
 * tests first drop their table through ConfigWithoutTable, then initialize a broker, store, query,
 * update or remove, and close it. XML tests store holders into an in-memory stream with one broker
 * and read them back with a second broker built over the written bytes.
 */
using System;
using System.Text;
using BrileRix.DataStore;
using BrileRix.DataStore.Broker;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Domains;
using BrileRix.DataStore.Domains.Impl;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.DBMS;
using BrileRix.DataStore.Store.XML;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using Xunit;

namespace BrileRix.Tests.DataStore
{
	/// <summary>
	/// xUnit runs tests in the same collection one after another, so these tests do not race other
	/// "database" tests over the same tables.
	/// </summary>
	[Collection("database")]
	public class BrokerTests
	{
		/// <summary>
		/// Person maps to t_person with oid as key; only name is listed in the map, pointing it at
		/// column pname.
		/// </summary>
		private const string Domain =
			"<ap:domainDefinition xmlns:ap='http://namespace.brilerix.com/amf'>" +
			"<ap:objects><ap:object name='Person'>" +
			"<ap:property name='oid' type='long'/><ap:property name='name' type='string'/><ap:property name='age' type='int'/>" +
			"</ap:object></ap:objects>" +
			"<ap:dbms><ap:schema><ap:versions><ap:version number='1' name='1.0'/></ap:versions>" +
			"<ap:table name='t_person'><ap:column name='oid' type='long' nullable='false' key='oid'/>" +
			"<ap:column name='pname' type='text255'/><ap:column name='age' type='int'/></ap:table></ap:schema>" +
			"<ap:maps><ap:map object='Person' schema='t_person'><ap:property name='name' column='pname'/></ap:map></ap:maps></ap:dbms>" +
			"<ap:domain name='people' ref='Person'/>" +
			"</ap:domainDefinition>";

		/// <summary>
		/// Pet declares oid after name, which the remove-by-key test depends on; its map lists no
		/// properties.
		/// </summary>
		private const string Pets =
			"<ap:domainDefinition xmlns:ap='http://namespace.brilerix.com/amf'>" +
			"<ap:objects><ap:object name='Pet'>" +
			"<ap:property name='name' type='string'/><ap:property name='oid' type='long'/>" +
			"</ap:object></ap:objects>" +
			"<ap:dbms><ap:schema><ap:versions><ap:version number='1' name='1.0'/></ap:versions>" +
			"<ap:table name='t_pet'><ap:column name='oid' type='long' nullable='false' key='oid'/>" +
			"<ap:column name='name' type='text255'/></ap:table></ap:schema>" +
			"<ap:maps><ap:map object='Pet' schema='t_pet'/></ap:maps></ap:dbms>" +
			"<ap:domain name='pets' ref='Pet'/>" +
			"</ap:domainDefinition>";

		/// <summary>
		/// Order has only an XML mapping, to element purchase, and belongs to group shop.
		/// </summary>
		private const string Orders =
			"<ap:domainDefinition xmlns:ap='http://namespace.brilerix.com/amf'>" +
			"<ap:objects><ap:object name='Order'><ap:property name='buyer' type='string'/></ap:object></ap:objects>" +
			"<ap:xml><ap:maps><ap:map object='Order' element='purchase'/></ap:maps></ap:xml>" +
			"<ap:domain name='orders' ref='Order' group='shop'/></ap:domainDefinition>";
		/// <summary>
		/// Item has neither a database nor an XML mapping and also belongs to group shop.
		/// </summary>
		private const string Items =
			"<ap:domainDefinition xmlns:ap='http://namespace.brilerix.com/amf'>" +
			"<ap:objects><ap:object name='Item'><ap:property name='sku' type='string'/></ap:object></ap:objects>" +
			"<ap:domain name='items' ref='Item' group='shop'/></ap:domainDefinition>";

		/// <summary>
		/// Runs once before the class is first used, so every test sees all four definitions in the
		/// factory's repositories.
		/// </summary>
		static BrokerTests()
		{
			foreach (string domain in new string[] { Domain, Pets, Orders, Items })
			{
				BrokerFactory.AddRepository(new DomainsRepository(new JByteArrayInputStream(Encoding.UTF8.GetBytes(domain))));
			}
		}

		/// <summary>
		/// Drops the table in its own committed unit and closes the channel, so the broker built on
		/// the returned config starts without rows left by earlier tests.
		/// </summary>
		private static ADOConfig ConfigWithoutTable(string table)
		{
			ADOConfig config = TestDatabase.NewConfig();
			StoreChannelUnit unit = config.OpenStoreChannel().CheckOut(true);
			unit.ExecuteCommand("drop table if exists " + table);
			unit.Commit(null);
			unit.Release();
			config.CloseStoreChannel();
			return config;
		}

		/// <summary>
		/// Creates the holder through the broker so it has the Person shape; oid is left unset.
		/// </summary>
		private static DataHolder Person(Broker broker, string name, int age)
		{
			DataHolder dh = broker.NewInstance("Person");
			dh.Set("name", name);
			dh.Set("age", age);
			return dh;
		}

		[Fact]
		public void DbmsBrokerStoresQueriesUpdatesAndRemoves()
		{
			ADOConfig config = ConfigWithoutTable("t_person");

			Broker broker = BrokerFactory.NewInstance("people", config);
			broker.Initialize();
			DataHolder ann = Person(broker, "Ann", 31);
			JArrayList people = new JArrayList();
			people.Add(ann);
			people.Add(Person(broker, "Bob", 45));
			// The apostrophe checks that string values reach the database correctly quoted.
			people.Add(Person(broker, "O'Hara", 52));
			broker.Store(people);
			Assert.Equal(3, broker.ReadAll("Person").Size());

			// Age above 40 matches Bob (45) and O'Hara (52), hence a count of 2.
			SimpleQuery query = broker.BuildQuery("Person", new GTCriterion("age", 40));
			Assert.Equal(2, query.Count());
			IJList found = broker.BuildQuery("Person", new EQCriterion("name", "O'Hara")).ReadAll();
			Assert.Equal(52, ((DataHolder) found.Get(0)).GetInt("age"));

			ann.Set("age", 32);
			broker.Update(ann);
			// Matches only if the update reached the stored row; the old age 31 would give no
			// result.
			found = broker.BuildQuery("Person", new ANDCriterion(new EQCriterion("name", "Ann"), new EQCriterion("age", 32))).ReadAll();
			Assert.Equal(1, found.Size());

			// Removes the holder returned by the query, leaving 3 - 1 = 2 rows.
			broker.Remove(found.Get(0));
			Assert.Equal(2, broker.ReadAll("Person").Size());
			// A value that is not a DataHolder is refused with DomainBrokerException.
			Assert.Throws<DomainBrokerException>(() => broker.Store("not a data holder"));
			broker.Close();
		}

		[Fact]
		public void DbmsBrokerOrdersAQueryWithoutCriterion()
		{
			Broker broker = BrokerFactory.NewInstance("people", ConfigWithoutTable("t_person"));
			broker.Initialize();
			JArrayList people = new JArrayList();
			people.Add(Person(broker, "Bob", 45));
			people.Add(Person(broker, "Ann", 31));
			people.Add(Person(broker, "Cy", 52));
			broker.Store(people);
			JArrayList order = new JArrayList();
			order.Add(new OrderByDesc("name"));
			// A null criterion selects every row; descending by name gives Cy, Bob, Ann.
			IJList found = broker.BuildQuery("Person", null, order).ReadAll();
			Assert.Equal("Cy", ((DataHolder) found.Get(0)).GetString("name"));
			Assert.Equal("Ann", ((DataHolder) found.Get(2)).GetString("name"));
			broker.Close();
		}

		[Fact]
		public void DbmsBrokerRemovesByKeyWhenTheKeyIsNotTheFirstProperty()
		{
			ADOConfig config = ConfigWithoutTable("t_pet");

			Broker broker = BrokerFactory.NewInstance("pets", config);
			broker.Initialize();
			// Neither pet gets an oid set by the test.
			DataHolder rex = broker.NewInstance("Pet");
			rex.Set("name", "Rex");
			DataHolder tom = broker.NewInstance("Pet");
			tom.Set("name", "Tom");
			JArrayList pets = new JArrayList();
			pets.Add(rex);
			pets.Add(tom);
			broker.Store(pets);

			// Only Tom remaining shows that the delete matched rex's key oid, not the first
			// declared property.
			broker.Remove(rex);
			IJList left = broker.ReadAll("Pet");
			Assert.Equal(1, left.Size());
			Assert.Equal("Tom", ((DataHolder) left.Get(0)).GetString("name"));
			broker.Close();
		}

		[Fact]
		public void UnknownDomainIsRefused()
		{
			// The factory refuses a domain name found in no registered repository.
			DomainBrokerException e = Assert.Throws<DomainBrokerException>(() => BrokerFactory.NewInstance("nobody", TestDatabase.NewConfig()));
			Assert.StartsWith("No definitions for domain nobody in the repositories", e.Message);
		}

		[Fact]
		public void XmlBrokerWritesHoldersThatItReadsBack()
		{
			JByteArrayOutputStream output = new JByteArrayOutputStream();
			// The writer is closed before its bytes are read back.
			Broker writer = BrokerFactory.NewInstance("people", new XMLConfig(output));
			writer.Initialize();
			writer.Store(Person(writer, "Ann", 31));
			writer.Close();

			Broker reader = BrokerFactory.NewInstance("people", new XMLConfig(new JByteArrayInputStream(output.ToByteArray())));
			reader.Initialize();
			IJList all = reader.ReadAll("Person");
			Assert.Equal("Ann", ((DataHolder) all.Get(0)).GetString("name"));
			// The XML broker rejects Remove with NotSupportedException.
			Assert.Throws<NotSupportedException>(() => reader.Remove(all.Get(0)));
		}

		/// <summary>
		/// The writer is never closed, so callers rely on Store alone having put the whole document
		/// into the stream.
		/// </summary>
		private static IJList StoreAndReadBack(string domain, object holders, string name)
		{
			JByteArrayOutputStream output = new JByteArrayOutputStream();
			Broker writer = BrokerFactory.NewInstance(domain, new XMLConfig(output));
			writer.Initialize();
			writer.Store(holders);
			Broker reader = BrokerFactory.NewInstance(domain, new XMLConfig(new JByteArrayInputStream(output.ToByteArray())));
			reader.Initialize();
			return reader.ReadAll(name);
		}

		private static DataHolder Holder(string name, string property, string value)
		{
			// The group name "shop" serves as a domain here, giving a broker that can create both
			// Order and Item holders; the XMLConfig has no stream.
			DataHolder dh = BrokerFactory.NewInstance("shop", new XMLConfig()).NewInstance(name);
			dh.Set(property, value);
			return dh;
		}

		[Fact]
		public void XmlBrokerReadsOneHolderBackUnderItsMappedElement()
		{
			// Stored under the mapped element purchase, yet read back by the object name Order.
			IJList all = StoreAndReadBack("orders", Holder("Order", "buyer", "Cy"), "Order");
			Assert.Equal("Cy", ((DataHolder) all.Get(0)).GetString("buyer"));
		}

		[Fact]
		public void XmlBrokerWritesAListToAStreamAsOneDocument()
		{
			JArrayList orders = new JArrayList();
			orders.Add(Holder("Order", "buyer", "Cy"));
			orders.Add(Holder("Order", "buyer", "Di"));
			// Both holders come back in the order stored, with Di second.
			IJList all = StoreAndReadBack("orders", orders, "Order");
			Assert.Equal(2, all.Size());
			Assert.Equal("Di", ((DataHolder) all.Get(1)).GetString("buyer"));
		}

		[Fact]
		public void XmlBrokerMapsADomainWithoutXmlDefinitionByObjectNames()
		{
			// Item has no XML map, so storing and reading rely on elements named after the object.
			IJList all = StoreAndReadBack("shop", Holder("Item", "sku", "A1"), "Item");
			Assert.Equal("A1", ((DataHolder) all.Get(0)).GetString("sku"));
		}

		[Fact]
		public void DbmsBrokerStoresAListAfterAListThatFailed()
		{
			ADOConfig config = ConfigWithoutTable("t_person");

			Broker broker = BrokerFactory.NewInstance("people", config);
			broker.Initialize();
			JArrayList failing = new JArrayList();
			failing.Add(Person(broker, "Ann", 31));
			// Longer than the 255 characters of its column, so the database refuses it.
			failing.Add(Person(broker, new string('x', 300), 40));
			// The second holder makes the whole Store call fail.
			Assert.ThrowsAny<Exception>(() => broker.Store(failing));
			JArrayList next = new JArrayList();
			next.Add(Person(broker, "Bob", 45));
			// The same broker must still accept a new list after the failure.
			broker.Store(next);
			broker.Close();

			// A new broker on a fresh config reads through its own connection, not the writer's.
			Broker reader = BrokerFactory.NewInstance("people", TestDatabase.NewConfig());
			reader.Initialize();
			IJList all = reader.ReadAll("Person");
			// Only Bob is present, so Ann from the failed list was not kept either.
			Assert.Equal(1, all.Size());
			Assert.Equal("Bob", ((DataHolder) all.Get(0)).GetString("name"));
			reader.Close();
		}
	}
}
