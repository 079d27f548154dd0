/*
 * Feeds WSDL text from QuoteService.Wsdl to WSDLReader and checks the service, port, SOAP binding,
 * address and operations it resolves. Other tests cover errors for dangling references, overloaded
 * operations, collected schema includes and rejection of non-XML input. Most tests first edit that
 * text with string.Replace. Replace leaves the text as it was when the search string is missing,
 * so a change to the template can make a test silently read the unedited document. Tests that need
 * files write them to the temp directory under GUID names and delete them in finally.
 */
using System;
using System.IO;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Xml;
using Xunit;

namespace BrileRix.Tests.Wsutility {
	public class WsdlReaderTests {
		[Fact]
		public void ReadsServicePortBindingAndOperationFromAFile() {
			WSDLReader reader = QuoteService.Read(QuoteService.Wsdl("http://127.0.0.1:1/quote"));

			Assert.False(reader.HasErrors());
			Assert.Equal(QuoteService.NS, reader.GetTargetNamespace());
			Service service = reader.GetService(new QName(QuoteService.NS, "QuoteService"));
			Port port = service.GetPort("QuoteSoap");
			// The binding's extension must be the SOAP binding, and the port address must carry
			// the location given to Wsdl.
			Assert.IsType<SOAPBinding>(port.GetBinding().GetExtension());
			Assert.Equal("http://127.0.0.1:1/quote", ((SOAPAddress) port.GetAddress()).GetLocation());
			OperationExtension op = port.FindOperationBaseName("GetQuote");
			Assert.Equal("urn:test:quote#GetQuote", ((SOAPOperation) op).GetSOAPAction());
			Assert.Equal("GetQuoteIn", op.GetOperation().GetInput().GetMessage().GetLocalname());
		}

		[Fact]
		public void ReportsReferencesToMissingDefinitions() {
			// Points the binding at a port type that is never defined. Reading still returns a
			// reader, with the problem listed in its errors.
			string wsdl = QuoteService.Wsdl("http://127.0.0.1:1/quote")
				.Replace("type='tns:QuotePort'", "type='tns:NoSuchPort'");
			WSDLReader reader = QuoteService.Read(wsdl);

			Assert.True(reader.HasErrors());
			Assert.Contains("Port type", reader.GetErrors().ToString());
		}

		[Fact]
		public void MatchesOverloadedOperationsOfBindingAndPortType() {
			// A second GetQuote, one-way: port type and binding name both by their unnamed phases.
			string wsdl = QuoteService.Wsdl("http://127.0.0.1:1/quote")
				.Replace("</operation></portType>", "</operation><operation name='GetQuote'><input message='tns:GetQuoteOut'/></operation></portType>")
				.Replace("</operation></binding>", "</operation><operation name='GetQuote'><soap:operation soapAction='urn:test:quote#Note'/>"
					+ "<input><soap:body use='literal'/></input></operation></binding>");
			WSDLReader reader = QuoteService.Read(wsdl);

			// The message argument prints the collected errors if this assertion fails.
			Assert.False(reader.HasErrors(), reader.GetErrors().ToString());
			string names = "";
			// Walks the binding's operations in order and builds one space-separated string, with
			// a trailing space.
			for (IJIterator i = reader.GetService(new QName(QuoteService.NS, "QuoteService")).GetPort("QuoteSoap").GetBinding().GetOperations().Iterator(); i.HasNext(); )
				names += ((OperationExtension) i.Next()).GetOperation().GetName() + " ";
			// The unnamed phases take the WSDL 1.1 default names: Request and Response for the
			// two-way operation, and the bare operation name for the one-way one.
			Assert.Equal("GetQuote(GetQuoteRequest,GetQuoteResponse) GetQuote(GetQuote) ", names);
		}

