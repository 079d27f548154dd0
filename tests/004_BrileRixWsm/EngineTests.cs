/*
 * Tests the exception engine by loading a model with one trigger rule and feeding it request and
 * response pairs for StockQuoteService.GetQuote. Each test takes the model from
 * ModelTests.NewModel and adds a GetQuote context, usually with XPath properties on it. Load
 * registers the rule on that context and on an exception template, then serializes the model into
 * the engine. ProcessMsg evaluates the rule; Raised checks that exactly one exception with the
 * rule's template name is pending, and ClearException removes it. Every test gets the engine by
 * the same name, "engine-test", and several call ClearExceptions before processing.
 */
using System.Text;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Wsm.Model;
using BrileRix.Wsm.Runtime;
using BrileRix.Xmlaccess;
using Xunit;

namespace BrileRix.Tests.Wsm
{
	public class EngineTests
	{
		/// <summary>
		/// Request, Fault and Response are the envelopes the tests send; tests change Request with
		/// Replace to swap the symbol, add a qty element or add an attribute.
		/// </summary>
		private const string Request =
			"<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/'><soapenv:Body>" +
			"<GetQuote xmlns='urn:stockquote'><symbol>IBM</symbol></GetQuote></soapenv:Body></soapenv:Envelope>";
		private const string Fault =
			"<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/'><soapenv:Body>" +
			"<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>no quote</faultstring></soapenv:Fault></soapenv:Body></soapenv:Envelope>";
		private const string Response =
			"<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/'><soapenv:Body>" +
			"<GetQuoteResponse xmlns='urn:stockquote'><price>1.5</price></GetQuoteResponse></soapenv:Body></soapenv:Envelope>";

		/// <summary>
		/// Wraps the XML as a message with the given timestamp; the fault flag is set separately
		/// from the envelope's content.
		/// </summary>
		private static MsgBundle Message(string xml, long time, bool fault)
		{
			MsgBundle bundle = new MsgBundle(DocumentInstanceFactory.Create(Encoding.UTF8.GetBytes(xml), false), time, null);
			bundle.SetFault(fault);
			return bundle;
		}

		private static WSOpContextDef QuoteContext(ExceptionManager model, ApplicationDef app)
		{
			// The context ties GetQuote's operation definition to the application, so rules and
			// properties added to it apply to that operation.
			WSOpContextDef context = model.GetModelFactory().NewContextInstance(app, model.FindWebServiceOperationDef("StockQuoteService", "GetQuote"));
			app.AddContext(context);
			return context;
		}

		/// <summary>The rule raises the exception its template names; the engine is loaded with both.</summary>
		private static ExceptionEngine Load(ExceptionManager model, ApplicationDef app, WSOpContextDef context, TriggerRuleDef rule)
		{
			context.AddTriggerCondition(rule);
			// The template takes its name from the rule, so the exception raised carries the name
			// Raised checks.
			ExceptionTemplate template = new ExceptionTemplate(app.GetIdNumber(), rule.GetExcTemplName(), "");
			template.AddTriggerCondition(rule);
			app.AddExceptionHandler(template);
			XmlDocument doc = DocumentInstanceFactory.NewDocument();
			// The engine is loaded from a document serialized out of the model, so all rules,
			// properties and templates must be added before Load is called.
			model.PopulateDocument(doc);
			ExceptionEngine engine = ExceptionEngine.GetInstance("engine-test");
			engine.LoadFromDocument(DocumentInstanceFactory.Create(doc, false), 1, 1);
			return engine;
		}

		private static ExceptionInstance Raised(ExceptionEngine engine, string name)
		{
			IJList exceptions = engine.GetExceptions();
			// Exactly one exception must be pending at this point.
			Assert.Equal(1, exceptions.Size());
			Assert.Equal(name, ((ExceptionInstance) exceptions.Get(0)).GetTemplateName());
			return (ExceptionInstance) exceptions.Get(0);
		}

