/*
 * Drives the Deployer against an in-process ExmManagementServer on port 8095: deploying and
 * undeploying an application, and querying, updating and removing exception records. Three records
 * with ids 112, 7001 and 6990 are added before Start, and Bootstrap points the Deployer instance
 * at the server's URL. The steps build on each other: 112's status is changed and read back, and
 * the criterion id > 7000 finds only 7001. After the removals no exceptions remain.
 */
using BrileRix.DataStore.Broker.Query;
using BrileRix.Framework.Util;
using BrileRix.Stubs.ExmManagement;
using BrileRix.Wsm.Deploy;
using BrileRix.Wsm.Deploy.Impl;
using BrileRix.Wsm.Model;
using Xunit;

namespace BrileRix.Tests.Wsm
{
	public class DeployerTests
	{
		private const string Url = "http://127.0.0.1:8095/exm/brilerix/management";

		[Fact]
		public void ApplicationsAndExceptionsGoThroughTheManagementEndpoint()
		{
			using (ExmManagementServer server = new ExmManagementServer(Url))
			{
				server.AddException("<exception><id>112</id><correlation-id>41</correlation-id><type>1.NewCorrelation_Fault</type><status>Open</status>" +
					"<trigger>StockQuoteService.GetQuote.Response 2002-09-03 17:53:10-0600</trigger></exception>");
				server.AddException("<exception><id>7001</id><correlation-id>42</correlation-id><type>1.NewCorrelation_Fault</type><status>Open</status></exception>");
				server.AddException("<exception><id>6990</id><correlation-id>43</correlation-id><type>1.NewCorrelation_Fault</type><status>Open</status></exception>");
				server.Start();
				Deployer deployer = Deployer.GetInstance();
				deployer.Bootstrap(Url);

				ExceptionManager model = ModelTests.NewModel();
				ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
				Assert.Equal(app.GetFullName(), deployer.Deploy(app, model).GetFullName());
				Assert.Equal(1, deployer.FetchGroupDefns(null, model).Size());

				// With no arguments FetchExceptions gives record 112 first; that is the record
				// whose status is updated.
				ExcInstance exc = (ExcInstance) deployer.FetchExceptions().Get(0);
				exc.SetStatus(ExcInstance_Constants.STATUS_RESOLVED);
				deployer.UpdateException(exc);
				Assert.Equal(ExcInstance_Constants.STATUS_RESOLVED, deployer.FetchExcInstance(112).GetStatus());
				// Offset 0 with count -1 asks for every match of id > 7000, which is only 7001.
				IJList found = deployer.FetchExceptions(DeployOps_Constants.QUERY_ADHOC, 0, -1, new GTCriterion("id", 7000));
				Assert.Equal(1, found.Size());
				Assert.Equal(7001, ((ExcInstance) found.Get(0)).GetID());
				// Offset 1 with count 1 returns the second record, 7001, matching the order the
				// records were added.
				IJList page = deployer.FetchExceptions(DeployOps_Constants.QUERY_ADHOC, 1, 1, null);
				Assert.Equal(1, page.Size());
				Assert.Equal(7001, ((ExcInstance) page.Get(0)).GetID());
				deployer.RemoveExcInstance(6990);
				deployer.RemoveExcInstance(112);
				// The criterion removes 7001, the only record left above 7000, so none remain.
				deployer.RemoveExceptions(new GTCriterion("id", 7000));
				Assert.Equal(0, deployer.FetchExceptions().Size());

				deployer.Undeploy(app.GetIdNumber());
				Assert.Equal(0, deployer.FetchGroupDefns(null, model).Size());
				// With the application undeployed, renaming an agent is expected to fail with
				// DeploymentException.
				Assert.Throws<DeploymentException>(() => deployer.RenameAgent("agent1", "agent2"));
			}
		}
	}
}
