/*
 * Checks the web-service management model. A helper builds a model of one agent, one service bound
 * to that agent with one operation, and one default application, and the tests add SQL, HTTP,
 * XPath and computed properties to it. Round-tripping writes the model into an XmlDocument and
 * loads it into a fresh model, whose services, agents and applications must resolve again.
 * Validation collects messages into a list, which ToStrings joins for exact comparison.
 */
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Wsm.Model;
using BrileRix.Xmlaccess;
using Xunit;

namespace BrileRix.Tests.Wsm
{
	public class ModelTests
	{
		/// <summary>
		/// Internal so that other test classes can start from the same model. The null-agent test
		/// below shows that validation needs the agent set here.
		/// </summary>
		internal static ExceptionManager NewModel()
		{
			ExceptionManager model = new ExceptionManager("test");
			AgentDef agent = model.CreateAgent("agent1", "http://127.0.0.1:8080/brilerix/management");
			WebServiceDef ws = new WebServiceDef("StockQuoteService", "StockQuotePort", "http://127.0.0.1:8081/stockquote?wsdl", "StockQuoteService");
			ws.SetAgent(agent);
			ws.SetConfigNS("urn:stockquote");
			ws.AddOperation(new WebServiceOperationDef("GetQuote", ws));
			model.GetWebServices().Add(ws);
			// CreateApplication gives the default application, which the round-trip test finds
			// again under the full name NewCorrelation.
			model.AddApplication(model.CreateApplication());
			return model;
		}

		[Fact]
		public void ModelIsWrittenAndLoadedBackWithItsServicesAgentsAndApplications()
		{
			ExceptionManager model = NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			SQLStatementDef sql = new SQLStatementDef();
			sql.SetId("custLimit");
			sql.SetStatement("select credit_limit from customer where id = 7");
			app.AddSQLStatement(sql);
			// The SQL context property refers to the statement object, and after loading the
			// statement is found again through its id custLimit.
			app.AddContextPropertyDef(new SQLContextPropertyDef("limit", sql));
			HTTPMessageDef http = new HTTPMessageDef();
			http.SetId("rate");
			http.SetUrl("http://127.0.0.1:8080/rate");
			app.AddHTTPMessage(http);
			HTTPContextPropertyDef rate = new HTTPContextPropertyDef("rateVal", http);
			rate.SetXPath("/r/v");
			app.AddContextPropertyDef(rate);
			JArrayList errors = new JArrayList();
			// Validation must return no messages before writing, so a failure here points at the
			// model rather than at the round trip.
			model.Validate(errors);
			Assert.Equal(0, errors.Size());

			XmlDocument doc = DocumentInstanceFactory.NewDocument();
			model.PopulateDocument(doc);
			ExceptionManager loaded = new ExceptionManager("test");
			// The written document is wrapped for the loader and read into a fresh model of the
			// same name, so the two models share nothing except through XML.
			loaded.LoadFromDocument(DocumentInstanceFactory.Create(doc, false));

			AgentDef agent = loaded.GetAgent("agent1");
			Assert.Equal("http://127.0.0.1:8080/brilerix/management", agent.GetWsdlUrlString());
			WebServiceDef ws = loaded.GetWebService("StockQuoteService");
			// Same, not Equal: the loaded service's agent reference resolves to the very object
			// that the loaded model returns by name.
			Assert.Same(agent, ws.GetAgent());
			Assert.Equal("StockQuotePort", ws.GetPort());
			Assert.NotNull(ws.GetWebServiceOperationDef("GetQuote"));
			ApplicationDef loadedApp = (ApplicationDef) loaded.GetApplications().Get(0);
			Assert.Equal("NewCorrelation", loadedApp.GetFullName());
			Assert.Equal("select credit_limit from customer where id = 7", loadedApp.FindSQLStatement("custLimit").GetStatement());
			Assert.Equal("http://127.0.0.1:8080/rate", loadedApp.FindHTTPMessage("rate").GetUrl());
			// Both properties added above come back: the SQL one and the HTTP one with its XPath.
			Assert.Equal(2, loadedApp.GetContextProperties().Size());

			// The clone must still find the operation by service name and operation name.
			ExceptionManager clone = loaded.CloneModel();
			Assert.NotNull(clone.FindWebServiceOperationDef("StockQuoteService", "GetQuote"));
		}