		[Fact]
		public void KeepsTheSoapBindingAndAddressBeforeOtherExtensions() {
			// The order WCF writes: wsaw:UsingAddressing after soap:binding, an EndpointReference after soap:address.
			string wsdl = QuoteService.Wsdl("http://127.0.0.1:1/quote")
				.Replace("/><operation", "/><wsaw:UsingAddressing xmlns:wsaw='http://www.w3.org/2006/05/addressing/wsdl'/><operation")
				.Replace("/></port>", "/><wsa10:EndpointReference xmlns:wsa10='http://www.w3.org/2005/08/addressing'/></port>");
			WSDLReader reader = QuoteService.Read(wsdl);

			Assert.False(reader.HasErrors(), reader.GetErrors().ToString());
			Port port = reader.GetService(new QName(QuoteService.NS, "QuoteService")).GetPort("QuoteSoap");
			// Extra extension elements after soap:binding and soap:address must not displace them.
			Assert.IsType<SOAPBinding>(port.GetBinding().GetExtension());
			Assert.Equal("http://127.0.0.1:1/quote", ((SOAPAddress) port.GetAddress()).GetLocation());
		}

		[Fact]
		public void CollectsASchemaRedefine() {
			// A GUID in the name keeps parallel or repeated runs from sharing files.
			string red = Path.Combine(Path.GetTempPath(), "red-" + Guid.NewGuid() + ".xsd");
			File.WriteAllText(red, "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' targetNamespace='" + QuoteService.NS + "'/>");
			// The WSDL file sits next to the schema, so the bare file name in schemaLocation
			// resolves against the WSDL's own location.
			string wsdl = Path.ChangeExtension(red, ".wsdl");
			File.WriteAllText(wsdl, QuoteService.Wsdl("http://127.0.0.1:1/quote").Replace("<message name='GetQuoteIn'>",
				"<types><xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' targetNamespace='" + QuoteService.NS + "'>"
				+ "<xsd:redefine schemaLocation='" + Path.GetFileName(red) + "'/></xsd:schema></types><message name='GetQuoteIn'>"));
			try {
				WSDLReader reader = new WSDLReader();
				// Both collection flags are set before Read, since the includes are gathered while
				// reading.
				reader.SetCollectIncludes(true);
				reader.SetCollectSchema(true);
				reader.Read(wsdl);
				IJIterator i = reader.GetIncludes().Iterator();
				Assert.True(i.HasNext());
				// EndsWith is used because the absolute URI starts with a form of the temp path
				// that may differ from it.
				Assert.EndsWith(Path.GetFileName(red), ((WSDLInclude) i.Next()).GetAbsoluteUri());
			} finally {
				File.Delete(red);
				File.Delete(wsdl);
			}
		}

		[Fact]
		public void CollectsSchemaLocationsOfADocumentReadWithoutABase() {
			// The include is an absolute file URI because a document parsed from a string has no
			// base location to resolve a relative one against.
			string inc = new Uri(Path.Combine(Path.GetTempPath(), "inc-" + Guid.NewGuid() + ".xsd")).AbsoluteUri;
			File.WriteAllText(new Uri(inc).LocalPath, "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' targetNamespace='" + QuoteService.NS + "'/>");
			string wsdl = QuoteService.Wsdl("http://127.0.0.1:1/quote").Replace("<message name='GetQuoteIn'>",
				"<types><xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema' targetNamespace='" + QuoteService.NS + "'>"
				+ "<xsd:include schemaLocation='" + inc + "'/></xsd:schema></types><message name='GetQuoteIn'>");
			try {
				WSDLReader reader = new WSDLReader();
				reader.SetCollectIncludes(true);
				reader.SetCollectSchema(true);
				// Reads an already parsed document; the second argument only names it.
				reader.Read(BrileRix.Xmlaccess.DocumentInstanceFactory.Create(wsdl, false), "quote.wsdl");
				IJIterator i = reader.GetIncludes().Iterator();
				Assert.True(i.HasNext());
				// The absolute URI is expected back exactly as written.
				Assert.Equal(inc, ((WSDLInclude) i.Next()).GetAbsoluteUri());
			} finally {
				File.Delete(new Uri(inc).LocalPath);
			}
		}

		[Fact]
		public void RejectsADocumentThatIsNotXml() {
			// The unclosed root element makes Read throw WSDLFileException instead of recording
			// errors.
			Assert.Throws<WSDLReader.WSDLFileException>(() => QuoteService.Read("<definitions>"));
		}
	}
}
