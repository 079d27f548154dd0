using System;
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
			Assert.IsType<SOAPBinding>(port.GetBinding().GetExtension());
			Assert.Equal("http://127.0.0.1:1/quote", ((SOAPAddress) port.GetAddress()).GetLocation());
			OperationExtension op = port.FindOperationBaseName("GetQuote");
			Assert.Equal("urn:test:quote#GetQuote", ((SOAPOperation) op).GetSOAPAction());
			Assert.Equal("GetQuoteIn", op.GetOperation().GetInput().GetMessage().GetLocalname());
		}

		[Fact]
		public void ReportsReferencesToMissingDefinitions() {
			string wsdl = QuoteService.Wsdl("http://127.0.0.1:1/quote")
				.Replace("type='tns:QuotePort'", "type='tns:NoSuchPort'");
			WSDLReader reader = QuoteService.Read(wsdl);

			Assert.True(reader.HasErrors());
			Assert.Contains("Port type", reader.GetErrors().ToString());
		}

		[Fact]
		public void RejectsADocumentThatIsNotXml() {
			Assert.Throws<WSDLReader.WSDLFileException>(() => QuoteService.Read("<definitions>"));
		}
	}
}
