/*
 * Exercises the HTTP and SOAP messaging layer: servlet-style request and response message
 * wrappers, header lookup, and a WSDL-driven Converter that turns an abstract message document
 * into a concrete HTTP or SOAP message and back. The converter tests follow one flow: QuoteService
 * builds and reads a WSDL, a port is picked from the service, and the input phase of its GetQuote
 * operation is taken. Converter.Create binds to that port, ToConcrete fills a
 * BasicHttpRequestMessage, and ToAbstract reads it back. The request test builds a fake ASP.NET
 * POST, so no web server is needed.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using BrileRix.Framework.Servlet;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Wsutility.Messaging.Transports.Http.Servlet;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Wsdl.Converters;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using Xunit;

namespace BrileRix.Tests.Wsutility {
	public class SoapConverterTests {
		/// <summary>A POST with a body of the given length, as ASP.NET hands it on.</summary>
		private class Post : SimpleWorkerRequest {
			/// <summary>
			/// The test passes the body's byte count here, so the Content-Length header agrees with
			/// the stream given to JHttpServletRequest.
			/// </summary>
			private readonly int Length;
			/// <summary>
			/// The temp directory is given as the physical application directory, "quote" as the
			/// page with an empty query, and a StringWriter receives any response output.
			/// </summary>
			internal Post(int length) : base("/", Path.GetTempPath(), "quote", "", new StringWriter()) { Length = length; }
			public override string GetHttpVerbName() { return "POST"; }
			public override string GetKnownRequestHeader(int index) {
				// Only Content-Length and Content-Type are answered; every other known header
				// reports null, as if it were absent.
				return index == HeaderContentLength ? Length.ToString() : index == HeaderContentType ? "text/xml" : null;
			}
		}

		[Fact]
		public void ListenerRequestKeepsItsBodyWhenItsPathIsRewritten() {
			byte[] body = Encoding.UTF8.GetBytes(QuoteService.Envelope("<GetQuote xmlns='" + QuoteService.NS + "'/>"));
			// The HttpContext is built over the fake Post, while the body bytes are passed as
			// their own MemoryStream alongside it.
			JHttpServletRequest request = new JHttpServletRequest(new HttpContext(new Post(body.Length)).Request, null, new MemoryStream(body));
			ServletListenerRequestMessage message = new ServletListenerRequestMessage(null, request);

			// Rewriting the path must leave the body read from the stream intact, which the second
			// assertion checks byte for byte.
			message.SetRequestPath("/other");

			Assert.Equal("/other", message.GetRequestPath());
			Assert.Equal(body, message.GetMessageContent().GetBytesContent());
		}

		[Fact]
		public void ServletOutputWrittenAfterResetIsTheBody() {
			ServletResponseMessage message = new ServletResponseMessage(null, null);
			IJHttpServletResponse response = message.GetHttpServletResponse();
			response.GetOutputStream().Write(Encoding.UTF8.GetBytes("<old/>"));
			// Reset discards what was written so far, so only the bytes written after it form the
			// message content.
			response.Reset();
			response.GetOutputStream().Write(Encoding.UTF8.GetBytes("<new/>"));

			Assert.Equal("<new/>", Encoding.UTF8.GetString(message.GetMessageContent().GetBytesContent()));
		}

		[Fact]
		public void HeaderNamesAreFoundInAnyLetterCase() {
			BasicHttpRequestMessage message = new BasicHttpRequestMessage();
			message.AddMessageHeader("X-Shop", "acme");
			// A lowercase lookup finds the header added in mixed case, and an unknown name yields
			// null rather than throwing.
			Assert.Equal("acme", message.GetMessageHeader("x-shop"));
			Assert.Null(message.GetMessageHeader("x-tier"));
		}

		[Fact]
		public void HttpBindingValuesComeBackAsGiven() {
			// Turns the SOAP quote WSDL into one with an HTTP GET binding: it declares the http
			// and xs prefixes, splits the input message into two string parts, name and city, adds
			// a QuoteGet binding whose input is urlEncoded, and adds a QuoteHttp port at the same
			// address.
			string wsdl = QuoteService.Wsdl("http://127.0.0.1:1/quote")
				.Replace("xmlns:soap=", "xmlns:http='http://schemas.xmlsoap.org/wsdl/http/' xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:soap=")
				.Replace("<message name='GetQuoteIn'><part name='body' element='tns:GetQuote'/>",
					"<message name='GetQuoteIn'><part name='name' type='xs:string'/><part name='city' type='xs:string'/>")
				.Replace("</binding>", "</binding><binding name='QuoteGet' type='tns:QuotePort'><http:binding verb='GET'/>"
					+ "<operation name='GetQuote'><http:operation location='/GetQuote'/><input><http:urlEncoded/></input>"
					+ "<output><mime:mimeXml xmlns:mime='http://schemas.xmlsoap.org/wsdl/mime/' part='body'/></output></operation></binding>")
				.Replace("</service>", "<port name='QuoteHttp' binding='tns:QuoteGet'><http:address location='http://127.0.0.1:1/quote'/></port></service>");
			WSDLReader reader = QuoteService.Read(wsdl);
			Port port = reader.GetService(new QName(QuoteService.NS, "QuoteService")).GetPort("QuoteHttp");
			Phase input = port.FindOperationBaseName("GetQuote").GetOperation().GetInput();
			Converter converter = Converter.Create(reader, port);
			BasicHttpRequestMessage message = new BasicHttpRequestMessage();
			// The abstract document holds one child per message part; the escaped ampersand and
			// the non-ASCII ü check that values pass through the urlEncoded binding unchanged.
			converter.ToConcrete(input, DocumentInstanceFactory.Create(
				"<GetQuoteIn><name>Ada Lovelace &amp; co</name><city>Z\u00fcrich</city></GetQuoteIn>", false), message);

			// Reading the same message back must restore the text exactly, with &amp; decoded to &
			// and ü intact.
			XmlElement back = converter.ToAbstract(input, message).GetDOM().DocumentElement;
			Assert.Equal("Ada Lovelace & co", back.SelectSingleNode("name").InnerText);
			Assert.Equal("Z\u00fcrich", back.SelectSingleNode("city").InnerText);
		}

		[Fact]
		public void ConvertsAnAbstractDocumentToASoapEnvelopeAndBack() {
			WSDLReader reader = QuoteService.Read(QuoteService.Wsdl("http://127.0.0.1:1/quote"));
			Port port = reader.GetService(new QName(QuoteService.NS, "QuoteService")).GetPort("QuoteSoap");
			Phase input = port.FindOperationBaseName("GetQuote").GetOperation().GetInput();
			Converter converter = Converter.Create(reader, port);
			DocumentInstance abstractDoc = DocumentInstanceFactory.Create(
				"<GetQuoteIn xmlns='" + QuoteService.NS + "'><GetQuote><symbol>ACME</symbol></GetQuote></GetQuoteIn>", false);
			BasicHttpRequestMessage message = new BasicHttpRequestMessage();
			// The media type and an empty byte content cache are set up front, and ToConcrete
			// writes the envelope into that content.
			message.SetMediaType(new MimeType("text/xml; charset=UTF-8"));
			message.SetMessageContent(new BytesMessageContentCache());

			converter.ToConcrete(input, abstractDoc, message);

			// The written bytes are parsed as XML to check that the symbol lands under
			// Envelope/Body/GetQuote in the quote namespace.
			XmlDocument envelope = DocumentInstanceFactory.Create(message.GetMessageContent().GetBytesContent(), false).GetDOM();
			XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
			ns.AddNamespace("soapenv", QuoteService.SOAP_ENV);
			ns.AddNamespace("q", QuoteService.NS);
			Assert.Equal("ACME", envelope.SelectSingleNode("/soapenv:Envelope/soapenv:Body/q:GetQuote/q:symbol", ns).InnerText);

			// Converted back to abstract form, the root is named after the message GetQuoteIn and
			// still wraps the GetQuote element.
			XmlElement back = converter.ToAbstract(input, message).GetDOM().DocumentElement;
			Assert.Equal("GetQuoteIn", back.LocalName);
			Assert.Equal("ACME", back.SelectSingleNode("q:GetQuote/q:symbol", ns).InnerText);
		}
	}
}