		[Fact]
		public void FaultTriggerRaisesAnExceptionThatItsConfirmationConfirmsUntilCleared()
		{
			ExceptionManager model = ModelTests.NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			WSOpContextDef context = QuoteContext(model, app);
			TriggerRuleDef rule = new TriggerRuleDef("QuoteFault", "fault.exists", context, "fault", "QuoteFault");
			ExceptionEngine engine = Load(model, app, context, rule);
			// A normal response raises nothing, and GetExceptions gives null rather than an empty
			// list when nothing is pending.
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request, 1, false), Message(Response, 2, false));
			Assert.Null(engine.GetExceptions());

			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request, 3, false), Message(Fault, 4, true));
			ExceptionInstance raised = Raised(engine, "QuoteFault");
			// The runtime application instance for the faulting exchange is the first one found in
			// the engine's model.
			Application instance = (Application) ((ApplicationRuntimeDef) engine.GetModel().GetApplications().Get(0)).FindAppIns(null).Get(0);
			// The confirmation answer pairs the rule's expression with its value, and asking does
			// not clear the exception, as the count checked next shows.
			Assert.Equal("fault.exists{true}", engine.IsExceptionConfirmed(instance, "StockQuoteService", "GetQuote", 4, rule.GetFullName()));
			Assert.Equal(1, engine.GetExceptions().Size());
			engine.ClearException(raised);
			Assert.Null(engine.GetExceptions());
		}

		/// <summary>
		/// The XPath matches elements by local name, ignoring the namespace the quote elements
		/// carry.
		/// </summary>
		private static XPathContextPropertyDef Property(WSOpContextDef context, string name, string element, string phase)
		{
			XPathContextPropertyDef property = new XPathContextPropertyDef(name, context, "//*[local-name()='" + element + "']", phase);
			context.AddProperty(property);
			return property;
		}

		[Fact]
		public void UncorrelatedExchangesGetInstancesOfTheirOwnThatExpire()
		{
			ExceptionManager model = ModelTests.NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			// With a timeout of 1, instances from the exchanges at times 1 to 3 expire once a
			// message at time 3600000 arrives.
			app.SetAppTimeout(1);
			WSOpContextDef context = QuoteContext(model, app);
			Property(context, "symbolVal", "symbol", "request");
			ExceptionEngine engine = Load(model, app, context, new TriggerRuleDef("Msft", "symbolVal == 'MSFT'", context, "request", "Msft"));
			engine.ClearExceptions(null);
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request, 1, false), Message(Response, 2, false));
			// A second request in the same millisecond is an exchange of its own.
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request.Replace("IBM", "MSFT"), 1, false), Message(Response, 3, false));
			// Only the MSFT request matches the rule, so exactly one exception is raised.
			engine.ClearException(Raised(engine, "Msft"));
			// The context has no key property, so the two exchanges make two instances.
			Assert.Equal(2, engine.FindAppIns(app.GetIdNumber(), null).Size());
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request, 3600000, false), Message(Response, 3600001, false));
			// The old instances have expired, leaving only the instance of the exchange just
			// processed.
			Assert.Equal(1, engine.FindAppIns(app.GetIdNumber(), null).Size());
			// Reset drops every instance.
			engine.Reset();
			Assert.Equal(0, engine.FindAppIns(app.GetIdNumber(), null).Size());
		}

		[Fact]
		public void ValueTooLargeForADoubleIsInfinite()
		{
			ExceptionManager model = ModelTests.NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			WSOpContextDef context = QuoteContext(model, app);
			// sku reads the symbol element; "8E310" parses as 8×10^310, beyond the range of a
			// double, so the value is stored as positive infinity.
			Property(context, "sku", "symbol", "request");
			ExceptionEngine engine = Load(model, app, context, new TriggerRuleDef("OddSku", "sku == '8E310'", context, "request", "OddSku"));
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request.Replace("IBM", "8E310"), 1, false), Message(Response, 2, false));
			Application instance = (Application) engine.FindAppIns(app.GetIdNumber(), null).Get(0);
			// The property is addressed by service, operation, phase and property name joined with
			// dots.
			Assert.Equal(double.PositiveInfinity, ((JDouble) instance.GetContextProperty("StockQuoteService.GetQuote.request.sku").GetValue()).DoubleValue());
		}

		[Fact]
		public void LaterExchangeOfAnInstanceGivesItsRequestWithItsFraction()
		{
			ExceptionManager model = ModelTests.NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			WSOpContextDef context = QuoteContext(model, app);
			// symbol is the key property, so both IBM requests go to the same instance.
			context.DesignateKeyProperty(Property(context, "symbol", "symbol", "request"), false);
			Property(context, "qtyVal", "qty", "request");
			ExceptionEngine engine = Load(model, app, context, new TriggerRuleDef("BigQty", "qtyVal > 12.5", context, "request", "BigQty"));
			engine.ClearExceptions(null);
			// qty 6 is not above 12.5, so nothing is raised.
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request.Replace("</symbol>", "</symbol><qty>6</qty>"), 1, false), Message(Response, 2, false));
			Assert.Null(engine.GetExceptions());
			// The second exchange of the same instance is tested with its own request value of
			// 12.7, fraction included, which is above 12.5.
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request.Replace("</symbol>", "</symbol><qty>12.7</qty>"), 3, false), Message(Response, 4, false));
			engine.ClearException(Raised(engine, "BigQty"));
		}

		[Fact]
		public void AttributeKeysTheInstanceAndGivesTheValueThatATriggerTests()
		{
			ExceptionManager model = ModelTests.NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			WSOpContextDef context = QuoteContext(model, app);
			// The XPath selects the exchange attribute of symbol, which serves both as the key and
			// as the value the rule compares.
			XPathContextPropertyDef exchange = new XPathContextPropertyDef("exchange", context, "//*[local-name()='symbol']/@exchange", "request");
			context.AddProperty(exchange);
			context.DesignateKeyProperty(exchange, false);
			ExceptionEngine engine = Load(model, app, context, new TriggerRuleDef("Nyse", "exchange == 'NYSE'", context, "request", "Nyse"));
			engine.ClearExceptions(null);
			// The attribute value has spaces around NYSE, yet the rule must fire, so the value is
			// compared without those spaces.
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request.Replace("<symbol>", "<symbol exchange=' NYSE '>"), 1, false), Message(Response, 2, false));
			engine.ClearException(Raised(engine, "Nyse"));
		}

		[Fact]
		public void EcmaScriptPropertyGivesTheValueThatATriggerTests()
		{
			ExceptionManager model = ModelTests.NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			WSOpContextDef context = QuoteContext(model, app);
			// The ECMAScript walks the request by element names, with [0] taking the first match,
			// then reads the text and lower-cases it, so IBM becomes "ibm".
			ComputedContextPropertyDef symbol = new ComputedContextPropertyDef("quoteSymbol",
				"ctx.StockQuoteService.GetQuote.request[0].Body[0].GetQuote[0].symbol[0].text().toLowerCase()");
			symbol.SetECMAScript(true);
			// This property is defined on the application, not on the context.
			app.AddContextPropertyDef(symbol);
			TriggerRuleDef rule = new TriggerRuleDef("IbmQuoted", "quoteSymbol == \"ibm\"", context, "request", "IbmQuoted");
			ExceptionEngine engine = Load(model, app, context, rule);
			engine.ClearExceptions("IbmQuoted");
			// No response is passed; the rule's phase is request, so the request alone must raise
			// the exception.
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request, 1, false), null);
			engine.ClearException(Raised(engine, "IbmQuoted"));
		}

		[Fact]
		public void EcmaScriptRuleReturningTrueRaisesItsException()
		{
			ExceptionManager model = ModelTests.NewModel();
			ApplicationDef app = (ApplicationDef) model.GetApplications().Get(0);
			WSOpContextDef context = QuoteContext(model, app);
			TriggerRuleDef rule = new TriggerRuleDef("IbmRequested",
				"ctx.StockQuoteService.GetQuote.request[0].Body[0].GetQuote[0].symbol[0].text() == 'IBM'", context, "request", "IbmRequested");
			// Here the rule's condition itself is ECMAScript, comparing the symbol text taken from
			// the request.
			rule.SetECMAScript(true);
			ExceptionEngine engine = Load(model, app, context, rule);
			engine.ClearExceptions("IbmRequested");
			engine.ProcessMsg("StockQuoteService", "GetQuote", Message(Request, 1, false), null);
			engine.ClearException(Raised(engine, "IbmRequested"));
		}
	}
}
