/*
 * Analyzes a small document-literal WSDL for a stock quote service and checks the service, port,
 * operation and SOAP action it finds. It then builds sample messages from the schema embedded in
 * the WSDL. A second test points WSDLDocument at a file that does not exist and expects analysis
 * to throw, leaving the result list empty. StockQuote is internal, so other tests in the assembly
 * can reuse it.
 */
using System.IO;
using System.Text;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Wsm.Model;
using BrileRix.Wsm.Schema;
using BrileRix.Xmlaccess;
using Xunit;

namespace BrileRix.Tests.Wsm
{
	public class WsdlTests
	{
		/// <summary>
		/// One service with one port, bound to one operation, GetQuote. Its input and output
		/// messages each point at a schema element: GetQuote with a string symbol, and
		/// GetQuoteResponse with a double price.
		/// </summary>
		internal const string StockQuote =
			"<definitions name='StockQuote' targetNamespace='urn:stockquote'" +
			" xmlns:tns='urn:stockquote' xmlns:xsd='http://www.w3.org/2001/XMLSchema'" +
			" xmlns:soap='http://schemas.xmlsoap.org/wsdl/soap/' xmlns='http://schemas.xmlsoap.org/wsdl/'>" +
			"<types>" +
			"<xsd:schema targetNamespace='urn:stockquote' elementFormDefault='qualified'>" +
			"<xsd:element name='GetQuote'>" +
			"<xsd:complexType><xsd:sequence><xsd:element name='symbol' type='xsd:string'/></xsd:sequence></xsd:complexType>" +
			"</xsd:element>" +
			"<xsd:element name='GetQuoteResponse'>" +
			"<xsd:complexType><xsd:sequence><xsd:element name='price' type='xsd:double'/></xsd:sequence></xsd:complexType>" +
			"</xsd:element>" +
			"</xsd:schema>" +
			"</types>" +
			"<message name='GetQuoteIn'><part name='parameters' element='tns:GetQuote'/></message>" +
			"<message name='GetQuoteOut'><part name='parameters' element='tns:GetQuoteResponse'/></message>" +
			"<portType name='StockQuotePortType'>" +
			"<operation name='GetQuote'><input message='tns:GetQuoteIn'/><output message='tns:GetQuoteOut'/></operation>" +
			"</portType>" +
			"<binding name='StockQuoteBinding' type='tns:StockQuotePortType'>" +
			"<soap:binding style='document' transport='http://schemas.xmlsoap.org/soap/http'/>" +
			"<operation name='GetQuote'>" +
			"<soap:operation soapAction='urn:stockquote#GetQuote'/>" +
			"<input><soap:body use='literal'/></input>" +
			"<output><soap:body use='literal'/></output>" +
			"</operation>" +
			"</binding>" +
			"<service name='StockQuoteService'>" +
			"<port name='StockQuotePort' binding='tns:StockQuoteBinding'>" +
			"<soap:address location='http://127.0.0.1:8081/stockquote'/>" +
			"</port>" +
			"</service>" +
			"</definitions>";

		[Fact]
		public void WsdlIsAnalyzedIntoServicesOperationsAndSampleMessages()
		{
			WSDLDocument wsdl = new WSDLDocument(DocumentInstanceFactory.Create(Encoding.UTF8.GetBytes(StockQuote), false));
			JArrayList services = new JArrayList();
			// Analyze adds each service definition it finds to the list passed in.
			wsdl.Analyze(services, null);
			Assert.Equal(1, services.Size());
			WebServiceDef ws = (WebServiceDef) services.Get(0);
			Assert.Equal("StockQuoteService", ws.GetFullName());
			Assert.Equal("StockQuotePort", ws.GetPort());
			WebServiceOperationDef op = ws.GetWebServiceOperationDef("GetQuote");
			// The SOAP action comes from the binding's soap:operation for GetQuote.
			Assert.Equal("urn:stockquote#GetQuote", op.GetSOAPOperation().GetSOAPAction());

			// Generating messages from the schema gives the operation a request model whose root
			// is named Envelope and whose emitted XML contains the symbol element.
			SchemaMapper.GenerateMessagesFromSchema(wsdl);
			StringBuilder sample = new StringBuilder();
			op.GetRequest().EmitXML("", sample);
			Assert.Equal("Envelope", op.GetRequest().GetName());
			Assert.Contains("symbol", sample.ToString());
		}

		[Fact]
		public void MissingWsdlCannotBeAnalyzed()
		{
			// The file name sits under the temp directory and no test creates it, so the file is
			// absent.
			WSDLDocument wsdl = new WSDLDocument(new JFile(Path.Combine(Path.GetTempPath(), "missing-brilerix.wsdl")));
			JArrayList services = new JArrayList();
			Assert.Throws<System.InvalidOperationException>(() => wsdl.Analyze(services, null));
			// A failed analysis leaves no partial services in the list.
			Assert.Equal(0, services.Size());
		}
	}
}
