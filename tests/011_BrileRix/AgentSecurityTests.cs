/*
 * Exercises the security actions of a running agent, through SOAP calls to its Echo service and
 * through management requests. Most tests first call Configure, which registers Echo and replaces
 * one web service configuration; that configuration holds keystore, signature, encryption, policy
 * store or realm settings plus actions for each operation. The configuration stays on the agent
 * between tests, so every test sets the state it needs itself. Client signatures are built locally
 * with SignedXml and posted raw through Post, which returns fault bodies as text instead of
 * throwing. Policy store tests write policies through the access manager at the management URL and
 * remove them again, and the redirect test runs a local listener to capture the credentials the
 * agent sends.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using BrileRix.Security.PRP;
using BrileRix.Security.Realm;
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
		/// <summary>
		/// One agent host on ports of its own, shared by every test of the class and disposed after
		/// them.
		/// </summary>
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
		/// <summary>
		/// The namespace bound to the ap prefix in every management request and configuration.
		/// </summary>
		private const string AMF = AgentHost.AMF;
		private readonly AgentHost Host;

		public AgentSecurityTests(SecurityAgentFixture fixture)
		{
			Host = fixture.Host;
		}

		/// <summary>
		/// The operation name serves as both the body element and the SOAPAction suffix, with fixed
		/// text.
		/// </summary>
		private string Call(string operation)
		{
			return Host.Soap(Host.BaseUrl + "/Echo.asmx",
				"<" + operation + " xmlns=\"urn:test:echo\"><text>hi</text></" + operation + ">", "urn:test:echo/" + operation);
		}

		[Fact]
		public void CheckAccessDeniesOrPermitsAfterItsStrategy()
		{
			// One configuration sets shout to be denied and echo to be permitted, so a single call
			// of each shows both outcomes.
			Configure("", "<ap:operation name=\"shout\"><ap:input><ap:checkAccess><ap:strategy>permitNone</ap:strategy></ap:checkAccess></ap:input></ap:operation>"
				+ "<ap:operation name=\"echo\"><ap:input><ap:checkAccess><ap:strategy>permitAll</ap:strategy></ap:checkAccess></ap:input></ap:operation>");

			string denied = Call("shout");
			Assert.Contains("Client.AccessDenied", denied);
			// No result of the operation appears in the denial: the upper-case text is absent.
			Assert.DoesNotContain("HI", denied);
			Assert.Contains("echo: hi", Call("echo"));
		}

		[Fact]
		public void SimpleLoginNeedsAKnownUser()
		{
			// A login request without credentials is answered with a needs-authentication fault.
			Assert.Contains("Client.NeedsAuthentication", Host.Management("<ap:simpleLogin xmlns:ap=\"" + AMF + "\"/>"));
		}

		/// <summary>
		/// Registers Echo (once for all tests: a second registration of its URL would be refused)
		/// and replaces the one configuration of the tests with settings and operations.
		/// </summary>
		private void Configure(string settings, string operations)
		{
			// The registration answer must report success. The second put then replaces the whole
			// configuration in namespace urn:test:sec, so settings left by an earlier test do not
			// carry over.
			Assert.Contains("configurationOkay", Host.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\">"
				+ "<ap:webServiceRegistrations targetNamespace=\"urn:test:secregs\" version=\"1\"><ap:webServiceRegistration name=\"Echo\">"
				+ "<ap:wsdlSource wsdl=\"" + Host.BaseUrl + "/Echo.asmx?wsdl\"/></ap:webServiceRegistration></ap:webServiceRegistrations></ap:putConfiguration>"));
			// Keystore ks maps the alias signer to the test signing key in the current user's
			// MyStore. The s prefix lets the settings refer to ks and other named definitions, and
			// the settings come before operationEvents.
			string config = "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceConfiguration targetNamespace=\"urn:test:sec\" version=\"1\""
				+ " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:secregs\" xmlns:s=\"urn:test:sec\" xmlns:xenc=\"http://www.w3.org/2001/04/xmlenc#\">"
				+ "<ap:import targetNamespace=\"urn:test:secregs\"/>"
				+ "<ap:keystores><ap:keystore name=\"ks\"><ap:msKeystore provider=\"System\" location=\"CurrentUser\" name=\"MyStore\"/>"
				+ "<ap:keyAliasMap><ap:keyAliasDef name=\"signer\" keyIdentifier=\"" + TestKeys.SignerKeyId + "\"/></ap:keyAliasMap></ap:keystore></ap:keystores>"
				+ settings + "<ap:operationEvents>" + operations + "</ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>";
			string answer = Host.Management(config);
			// The answer serves as the assertion message, so a rejected configuration shows the
			// agent's reason.
			Assert.True(answer.Contains("configurationOkay"), answer);
		}

		private string Echo(string text)
		{
			// The text goes into the body unescaped, so callers pass plain words.
			return Host.Soap(Host.BaseUrl + "/Echo.asmx", "<echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo>", "urn:test:echo/echo");
		}

		/// <summary>XML signature settings: the keystore ks signs with the alias signer and holds the
		/// certificates the trust model trusts.</summary>
		private static string Dsig(string trustModel)
		{
			// The trust type decides how incoming signatures are judged against ks: trustIDs by
			// the keys it holds, and trustCAs by the issuers it holds, as the tests below show.
			return "<ap:xmldsigConfiguration enabled=\"true\"><ap:trustModel type=\"" + trustModel + "\"><ap:useKeystore ref=\"s:ks\"/></ap:trustModel>"
				+ "<ap:signingKeys><ap:useKeystore ref=\"s:ks\"/></ap:signingKeys>"
				+ "<ap:signatureParameters><ap:signingKey><ap:alias>signer</ap:alias></ap:signingKey></ap:signatureParameters></ap:xmldsigConfiguration>";
		}

		[Fact]
		public void ResponseIsSignedWithTheConfiguredKey()
		{
			Configure(Dsig("trustIDs"), "<ap:operation name=\"echo\"><ap:output><ap:sign/></ap:output></ap:operation>");
			XmlDocument response = new XmlDocument();
			// Whitespace is kept so the signature is checked on the content exactly as received;
			// reformatting would change the digests.
			response.PreserveWhitespace = true;
			response.LoadXml(Echo("signed"));
			Assert.Contains("echo: signed", response.OuterXml);
			// The first Signature element in the XML signature namespace is the one checked.
			XmlElement sig = (XmlElement) response.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
			Microsoft.Web.Services.Security.SignedXml check = new Microsoft.Web.Services.Security.SignedXml(response);
			check.LoadXml(sig);
			// The check uses the test signer's public key, so passing also shows which key the
			// agent signed with.
			Assert.True(check.CheckSignature(TestKeys.Signer.PublicKey.Key));
		}

		private static X509Certificate2 Pfx(string name)
		{
			// Exportable key storage keeps the private key usable for signing below.
			return new X509Certificate2(TestKeys.DataFile(name), "", X509KeyStorageFlags.Exportable);
		}

		/// <summary>Calls echo with a body signed by the key of cert; KeyInfo holds the bare key value,
		/// or cert followed by the certificates sent along.</summary>
		private string SignedEcho(string text, X509Certificate2 cert, bool bareKey, params X509Certificate2[] sentAlong)
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			// The Id body attribute is what the reference targets, and the empty Security header
			// is where the signature gets appended.
			doc.LoadXml("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Header><wsse:Security xmlns:wsse=\"http://schemas.xmlsoap.org/ws/2002/04/secext\"/></soap:Header>"
				+ "<soap:Body Id=\"body\"><echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo></soap:Body></soap:Envelope>");
			Microsoft.Web.Services.Security.SignedXml signed = new Microsoft.Web.Services.Security.SignedXml(doc);
			signed.SigningKey = cert.PrivateKey;
			// The reference resolves #body through the Id attribute, with exclusive
			// canonicalization as its only transform.
			Reference reference = new Reference("#body");
			reference.AddTransform(new XmlDsigExcC14NTransform());
			signed.AddReference(reference);
			KeyInfoX509Data certs = new KeyInfoX509Data(cert);
			foreach (X509Certificate2 other in sentAlong)
			{
				certs.AddCertificate(other);
			}
			// With bareKey set, KeyInfo holds only the RSA public key; otherwise the X509Data
			// clause lists cert first and then each certificate sent along.
			signed.KeyInfo.AddClause(bareKey ? (KeyInfoClause) new RSAKeyValue((RSA) cert.PublicKey.Key) : certs);
			signed.ComputeSignature();
			// FirstChild.FirstChild is the Security element inside the Header, and the signature
			// is placed there.
			doc.DocumentElement.FirstChild.FirstChild.AppendChild(doc.ImportNode(signed.GetXml(), true));
			// Post is used so that a fault comes back as text rather than as an exception.
			return Post(Host.BaseUrl + "/Echo.asmx", doc.OuterXml);
		}

		[Fact]
		public void CheckSignatureTrustsACertificateOnlyThroughTheIssuersItChainsTo()
		{
			Configure(Dsig("trustCAs"), CheckSignature);
			// Under trustCAs, a self-made certificate fails even with the signer's certificate
			// sent along. A certificate from an issuer in ks passes with or without extra
			// certificates. The last one fails despite an extra certificate and the signer sent
			// along.
			Assert.Contains("Client.SignatureUntrusted", SignedEcho("selfmade", Pfx("mallory.pfx"), false, TestKeys.Signer));
			Assert.Contains("echo: issued", SignedEcho("issued", Pfx("issued.pfx"), false, TestKeys.Signer));
			Assert.Contains("echo: alone", SignedEcho("alone", Pfx("issued.pfx"), false));
			Assert.Contains("Client.SignatureUntrusted", SignedEcho("eve", Pfx("eve.pfx"), false, new X509Certificate2(TestKeys.DataFile("leo.cer")), TestKeys.Signer));
		}

		[Fact]
		public void CheckSignatureTrustsABareKeyOfTheKeystore()
		{
			Configure(Dsig("trustIDs"), CheckSignature);
			// Under trustIDs, a bare key value passes when it is the keystore's key and fails for
			// any other key.
			Assert.Contains("echo: bare", SignedEcho("bare", TestKeys.Signer, true));
			Assert.Contains("Client.SignatureUntrusted", SignedEcho("stranger", Pfx("mallory.pfx"), true));
		}

		/// <summary>
		/// An input action that checks the request's signature with the default selection of signed
		/// data.
		/// </summary>
		private const string CheckSignature = "<ap:operation name=\"echo\"><ap:input><ap:checkSignature/></ap:input></ap:operation>";

		[Fact]
		public void CheckSignatureFindsTheSignedDataByElementId()
		{
			// The signed data is found by the Id body. An unsigned envelope carrying that Id gets
			// an unsigned fault instead of passing.
			Configure(Dsig("trustIDs"), "<ap:operation name=\"echo\"><ap:input><ap:checkSignature><ap:signedData><ap:elementID ref=\"body\"/></ap:signedData></ap:checkSignature></ap:input></ap:operation>");
			Assert.Contains("echo: byid", SignedEcho("byid", TestKeys.Signer, false));
			Assert.Contains("Client.Unsigned", Post(Host.BaseUrl + "/Echo.asmx", "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
				+ "<soap:Body Id=\"body\"><echo xmlns=\"urn:test:echo\"><text>unsigned</text></echo></soap:Body></soap:Envelope>"));
		}

		[Fact]
		public void ResponseIsEncryptedForTheConfiguredCertificate()
		{
			// Encrypts with RSA 1.5 key transport to the certificate of alias signer, and takes
			// both the encryption and the decryption keys from ks.
			Configure("<ap:xmlencConfiguration enabled=\"true\"><ap:encryptionKeys><ap:useKeystore ref=\"s:ks\"/></ap:encryptionKeys>"
				+ "<ap:decryptionKeys><ap:useKeystore ref=\"s:ks\"/></ap:decryptionKeys>"
				+ "<ap:encryptionParameters><xenc:EncryptionMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#rsa-1_5\"/>"
				+ "<ap:encryptionKey><ap:alias>signer</ap:alias></ap:encryptionKey></ap:encryptionParameters></ap:xmlencConfiguration>",
				"<ap:operation name=\"echo\"><ap:output><ap:encrypt/></ap:output></ap:operation>");
			string response = Echo("confidential");
			// The plain text must be gone from the response, and an EncryptedData element must be
			// present.
			Assert.DoesNotContain("confidential", response);
			Assert.Contains("EncryptedData", response);
		}

		[Fact]
		public void KeystoreQueryListsTheCertificatesOfAStore()
		{
			string keyId = TestKeys.SignerKeyId;
			// Without a configured name, the query describes the store directly; the listing must
			// show the certificate's subject and the key identifier.
			string answer = Host.Management("<ap:keystoreQuery xmlns:ap=\"" + AMF + "\"><ap:listCertificateNames>"
				+ "<ap:msKeystore provider=\"System\" location=\"CurrentUser\" name=\"MyStore\"/></ap:listCertificateNames></ap:keystoreQuery>");
			Assert.Contains("CN=brilerix-test-signer", answer);
			Assert.Contains(keyId, answer);
			Assert.Contains(keyId, Host.Management("<ap:keystoreQuery xmlns:ap=\"" + AMF + "\"><ap:listKeyNames>"
				+ "<ap:msKeystore provider=\"System\" location=\"CurrentUser\" name=\"MyStore\"/></ap:listKeyNames></ap:keystoreQuery>"));
		}

		[Fact]
		public void KeystoreQueryFindsAKeystoreByNameInEveryDocument()
		{
			Configure(Dsig("trustIDs"), "");
			// Adds keystore ksM in a management configuration alongside ks in the web service
			// configuration, and both names must resolve in the query below.
			Assert.Contains("configurationOkay", Host.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\">"
				+ "<ap:managementConfiguration targetNamespace=\"urn:test:secmgmt\" version=\"1\"><ap:keystores><ap:keystore name=\"ksM\">"
				+ "<ap:msKeystore provider=\"System\" location=\"CurrentUser\" name=\"MyStore\"/></ap:keystore></ap:keystores></ap:managementConfiguration></ap:putConfiguration>"));
			foreach (string name in new string[] { "ks", "ksM" })
			{
				Assert.Contains("CN=brilerix-test-signer", Host.Management("<ap:keystoreQuery xmlns:ap=\"" + AMF + "\" name=\"" + name + "\"><ap:listCertificateNames/></ap:keystoreQuery>"));
			}
		}

		[Fact]
		public void KeystoreQueryOfAConfiguredKeystoreListsItsCertificatesAndKeys()
		{
			Configure(Dsig("trustIDs"), "");
			// With a configured name, the query lists that keystore's certificates and keys
			// without describing the store again.
			Assert.Contains("CN=brilerix-test-signer", Host.Management("<ap:keystoreQuery xmlns:ap=\"" + AMF + "\" name=\"ks\"><ap:listCertificateNames/></ap:keystoreQuery>"));
			Assert.Contains(TestKeys.SignerKeyId, Host.Management("<ap:keystoreQuery xmlns:ap=\"" + AMF + "\" name=\"ks\"><ap:listKeyNames/></ap:keystoreQuery>"));
		}

		/// <summary>The agent's policy store on the test database (own table names).</summary>
		private static string PolicyStore()
		{
			// BRILERIX_TEST_DB overrides the connection string; when it is unset or empty, a local
			// default is used.
			string cs = Environment.GetEnvironmentVariable("BRILERIX_TEST_DB");
			if (string.IsNullOrEmpty(cs))
			{
				cs = "Host=127.0.0.1;Port=5432;Database=brilerix_test;User ID=brilerix;Password=brilerix;";
			}
			// The controller and the driver are named as text for the agent. The table and column
			// elements map the store onto this database's own tables.
			return "<ap:policyStoreConfiguration><ap:controller>BrileRix.Security.PRP.Storekeeper.DBController</ap:controller>"
				+ "<ap:controllerConfiguration><ap:driver>NpgsqlConnection</ap:driver><ap:urlConnection>" + cs + "</ap:urlConnection></ap:controllerConfiguration>"
				+ "<ap:tableNames><ap:groupsTable><ap:tableName>SKA_GROUPS</ap:tableName><ap:columns><ap:identifier>ID</ap:identifier><ap:name>NAME</ap:name></ap:columns></ap:groupsTable>"
				+ "<ap:entryTable><ap:tableName>SKA_PCATALOG</ap:tableName><ap:columns><ap:identifier>POLICYID</ap:identifier><ap:target>TARGET</ap:target>"
				+ "<ap:groupIdentifier>GROUPID</ap:groupIdentifier><ap:dataType>DTYPE</ap:dataType><ap:dataTypeVersion>DTYPEVERSION</ap:dataTypeVersion><ap:version>VERSION</ap:version></ap:columns></ap:entryTable>"
				+ "<ap:dataTable><ap:tableName>SKA_PDATA</ap:tableName><ap:columns><ap:identifier>ID</ap:identifier><ap:line>LINE</ap:line><ap:data>DATA</ap:data></ap:columns></ap:dataTable>"
				+ "<ap:propertiesTable><ap:tableName>SKA_PROPERTIES</ap:tableName><ap:columns><ap:name>NAME</ap:name><ap:value>VALUE</ap:value></ap:columns></ap:propertiesTable>"
				+ "</ap:tableNames></ap:policyStoreConfiguration>";
		}

		[Fact]
		public void AccessPolicyStoreKeepsPoliciesOfRemoteClients()
		{
			Configure(PolicyStore(), "");
			// A new target namespace on every run keeps policies left over from earlier runs from
			// matching.
			string service = "urn:test:svc-" + Guid.NewGuid().ToString("N");
			AccessManager manager = AccessManagerFactory.GetAccessManager(Host.ManagementUrl);
			PRPAccessor writer = manager.GetWriteAccessor(manager.GetActiveGroup());
			Policy policy = writer.NewPolicy();
			policy.GetTarget().SetTarget(service, "echo", Target_Constants.INPUT);
			// One rule for the input of echo on that service: true() as a sufficient condition.
			policy.GetRuleList().AddRule().SetRule("anyone", "true()", Rule_Constants.COND_SUFFICIENT);
			Assert.Equal(PRPStatus_Constants.OK, writer.Add(policy).GetStatus());

			PRPAccessor reader = manager.GetReadAccessor(manager.GetActiveGroup());
			// Clearing the cache makes the read go back to the store, so it shows that the policy
			// really was written.
			reader.ClearCache(true);
			PRPResult found = reader.GetPolicy(reader.NewTarget(service, "echo", Target_Constants.INPUT));
			Assert.Equal(1, found.Size());
			Assert.Equal("true()", ((Policy) found.Get(0)).GetRuleList().GetRule(0).GetExpression().GetAsString());
			// The removal is asserted as well, which leaves the store as it was before.
			Assert.Equal(PRPStatus_Constants.OK, writer.Remove(policy).GetStatus());
		}

		[Fact]
		public void UsePolicyStoreJudgesByTheStoredRules()
		{
			// With ifNoRules set to deny, the call is refused before any policy exists.
			Configure(PolicyStore() + "<ap:authorizationConfiguration><ap:strategy>usePolicyStore</ap:strategy>"
				+ "<ap:policyStore><ap:ifNoRules>deny</ap:ifNoRules></ap:policyStore></ap:authorizationConfiguration>",
				"<ap:operation name=\"echo\"><ap:input><ap:checkAccess/></ap:input></ap:operation>");
			Assert.Contains("Client.AccessDenied", Echo("stored"));

			AccessManager manager = AccessManagerFactory.GetAccessManager(Host.ManagementUrl);
			PRPAccessor writer = manager.GetWriteAccessor(manager.GetActiveGroup());
			Policy policy = writer.NewPolicy();
			// The target names the registered service with its WSDL URL, the form under which this
			// test expects the agent to look the policy up.
			policy.GetTarget().SetTarget("Echo(" + Host.BaseUrl + "/Echo.asmx?wsdl)", "echo", Target_Constants.INPUT);
			// Sufficient only for a request containing hello, so every other request still falls
			// to deny.
			policy.GetRuleList().AddRule().SetRule("greetings only", "contains(document::request, 'hello')", Rule_Constants.COND_SUFFICIENT);
			Assert.Equal(PRPStatus_Constants.OK, writer.Add(policy).GetStatus());
			try
			{
				Assert.Contains("echo: hello", Echo("hello"));
				Assert.Contains("Client.AccessDenied", Echo("stored"));
			}
			finally
			{
				// The policy is removed even when an assertion fails, so later tests start without
				// it.
				writer.Remove(policy);
			}
		}

		[Fact]
		public void UsePolicyStorePermitsEveryAllowedCallOfConcurrentCallers()
		{
			Configure(PolicyStore() + "<ap:authorizationConfiguration><ap:strategy>usePolicyStore</ap:strategy>"
				+ "<ap:policyStore><ap:ifNoRules>deny</ap:ifNoRules></ap:policyStore></ap:authorizationConfiguration>",
				"<ap:operation name=\"echo\"><ap:input><ap:checkAccess/></ap:input></ap:operation>");
			AccessManager manager = AccessManagerFactory.GetAccessManager(Host.ManagementUrl);
			PRPAccessor writer = manager.GetWriteAccessor(manager.GetActiveGroup());
			Policy policy = writer.NewPolicy();
			policy.GetTarget().SetTarget("Echo(" + Host.BaseUrl + "/Echo.asmx?wsdl)", "echo", Target_Constants.INPUT);
			// Necessary rather than sufficient this time, and every request below carries hello.
			policy.GetRuleList().AddRule().SetRule("greetings only", "contains(document::request, 'hello')", Rule_Constants.COND_NECESSARY);
			Assert.Equal(PRPStatus_Constants.OK, writer.Add(policy).GetStatus());
			// Raises the client connection limit to the 16 parallel callers, so calls are not held
			// back by the default limit.
			ServicePointManager.DefaultConnectionLimit = 16;
			// The policy shelf life is 0: every call refreshes the rules the other calls are judged by.
			string[] answers = new string[160];
			try
			{
				// 160 calls, at most 16 at a time, each storing its answer at its own index.
				System.Threading.Tasks.Parallel.For(0, 160, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 16 }, i => answers[i] = Echo("hello " + i));
			}
			finally
			{
				writer.Remove(policy);
			}
			for (int i = 0; i < 160; i++)
			{
				// The closing < ties each answer to its own number, so the check for hello 1
				// cannot be met by the answer for hello 10.
				Assert.True(answers[i].Contains("echo: hello " + i + "<"), answers[i]);
			}
		}

		/// <summary>Posts body with the test user-information module's credential header.</summary>
		private static string SoapAs(string url, string user, string password, string body)
		{
			// User and password go into the header attributes unescaped; the test user-information
			// module reads them from there.
			return Post(url, "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Header>"
				+ "<ap:testCredential xmlns:ap=\"" + AMF + "\" username=\"" + user + "\" password=\"" + password + "\"/></soap:Header>"
				+ "<soap:Body>" + body + "</soap:Body></soap:Envelope>");
		}

		/// <summary>Posts an envelope as a call of echo; returns the response text, whatever the status.</summary>
		private static string Post(string url, string envelope)
		{
			// The SOAPAction is fixed to echo's whatever the URL, including management posts made
			// through SoapAs.
			using (WebClient client = new WebClient())
			{
				client.Headers["Content-Type"] = "text/xml; charset=utf-8";
				client.Headers["SOAPAction"] = "\"urn:test:echo/echo\"";
				try
				{
					return client.UploadString(url, envelope);
				}
				catch (WebException e)
				{
					// A fault status makes UploadString throw, and the error response's body is
					// returned instead so that callers can assert on fault codes.
					return new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
				}
			}
		}

		[Fact]
		public void PermitRolesLetsInTheRealmUsersOfARole()
		{
			// The realm holds one user in role admin and one in guests; permitRoles allows users
			// and admin, so only the first user gets through.
			Configure("<ap:userInfoTestModuleConfiguration enabled=\"true\"><ap:realm name=\"test\" type=\"" + APRealmFactory.DOM_REALM_URI_V1 + "\">"
				+ "<ap:user name=\"alice\" password=\"wonder\" roles=\"admin\"/><ap:user name=\"bob\" password=\"builder\" roles=\"guests\"/></ap:realm>"
				+ "</ap:userInfoTestModuleConfiguration>",
				"<ap:operation name=\"echo\"><ap:input><ap:checkAccess><ap:strategy type=\"permitRoles\" allowedRoles=\"users, admin\"/></ap:checkAccess></ap:input></ap:operation>");
			string echo = "<echo xmlns=\"urn:test:echo\"><text>roles</text></echo>";
			try
			{
				Assert.Contains("echo: roles", SoapAs(Host.BaseUrl + "/Echo.asmx", "alice", "wonder", echo));
				Assert.Contains("Client.AccessDenied", SoapAs(Host.BaseUrl + "/Echo.asmx", "bob", "builder", echo));
			}
			finally
			{
				// The realm asks every later request for a credential: a known user takes it out again.
				Assert.Contains("configurationOkay", SoapAs(Host.ManagementUrl, "alice", "wonder", "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\">"
					+ "<ap:webServiceConfiguration targetNamespace=\"urn:test:sec\" version=\"1\" webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:secregs\">"
					+ "<ap:import targetNamespace=\"urn:test:secregs\"/></ap:webServiceConfiguration></ap:putConfiguration>"));
			}
		}

		[Fact]
		public void RedirectLogsInWithTheAgentsCredentials()
		{
			using (HttpListener service = new HttpListener())
			{
				// Binding to port 0 lets the system choose a free port, which is then released for
				// the HTTP listener.
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				string url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/guarded/";
				probe.Stop();
				service.Prefixes.Add(url);
				// Basic authentication lets the handler read the user name and password that the
				// agent sent.
				service.AuthenticationSchemes = AuthenticationSchemes.Basic;
				service.Start();
				string seen = null;
				new Thread(() =>
				{
					try
					{
						// Serves a single request: it records the credentials and answers with a
						// fixed echo response, and any exception ends the thread silently.
						HttpListenerContext ctx = service.GetContext();
						HttpListenerBasicIdentity who = (HttpListenerBasicIdentity) ctx.User.Identity;
						seen = who.Name + ":" + who.Password;
						byte[] bytes = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
							+ "<echoResponse xmlns=\"urn:test:echo\"><echoResult>guarded answer</echoResult></echoResponse></soap:Body></soap:Envelope>");
						ctx.Response.ContentType = "text/xml; charset=utf-8";
						ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
						ctx.Response.Close();
					}
					catch (Exception)
					{
					}
				}) { IsBackground = true }.Start();
				// The authentication definition guard holds HTTP basic credentials, and the
				// redirect action sends echo's input to the local listener using them.
				Configure("<ap:authenticationDef name=\"guard\"><ap:httpBasic username=\"agent\" password=\"secret\"/></ap:authenticationDef>",
					"<ap:operation name=\"echo\"><ap:input><ap:redirect><ap:uri>" + url + "</ap:uri><ap:useAuthentication ref=\"s:guard\"/></ap:redirect></ap:input></ap:operation>");
				Assert.Contains("guarded answer", Echo("away"));
				// The listener must have seen the configured basic credentials, joined by a colon.
				Assert.Equal("agent:secret", seen);
			}
		}
	}
}
