/*
 * Tests a WebServiceClient built from the test WSDL against a local QuoteService, covering a
 * normal reply, a message set from text, a SOAP fault sent with status 500 and a plain-text HTTP
 * error. Client reads the WSDL with the service's own URL as its address and takes the QuoteSoap
 * port of QuoteService and its GetQuote operation. Call sends the fixed GetQuote request and
 * returns the reply as a DOM.
 */
using System;
using System.Xml;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using Xunit;

namespace BrileRix.Tests.Wsutility {
	public class SoapClientTests {
		private static readonly string REQUEST =
			QuoteService.Envelope("<q:GetQuote xmlns:q='" + QuoteService.NS + "'><q:symbol>ACME</q:symbol></q:GetQuote>");

		private static WebServiceClient Client(QuoteService service) {
			WSDLReader reader = QuoteService.Read(QuoteService.Wsdl(service.Url));
			Port port = reader.GetService(new QName(QuoteService.NS, "QuoteService")).GetPort("QuoteSoap");
			return new WebServiceClient(WSClient.CreateEndpoint(new WSDLDestination(port, port.FindOperationBaseName("GetQuote"))));
		}

		/// <summary>Calls GetQuote on the port the WSDL gives for the service.</summary>
		private static XmlDocument Call(QuoteService service) {
			return Client(service).Call(new HTTPSession(), DocumentInstanceFactory.Create(REQUEST, false)).GetDOM();
		}

		/// <summary>
		/// The one-argument GetElementsByTagName matches the qualified name, so the unprefixed
		/// faultcode and faultstring of a fault are found this way.
		/// </summary>
		private static string Text(XmlDocument doc, string localName) {
			return doc.GetElementsByTagName(localName)[0].InnerText;
		}

		[Fact]
		public void CallsTheServiceThatTheWsdlDescribes() {
			using (QuoteService service = new QuoteService(200, "text/xml; charset=utf-8",
					QuoteService.Envelope("<q:GetQuoteResponse xmlns:q='" + QuoteService.NS + "'><q:price>42.5</q:price></q:GetQuoteResponse>"))) {
				XmlDocument reply = Call(service);

				Assert.Equal("42.5", reply.GetElementsByTagName("price", QuoteService.NS)[0].InnerText);
				// The SOAPAction comes from the WSDL's soap:operation and is sent in double
				// quotes.
				Assert.Equal("\"urn:test:quote#GetQuote\"", service.ReceivedSoapAction);
				Assert.Contains("ACME", service.ReceivedBody);
			}
		}

		[Fact]
		public void SendsAMessageSetFromText() {
			using (QuoteService service = new QuoteService(200, "text/xml; charset=utf-8",
					QuoteService.Envelope("<q:GetQuoteResponse xmlns:q='" + QuoteService.NS + "'><q:price>7</q:price></q:GetQuoteResponse>"))) {
				// As the monitoring ping sends its message: the text goes out as UTF-8.
				WebServiceClient client = Client(service);
				HTTPSession session = new HTTPSession();
				WSMessage message = client.CreateMessage(session);
				message.SetContentString(REQUEST);
				WSMessage reply = client.Call(session, message);

				Assert.Null(reply.GetError());
				Assert.Equal("7", reply.GetContentDocument().GetDOM().GetElementsByTagName("price", QuoteService.NS)[0].InnerText);
				Assert.Contains("ACME", service.ReceivedBody);
			}
		}

		[Fact]
		public void ReturnsTheSoapFaultTheServiceAnswers() {
			string fault = QuoteService.Envelope("<soapenv:Fault><faultcode>soapenv:Client</faultcode>"
				+ "<faultstring>unknown symbol</faultstring></soapenv:Fault>");
			// With status 500 and an XML fault body, the fault envelope itself comes back as the
			// reply document.
			using (QuoteService service = new QuoteService(500, "text/xml; charset=utf-8", fault)) {
				XmlDocument reply = Call(service);

				Assert.Equal("soapenv:Client", Text(reply, "faultcode"));
				Assert.Equal("unknown symbol", Text(reply, "faultstring"));
			}
		}

		[Fact]
		public void TurnsAnHttpErrorWithoutXmlIntoAFault() {
			// A 503 with a text/plain body carries no envelope, so the reply is a fault whose code
			// contains FAULTCODE_HTTP_ERROR.
			using (QuoteService service = new QuoteService(503, "text/plain", "down for maintenance")) {
				XmlDocument reply = Call(service);

				Assert.Contains(SOAPBrokerException.FAULTCODE_HTTP_ERROR, Text(reply, "faultcode"));
			}
		}
	}
}
