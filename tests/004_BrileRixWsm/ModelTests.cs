using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Wsm.Model;
using BrileRix.Xmlaccess;
using Xunit;

namespace BrileRix.Tests.Wsm
{
	public class ModelTests
	{
		internal static ExceptionManager NewModel()
		{
			ExceptionManager model = new ExceptionManager("test");
			AgentDef agent = model.CreateAgent("agent1", "http://127.0.0.1:8080/brilerix/management");
			WebServiceDef ws = new WebServiceDef("StockQuoteService", "StockQuotePort", "http://127.0.0.1:8081/stockquote?wsdl", "StockQuoteService");
			ws.SetAgent(agent);
			ws.SetConfigNS("urn:stockquote");
			ws.AddOperation(new WebServiceOperationDef("GetQuote", ws));
			model.GetWebServices().Add(ws);
			model.AddApplication(model.CreateApplication());
			return model;
		}

		[Fact]
		public void ModelIsWrittenAndLoadedBackWithItsServicesAgentsAndApplications()
		{
			ExceptionManager model = NewModel();
			JArrayList errors = new JArrayList();
			model.Validate(errors);
			Assert.Equal(0, errors.Size());

			XmlDocument doc = DocumentInstanceFactory.NewDocument();
			model.PopulateDocument(doc);
			ExceptionManager loaded = new ExceptionManager("test");
			loaded.LoadFromDocument(DocumentInstanceFactory.Create(doc, false));

			AgentDef agent = loaded.GetAgent("agent1");
			Assert.Equal("http://127.0.0.1:8080/brilerix/management", agent.GetWsdlUrlString());
			WebServiceDef ws = loaded.GetWebService("StockQuoteService");
			Assert.Same(agent, ws.GetAgent());
			Assert.Equal("StockQuotePort", ws.GetPort());
			Assert.NotNull(ws.GetWebServiceOperationDef("GetQuote"));
			Assert.Equal("NewCorrelation", ((ApplicationDef) loaded.GetApplications().Get(0)).GetFullName());

			ExceptionManager clone = loaded.CloneModel();
			Assert.NotNull(clone.FindWebServiceOperationDef("StockQuoteService", "GetQuote"));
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

		private static string ToStrings(IJList list)
		{
			string s = "";
			for (int i = 0; i < list.Size(); i++) s += list.Get(i) + "\n";
			return s;
		}
	}
}