		[Fact]
		public void ApplicationMadeWithANameAndDescriptionIsWritten()
		{
			ExceptionManager model = new ExceptionManager("test");
			model.AddApplication(new ApplicationDef("Orders", "order checks"));
			XmlDocument doc = DocumentInstanceFactory.NewDocument();
			model.PopulateDocument(doc);
			Assert.Contains("name=\"Orders\" description=\"order checks\"", doc.OuterXml);
		}

		[Fact]
		public void ServiceWithoutAgentFailsValidation()
		{
			ExceptionManager model = NewModel();
			model.GetWebService("StockQuoteService").SetAgent(null);
			JArrayList errors = new JArrayList();
			model.Validate(errors);
			Assert.Contains("Web service StockQuoteService has a null agent reference", ToStrings(errors));
		}

		[Fact]
		public void QualifiedNamesResolveAndAResponseKeyIsReportedForARequestTrigger()
		{
			ExceptionManager model = NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			// The model factory builds a context for the GetQuote operation inside the
			// application.
			WSOpContextDef context = model.GetModelFactory().NewContextInstance(app, model.FindWebServiceOperationDef("StockQuoteService", "GetQuote"));
			app.AddContext(context);
			XPathContextPropertyDef symbol = new XPathContextPropertyDef("symbol", context, "//*[local-name()='symbol']", "request");
			context.AddProperty(symbol);
			XPathContextPropertyDef price = new XPathContextPropertyDef("requestPrice", context, "//*[local-name()='price']", "response");
			context.AddProperty(price);
			// A property's full name is service, operation, phase and name joined with dots, so
			// the response phase is part of the lookup key.
			Assert.Same(price, context.FindProperty("StockQuoteService.GetQuote.response.requestPrice"));
			// The trigger is evaluated on the request message, while one of the correlation maps
			// below is keyed on a response property.
			context.AddTriggerCondition(new TriggerRuleDef("Ibm", "symbol == 'IBM'", context, "request", "Ibm"));
			// The map keyed on the request comes first, the one keyed on the response last.
			foreach (XPathContextPropertyDef key in new XPathContextPropertyDef[] { symbol, price })
			{
				CorrelationSet set = new CorrelationSet();
				set.SetName("by" + key.GetFullName());
				set.AddCorrelationProperty("key", "xsd:string");
				app.AddCorrelationSet(set);
				CorrelationMap map = new CorrelationMap(context, set);
				map.AddCorrelationProperty(key);
				context.AddCorrelationMap(map);
			}
			JArrayList errors = new JArrayList();
			model.Validate(errors);
			// Only the response-keyed map yields an error. ToStrings adds a newline after the one
			// message, which is why the expected string ends with one.
			Assert.Equal("Operation  StockQuoteService.GetQuote: Cannot trigger condition evaluation on a request message if the correlation key is defined on the response\n", ToStrings(errors));
		}

		[Fact]
		public void AVariableInAComputedExpressionNamesTheReferencedProperty()
		{
			ExceptionManager model = NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			app.AddContextPropertyDef(new ComputedContextPropertyDef("price", "2"));
			ComputedContextPropertyDef total = new ComputedContextPropertyDef("total", "price");
			app.AddContextPropertyDef(total);
			// Dependencies are declared against the application, where price is already defined.
			total.DeclareDependencies(app);
			// The test expects the evaluated expression to give the name of the referenced
			// property, "price", not its defined value "2".
			Assert.Equal("price", total.GetCompiledExpression().Evaluate().GetAsString());
		}

		[Fact]
		public void ChangingThePhaseRenamesTheMessageProperty()
		{
			MsgCxtPropertyDef symbol = new MsgCxtPropertyDef("symbol", "StockQuoteService", "GetQuote", "request");
			Assert.Equal("StockQuoteService.GetQuote.request.symbol", symbol.GetQualifiedName());
			Assert.Equal("StockQuoteService.GetQuote.request", symbol.GetMessageName());
			// The phase is part of the qualified name, so changing it renames the property.
			symbol.SetPhase("response");
			Assert.Equal("StockQuoteService.GetQuote.response.symbol", symbol.GetQualifiedName());
			// With the fault code, the message name ends in fault and no longer carries request or
			// response.
			symbol.SetPhaseCode(MsgCxtPropertyDef.APP_MSG_FAULT);
			Assert.Equal("StockQuoteService.GetQuote.fault", symbol.GetMessageName());
		}

		/// <summary>
		/// Each element is written with a trailing newline. An empty list gives the empty string,
		/// and one message gives that message followed by "\n".
		/// </summary>
		private static string ToStrings(IJList list)
		{
			string s = "";
			for (int i = 0; i < list.Size(); i++) s += list.Get(i) + "\n";
			return s;
		}
	}
}
