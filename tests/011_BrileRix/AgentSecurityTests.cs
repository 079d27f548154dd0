using System;
using System.Security.Cryptography.Xml;
using System.Xml;
using BrileRix.Tests.AgentNS;
using Xunit;

namespace BrileRix.Tests.Security
{
	/// <summary>
	/// One agent web application (as 002's start.sh hosts it) on its own ports, with the test
	/// service Echo.asmx.
	/// </summary>
	public class SecurityAgentFixture : IDisposable
	{
		public readonly AgentHost Host = new AgentHost("inServer", "8111", "9111");

		public void Dispose()
		{
			Host.Dispose();
		}
	}

	/// <summary>
	/// The security modules in the running agent. Authorization: the ap:checkAccess action lets a
	/// request through or answers it with an access-denied fault, after its strategy; the
	/// simpleLogin operation needs a known user. XML signature and encryption: a configuration
	/// names a keystore over the current user's certificate store and the key in it, and the
	/// ap:sign and ap:encrypt actions of the output phase sign or encrypt the response body.
	/// </summary>
	public class AgentSecurityTests : IClassFixture<SecurityAgentFixture>
	{
		private const string AMF = AgentHost.AMF;
		private readonly AgentHost Host;

		public AgentSecurityTests(SecurityAgentFixture fixture)
		{
			Host = fixture.Host;
		}

		private string Call(string operation)
		{
			return Host.Soap(Host.BaseUrl + "/Echo.asmx",
				"<" + operation + " xmlns=\"urn:test:echo\"><text>hi</text></" + operation + ">", "urn:test:echo/" + operation);
		}

		[Fact]
		public void CheckAccessDeniesOrPermitsAfterItsStrategy()
		{
			Configure("", "<ap:operation name=\"shout\"><ap:input><ap:checkAccess><ap:strategy>permitNone</ap:strategy></ap:checkAccess></ap:input></ap:operation>"
				+ "<ap:operation name=\"echo\"><ap:input><ap:checkAccess><ap:strategy>permitAll</ap:strategy></ap:checkAccess></ap:input></ap:operation>");

			string denied = Call("shout");
			Assert.Contains("Client.AccessDenied", denied);
			Assert.DoesNotContain("HI", denied);
			Assert.Contains("echo: hi", Call("echo"));
		}

		[Fact]
		public void SimpleLoginNeedsAKnownUser()
		{
			Assert.Contains("Client.NeedsAuthentication", Host.Management("<ap:simpleLogin xmlns:ap=\"" + AMF + "\"/>"));
		}

		/// <summary>
		/// Registers Echo (once for all tests: a second registration of its URL would be refused)
		/// and replaces the one configuration of the tests with settings and operations.
		/// </summary>
		private void Configure(string settings, string operations)
		{
			Assert.Contains("configurationOkay", Host.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\">"
				+ "<ap:webServiceRegistrations targetNamespace=\"urn:test:secregs\" version=\"1\"><ap:webServiceRegistration name=\"Echo\">"
				+ "<ap:wsdlSource wsdl=\"" + Host.BaseUrl + "/Echo.asmx?wsdl\"/></ap:webServiceRegistration></ap:webServiceRegistrations></ap:putConfiguration>"));
			string config = "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceConfiguration targetNamespace=\"urn:test:sec\" version=\"1\""
				+ " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:secregs\" xmlns:s=\"urn:test:sec\" xmlns:xenc=\"http://www.w3.org/2001/04/xmlenc#\">"
				+ "<ap:import targetNamespace=\"urn:test:secregs\"/>"
				+ "<ap:keystores><ap:keystore name=\"ks\"><ap:msKeystore provider=\"System\" location=\"CurrentUser\" name=\"MyStore\"/>"
				+ "<ap:keyAliasMap><ap:keyAliasDef name=\"signer\" keyIdentifier=\"" + TestKeys.SignerKeyId + "\"/></ap:keyAliasMap></ap:keystore></ap:keystores>"
				+ settings + "<ap:operationEvents>" + operations + "</ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>";
			string answer = Host.Management(config);
			Assert.True(answer.Contains("configurationOkay"), answer);
		}

		private string Echo(string text)
		{
			return Host.Soap(Host.BaseUrl + "/Echo.asmx", "<echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo>", "urn:test:echo/echo");
		}

		[Fact]
		public void ResponseIsSignedWithTheConfiguredKey()
		{
			Configure("<ap:xmldsigConfiguration enabled=\"true\"><ap:trustModel type=\"trustIDs\"><ap:useKeystore ref=\"s:ks\"/></ap:trustModel>"
				+ "<ap:signingKeys><ap:useKeystore ref=\"s:ks\"/></ap:signingKeys>"
				+ "<ap:signatureParameters><ap:signingKey><ap:alias>signer</ap:alias></ap:signingKey></ap:signatureParameters></ap:xmldsigConfiguration>",
				"<ap:operation name=\"echo\"><ap:output><ap:sign/></ap:output></ap:operation>");
			XmlDocument response = new XmlDocument();
			response.PreserveWhitespace = true;
			response.LoadXml(Echo("signed"));
			Assert.Contains("echo: signed", response.OuterXml);
			XmlElement sig = (XmlElement) response.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
			Microsoft.Web.Services.Security.SignedXml check = new Microsoft.Web.Services.Security.SignedXml(response);
			check.LoadXml(sig);
			Assert.True(check.CheckSignature(TestKeys.Signer.PublicKey.Key));
		}

		[Fact]
		public void ResponseIsEncryptedForTheConfiguredCertificate()
		{
			Configure("<ap:xmlencConfiguration enabled=\"true\"><ap:encryptionKeys><ap:useKeystore ref=\"s:ks\"/></ap:encryptionKeys>"
				+ "<ap:decryptionKeys><ap:useKeystore ref=\"s:ks\"/></ap:decryptionKeys>"
				+ "<ap:encryptionParameters><xenc:EncryptionMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#rsa-1_5\"/>"
				+ "<ap:encryptionKey><ap:alias>signer</ap:alias></ap:encryptionKey></ap:encryptionParameters></ap:xmlencConfiguration>",
				"<ap:operation name=\"echo\"><ap:output><ap:encrypt/></ap:output></ap:operation>");
			string response = Echo("confidential");
			Assert.DoesNotContain("confidential", response);
			Assert.Contains("EncryptedData", response);
		}

		[Fact]
		public void KeystoreQueryListsTheCertificatesOfAStore()
		{
			string keyId = TestKeys.SignerKeyId;
			string answer = Host.Management("<ap:keystoreQuery xmlns:ap=\"" + AMF + "\"><ap:listCertificateNames>"
				+ "<ap:msKeystore provider=\"System\" location=\"CurrentUser\" name=\"MyStore\"/></ap:listCertificateNames></ap:keystoreQuery>");
			Assert.Contains("CN=brilerix-test-signer", answer);
			Assert.Contains(keyId, answer);
		}
	}
}
