using System;
using System.Xml;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Wsdl.Converters;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using Xunit;

namespace BrileRix.Tests.Wsutility {
	public class SoapConverterTests {
		[Fact]
		public void ConvertsAnAbstractDocumentToASoapEnvelopeAndBack() {
			WSDLReader reader = QuoteService.Read(QuoteService.Wsdl("http://127.0.0.1:1/quote"));
			Port port = reader.GetService(new QName(QuoteService.NS, "QuoteService")).GetPort("QuoteSoap");
			Phase input = port.FindOperationBaseName("GetQuote").GetOperation().GetInput();
			Converter converter = Converter.Create(reader, port);
			DocumentInstance abstractDoc = DocumentInstanceFactory.Create(
				"<GetQuoteIn xmlns='" + QuoteService.NS + "'><GetQuote><symbol>ACME</symbol></GetQuote></GetQuoteIn>", false);
			BasicHttpRequestMessage message = new BasicHttpRequestMessage();
			message.SetMediaType(new MimeType("text/xml; charset=UTF-8"));
			message.SetMessageContent(new BytesMessageContentCache());

			converter.ToConcrete(input, abstractDoc, message);

			XmlDocument envelope = DocumentInstanceFactory.Create(message.GetMessageContent().GetBytesContent(), false).GetDOM();
			XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
			ns.AddNamespace("soapenv", QuoteService.SOAP_ENV);
			ns.AddNamespace("q", QuoteService.NS);
			Assert.Equal("ACME", envelope.SelectSingleNode("/soapenv:Envelope/soapenv:Body/q:GetQuote/q:symbol", ns).InnerText);

			XmlElement back = converter.ToAbstract(input, message).GetDOM().DocumentElement;
			Assert.Equal("GetQuoteIn", back.LocalName);
			Assert.Equal("ACME", back.SelectSingleNode("q:GetQuote/q:symbol", ns).InnerText);
		}
	}
}
