/*
 * Provides a test WSDL for one document-style GetQuote operation, a helper that reads WSDL text
 * through a temporary file, a SOAP envelope builder and a one-reply HTTP server. The server picks
 * a free loopback port, listens on a URL with that port and serves on a background thread. It
 * answers each request with the status, content type and bytes given to its constructor. It stores
 * the last request's SOAPAction, method and URL, content type and body in public fields. Dispose
 * closes the listener, which ends the serving loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BrileRix.Wsutility.Wsdl;

namespace BrileRix.Tests.Wsutility {
	/// <summary>
	/// A WSDL made for the tests and a server on 127.0.0.1 that answers every request to it
	/// with one canned reply, recording what it received.
	/// </summary>
	public sealed class QuoteService : IDisposable {
		public const string NS = "urn:test:quote";
		public const string SOAP_ENV = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>
		/// The location becomes the port's soap:address, so a client built from this WSDL calls
		/// whatever URL is passed, such as a server's Url.
		/// </summary>
		public static string Wsdl(string location) {
			return "<definitions xmlns='http://schemas.xmlsoap.org/wsdl/' xmlns:soap='http://schemas.xmlsoap.org/wsdl/soap/'"
				+ " xmlns:tns='" + NS + "' targetNamespace='" + NS + "'>"
				+ "<message name='GetQuoteIn'><part name='body' element='tns:GetQuote'/></message>"
				+ "<message name='GetQuoteOut'><part name='body' element='tns:GetQuoteResponse'/></message>"
				+ "<portType name='QuotePort'><operation name='GetQuote'>"
				+ "<input message='tns:GetQuoteIn'/><output message='tns:GetQuoteOut'/></operation></portType>"
				+ "<binding name='QuoteBinding' type='tns:QuotePort'>"
				+ "<soap:binding style='document' transport='http://schemas.xmlsoap.org/soap/http'/>"
				+ "<operation name='GetQuote'><soap:operation soapAction='urn:test:quote#GetQuote'/>"
				+ "<input><soap:body use='literal'/></input><output><soap:body use='literal'/></output></operation>"
				+ "</binding>"
				+ "<service name='QuoteService'><port name='QuoteSoap' binding='tns:QuoteBinding'>"
				+ "<soap:address location='" + location + "'/></port></service>"
				+ "</definitions>";
		}

		/// <summary>Reads the WSDL text from a file, as the program reads one.</summary>
		public static WSDLReader Read(string wsdl) {
			// The WSDL is written to a uniquely named file, which is deleted after reading even
			// when Read throws.
			string path = Path.Combine(Path.GetTempPath(), "quote-" + Guid.NewGuid() + ".wsdl");
			File.WriteAllText(path, wsdl);
			try {
				WSDLReader reader = new WSDLReader();
				reader.Read(path);
				return reader;
			} finally {
				File.Delete(path);
			}
		}

		public static string Envelope(string body) {
			return "<soapenv:Envelope xmlns:soapenv='" + SOAP_ENV + "'><soapenv:Body>" + body
				+ "</soapenv:Body></soapenv:Envelope>";
		}

		private readonly HttpListener m_listener = new HttpListener();
		private readonly int m_status;
		private readonly string m_contentType;
		private readonly byte[] m_reply;
		public readonly string Url;
		public string ReceivedSoapAction;
		public string ReceivedBody;
		public string ReceivedRequest;
		public string ReceivedContentType;

		public QuoteService(int status, string contentType, string reply)
			: this(status, contentType, Encoding.UTF8.GetBytes(reply)) {
		}

		public QuoteService(int status, string contentType, byte[] reply) {
			m_status = status;
			m_contentType = contentType;
			m_reply = reply;
			// Binding port 0 lets the system pick a free loopback port; the probe is then stopped
			// and the port number is used in the HttpListener prefix.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			// HttpListener prefixes must end in '/', and requests to any path under /quote/ are
			// served.
			Url = "http://127.0.0.1:" + port + "/quote/";
			m_listener.Prefixes.Add(Url);
			m_listener.Start();
			// As a background thread, the server does not keep the process alive.
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve() {
			try {
				while (true) {
					// GetContext blocks until a request arrives; once the listener is closed it
					// throws, and the catch ends the loop.
					HttpListenerContext ctx = m_listener.GetContext();
					// These fields are overwritten for each request, so they hold the values of
					// the last request served.
					ReceivedSoapAction = ctx.Request.Headers["SOAPAction"];
					ReceivedRequest = ctx.Request.HttpMethod + " " + ctx.Request.RawUrl;
					ReceivedContentType = ctx.Request.ContentType;
					using (StreamReader r = new StreamReader(ctx.Request.InputStream))
						ReceivedBody = r.ReadToEnd();
					byte[] bytes = m_reply;
					ctx.Response.StatusCode = m_status;
					ctx.Response.ContentType = m_contentType;
					// The length is set from the reply bytes before they are written; Close then
					// completes the response.
					ctx.Response.ContentLength64 = bytes.Length;
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				}
			} catch (Exception) {
				// the listener was closed
			}
		}

		public void Dispose() {
			m_listener.Close();
		}
	}
}
