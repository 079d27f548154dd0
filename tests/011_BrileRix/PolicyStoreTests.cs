/*
 * Stores authorization policies in a PostgreSQL database and reads them back through an access
 * manager. The constructor builds a policyStoreConfiguration element, starts the local storekeeper
 * from it and only then takes the access manager, and Dispose stops the storekeeper again. xUnit
 * makes a new instance for each test, so each test runs against a freshly started storekeeper and
 * gets its own Service name. Policies go in through a write accessor for a group and come out by
 * target through a read accessor for the same group.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Security.PRP;
using BrileRix.Security.PRP.Storekeeper;
using Xunit;

namespace BrileRix.Tests.Security
{
	/// <summary>
	/// The authorization policy store on the PostgreSQL test database that .ci/run starts on
	/// 127.0.0.1 (BRILERIX_TEST_DB overrides the connection string): the local storekeeper is
	/// started from a policyStoreConfiguration, and policies written through a write accessor are
	/// read back by target through a read accessor. Its own table names keep it apart from the data
	/// store tests; the data table's line column has a name of its own.
	/// </summary>
	public class PolicyStoreTests : IDisposable
	{
		private const string AMF = TestKeys.AMF;
		private readonly AccessManager Manager;
		/// <summary>
		/// A new GUID per instance gives each test its own service name, so policies left in the
		/// shared database by other runs never match the targets read here.
		/// </summary>
		private readonly string Service = "urn:test:svc-" + Guid.NewGuid().ToString("N");

		public PolicyStoreTests()
		{
			string cs = Environment.GetEnvironmentVariable("BRILERIX_TEST_DB");
			// An unset or empty BRILERIX_TEST_DB both fall back to the fixed connection string
			// below.
			if (string.IsNullOrEmpty(cs))
			{
				cs = "Host=127.0.0.1;Port=5432;Database=brilerix_test;User ID=brilerix;Password=brilerix;";
			}
			// The controller is named by its full class name and gets the connection string as its
			// URL. Each table element maps the store's logical columns to real column names: the
			// entry table links a policy identifier to its target, group, data type, data type
			// version and version, and the data table stores policy data under an identifier and a
			// line number.
			XmlElement cfg = TestKeys.Element("<ap:policyStoreConfiguration xmlns:ap=\"" + AMF + "\">"
				+ "<ap:controller>BrileRix.Security.PRP.Storekeeper.DBController</ap:controller>"
				+ "<ap:controllerConfiguration><ap:driver>NpgsqlConnection</ap:driver>"
				+ "<ap:urlConnection>" + cs + "</ap:urlConnection></ap:controllerConfiguration>"
				+ "<ap:tableNames>"
				+ "<ap:groupsTable><ap:tableName>SKL_GROUPS</ap:tableName><ap:columns><ap:identifier>ID</ap:identifier><ap:name>NAME</ap:name></ap:columns></ap:groupsTable>"
				+ "<ap:entryTable><ap:tableName>SKL_PCATALOG</ap:tableName><ap:columns><ap:identifier>POLICYID</ap:identifier><ap:target>TARGET</ap:target>"
				+ "<ap:groupIdentifier>GROUPID</ap:groupIdentifier><ap:dataType>DTYPE</ap:dataType><ap:dataTypeVersion>DTYPEVERSION</ap:dataTypeVersion><ap:version>VERSION</ap:version></ap:columns></ap:entryTable>"
				+ "<ap:dataTable><ap:tableName>SKL_PDATA</ap:tableName><ap:columns><ap:identifier>ID</ap:identifier><ap:line>SEQ</ap:line><ap:data>DATA</ap:data></ap:columns></ap:dataTable>"
				+ "<ap:propertiesTable><ap:tableName>SKL_PROPERTIES</ap:tableName><ap:columns><ap:name>NAME</ap:name><ap:value>VALUE</ap:value></ap:columns></ap:propertiesTable>"
				+ "</ap:tableNames></ap:policyStoreConfiguration>");
			// The storekeeper has to be running before GetAccessManager is called, because the
			// manager is taken from the factory after the start.
			AccessManagerFactory.StartLocalStoreKeeper(SKConfig.NewInstance(cfg));
			Manager = AccessManagerFactory.GetAccessManager();
		}

		public void Dispose()
		{
			// Runs after every test, which pairs each constructor start with one stop.
			AccessManagerFactory.StopLocalStoreKeeper();
		}

		[Fact]
		public void PolicyIsStoredUpdatedAndReadBackByTarget()
		{
			// The group is checked before any accessor is taken on it, in this test and in the
			// others.
			Assert.Equal(PRPStatus_Constants.OK, Manager.CheckGroup("tests").GetStatus());
			PRPAccessor writer = Manager.GetWriteAccessor("tests");
			Policy policy = writer.NewPolicy();
			policy.SetDescription("echo needs an administrator, not ''");
			policy.GetTarget().SetTarget(Service, "echo", Target_Constants.INPUT);
			// The rule gets a description, an XPath-style expression and a mode; COND_NECESSARY is
			// what makes IsNecessary return true further down.
			policy.GetRuleList().AddRule().SetRule("administrators only", "ap:isUserInRole('admin')", Rule_Constants.COND_NECESSARY);
			Assert.Equal(PRPStatus_Constants.OK, writer.Add(policy).GetStatus());

			PRPAccessor reader = Manager.GetReadAccessor("tests");
			// The cache is cleared before each read that follows a write in this test, so the
			// values compared are the ones read back after the write.
			reader.ClearCache(true);
			PRPResult found = reader.GetPolicy(reader.NewTarget(Service, "echo", Target_Constants.INPUT));
			Assert.Equal(PRPStatus_Constants.OK, found.GetStatus());
			// Exactly one policy is expected, because Service is unique to this instance and only
			// one policy was added for the echo input target.
			Assert.Equal(1, found.Size());
			Policy stored = (Policy) found.Get(0);
			// Quotes, doubled ones too, come back as given.
			Assert.Equal("echo needs an administrator, not ''", stored.GetDescription());
			Assert.Equal("ap:isUserInRole('admin')", stored.GetRuleList().GetRule(0).GetExpression().GetAsString());
			Assert.True(stored.GetRuleList().GetRule(0).IsNecessary());

			policy.SetDescription("echo needs an operator");
			// Update rewrites the stored policy in place, so the read that follows still finds one
			// policy, now with the new description.
			Assert.Equal(PRPStatus_Constants.OK, writer.Update(policy).GetStatus());
			reader.ClearCache(true);
			Assert.Equal("echo needs an operator", ((Policy) reader.GetPolicy(reader.NewTarget(Service, "echo", Target_Constants.INPUT)).Get(0)).GetDescription());

			// A different operation on the same service is another target, and it matches no
			// policy.
			Assert.Equal(0, reader.GetPolicy(reader.NewTarget(Service, "other", Target_Constants.INPUT)).Size());
			Assert.Equal(PRPStatus_Constants.OK, writer.Remove(policy).GetStatus());
			reader.ClearCache(true);
			// After Remove the target yields zero policies and not an error status.
			Assert.Equal(0, reader.GetPolicy(reader.NewTarget(Service, "echo", Target_Constants.INPUT)).Size());
		}

		/// <summary>
		/// Builds a policy on Service for the given operation in the input phase, with one
		/// COND_SUFFICIENT rule whose expression is true().
		/// </summary>
		private Policy NewPolicy(PRPAccessor writer, string operation)
		{
			Policy policy = writer.NewPolicy();
			policy.GetTarget().SetTarget(Service, operation, Target_Constants.INPUT);
			policy.GetRuleList().AddRule().SetRule("anyone", "true()", Rule_Constants.COND_SUFFICIENT);
			return policy;
		}

		[Fact]
		public void ReadsOfAGroupFollowRemovedPoliciesAndGroups()
		{
			// A fresh group name per run lets this test remove and re-create the group without
			// touching the shared "tests" group.
			string group = "g-" + Guid.NewGuid().ToString("N");
			Assert.Equal(PRPStatus_Constants.OK, Manager.CheckGroup(group).GetStatus());
			PRPAccessor writer = Manager.GetWriteAccessor(group);
			Policy add = NewPolicy(writer, "add");
			Assert.Equal(PRPStatus_Constants.OK, writer.Add(NewPolicy(writer, "greet")).GetStatus());
			Assert.Equal(PRPStatus_Constants.OK, writer.Add(add).GetStatus());
			PRPAccessor reader = Manager.GetReadAccessor(group);
			// ListPolicies returns all policies of the group, here greet and add.
			Assert.Equal(2, reader.ListPolicies().Size());
			Assert.Equal(PRPStatus_Constants.OK, writer.Remove(add).GetStatus());
			// No cache is cleared here: the same reader sees the removal made through the writer.
			PRPResult left = reader.ListPolicies();
			Assert.Equal(1, left.Size());
			// A target as a string joins service, operation and phase with "::", for example
			// "urn:test:svc-<hex>::greet::input".
			Assert.Equal(Service + "::greet::input", ((Policy) left.Get(0)).GetTarget().GetAsString());

			// A removed group, made again, is empty and takes the same policy once more.
			Assert.Equal(PRPStatus_Constants.OK, Manager.RemoveGroup(group).GetStatus());
			Assert.Equal(PRPStatus_Constants.OK, Manager.CheckGroup(group).GetStatus());
			reader = Manager.GetReadAccessor(group);
			// The accessor is taken anew after the group has been re-created.
			Assert.Equal(0, reader.GetPolicy(reader.NewTarget(Service, "greet", Target_Constants.INPUT)).Size());
			writer = Manager.GetWriteAccessor(group);
			Assert.Equal(PRPStatus_Constants.OK, writer.Add(NewPolicy(writer, "greet")).GetStatus());
			Manager.RemoveGroup(group);
		}

		[Fact]
		public void ImportedPolicyKeepsItsTargetUnderAnyPrefix()
		{
			// The export uses the prefix p instead of ap; only the namespace decides how it is
			// read. The target's phase is given as 1, and the assertion below expects it to come
			// back as the input phase.
			string export = "<p:policyStoreExport xmlns:p=\"" + AMF + "\"><p:policies><p:policyType>brilerix</p:policyType><p:version>1.1</p:version>"
				+ "<p:policy><p:group>imported</p:group><p:target><p:name>" + Service + "</p:name><p:operation>greet</p:operation><p:phase>1</p:phase></p:target>"
				+ "<p:rule><p:description>anyone</p:description><p:mode>100</p:mode><p:xpath pattern=\"true()\"/></p:rule></p:policy></p:policies></p:policyStoreExport>";
			PRPResult imported = PRPResult.ImportPolicy(new JByteArrayInputStream(Encoding.UTF8.GetBytes(export)));
			Assert.Equal(Service + "::greet::input", ((Policy) imported.Get(0)).GetTarget().GetAsString());
		}

		[Fact]
		public void ReadAccessorCannotChangePolicies()
		{
			Assert.Equal(PRPStatus_Constants.OK, Manager.CheckGroup("tests").GetStatus());
			PRPAccessor reader = Manager.GetReadAccessor("tests");
			// A read accessor refuses to create a policy at all, with a PRPException.
			Assert.Throws<PRPException>(() => reader.NewPolicy());
		}
	}
}
