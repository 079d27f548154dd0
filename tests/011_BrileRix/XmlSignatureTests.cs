/*
 * Signs the Body of a SOAP request and checks the signature. SigningParameters names only the
 * alias "signer", takes the remaining values from the defaults and resolves the "ks" reference to
 * this instance's keystore. SignedMessage loads the envelope into a context, signs its Body and
 * returns the context. The tests then find the Signature element, check its value, the certificate
 * and what it covers, and judge the certificate chain with a trustIDs trust model. A separate test
 * shows that a keystore over the Trust store is reloaded after its shelf life.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.AgentSec.Keystore;
using BrileRix.AgentSec.MsgSec;
using BrileRix.AgentSec.MsgSec.XMLDSig;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.Common.Trust;
using BrileRix.Framework.Security;
using BrileRix.Framework.Security.Cert;
using BrileRix.Framework.Util;
using BrileRix.Security.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using Xunit;

namespace BrileRix.Tests.Security
{
	/// <summary>
	/// XML signature of a SOAP message as the xmldsig module does it: the provider that
	/// ProviderFactory creates signs the body with the key of the configured signing keystore, and
	/// checks the signature it finds in the WS-Security header; the trust model judges the signer.
	/// </summary>
	public class XmlSignatureTests
	{
		private const string AMF = TestKeys.AMF;
		/// <summary>
		/// The Body carries an Id attribute, and the Header is empty; the signature is expected to
		/// end up in a Security element there.
		/// </summary>
		private const string SOAP = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">"
			+ "<soapenv:Header/><soapenv:Body Id=\"body\"><e:echo xmlns:e=\"urn:test:echo\"><e:text>hello</e:text></e:echo></soapenv:Body></soapenv:Envelope>";

		private readonly Keystore Keystore = TestKeys.NewKeystore();
		private readonly DigSigProvider Provider = (DigSigProvider) ProviderFactory.GetDigSigProvider(null);

		private SignatureParameters SigningParameters()
		{
			SignatureParameters p = new SignatureParameters(TestKeys.Element(
				"<ap:signatureParameters xmlns:ap=\"" + AMF + "\"><ap:signingKey><ap:alias>signer</ap:alias></ap:signingKey></ap:signatureParameters>"),
				new KeystoreRef("ks"));
			p.SetNeededDefaults(SignatureParameters.GetDefaultDefaults());
			p.DereferenceObjects(new OneKeystore(Keystore));
			p.Validate();
			return p;
		}

		private Context SignedMessage()
		{
			Context ctx = new ContextStandard(null, 0);
			XmlDocument doc = new XmlDocument();
			// Whitespace nodes are kept as loaded, so the document that is signed has the same
			// text nodes as the one that is parsed.
			doc.PreserveWhitespace = true;
			doc.LoadXml(SOAP);
			ctx.Add("request", DocumentInstanceFactory.Create(doc, false));
			IJSet elems = new JHashSet();
			elems.Add(ctx.GetDocument("request").GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0]);
			// Only the Body is passed as an element to sign; the empty second set and the null
			// arguments are passed as they stand.
			Action.Result r = Provider.GetSigner().Sign(ctx, null, "request", elems, new JHashSet(), SigningParameters(), null);
			Assert.Same(Action.Result.CONTINUE_PHASE, r);
			return ctx;
		}

		private static XmlElement Signature(XmlDocument doc)
		{
			// Takes the first Signature in the XML-DSig namespace; each message here carries just
			// one.
			return (XmlElement) doc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
		}

		[Fact]
		public void SignedMessageVerifiesWithTheSignersCertificate()
		{
			XmlDocument doc = SignedMessage().GetDocument("request");
			XmlElement sig = Signature(doc);
			Assert.Equal("Security", sig.ParentNode.LocalName);
			SigHolder verifier = Provider.GetSignatureVerifier(sig);
			Assert.True(verifier.CheckSigValue());
			// The certificate in the signature is compared by thumbprint with the test signer
			// loaded from signer.pfx.
			Assert.Equal(TestKeys.Signer.Thumbprint,
				new System.Security.Cryptography.X509Certificates.X509Certificate2(verifier.GetCertificate().Certificate).Thumbprint);
			// The text element lies inside the signed Body, so the signature covers it too.
			Assert.True(verifier.Covers(new NodeHolder(doc.GetElementsByTagName("text", "urn:test:echo")[0])));
		}

		[Fact]
		public void ChangedMessageFailsTheSignatureCheck()
		{
			XmlDocument doc = SignedMessage().GetDocument("request");
			// Changing the signed text after signing makes the signature value check fail.
			doc.GetElementsByTagName("text", "urn:test:echo")[0].InnerText = "changed";
			Assert.False(Provider.GetSignatureVerifier(Signature(doc)).CheckSigValue());
		}

		[Fact]
		public void TrustIDsTrustsOnlyTheCertificatesOfItsKeystore()
		{
			// A trustIDs model that uses keystore "ks" has to be resolved through OneKeystore and
			// validated before IsTrusted is called.
			TrustModel model = TrustModelFactory.NewTrustModel(TestKeys.Element(
				"<ap:trustModel xmlns:ap=\"" + AMF + "\" type=\"trustIDs\"><ap:useKeystore ref=\"ks\"/></ap:trustModel>"));
			model.DereferenceObjects(new OneKeystore(Keystore));
			model.Validate();
			XmlDocument doc = SignedMessage().GetDocument("request");
			SigHolder verifier = Provider.GetSignatureVerifier(Signature(doc));
			Assert.True(verifier.CheckSigValue());
			Assert.True(model.IsTrusted(verifier.GetCertificateChain()));
			JX509Certificate stranger = new JX509Certificate(new Microsoft.Web.Services.Security.X509.X509Certificate(
				System.IO.File.ReadAllBytes(TestKeys.DataFile("stranger.cer"))));
			// stranger.cer is not in the keystore, so its certificate is not trusted.
			Assert.False(model.IsTrusted(new JX509Certificate[] { stranger }));
		}

		[Fact]
		public void KeystoreIsReloadedAfterItsShelfLifeAndKeepsTheKeyOfARenewedCertificate()
		{
			// The signer goes into the current user's Trust store before the keystore is built;
			// the renewed and stranger certificates go in only afterwards, so the keystore can see
			// them only by reloading.
			X509Store store = new X509Store("Trust", StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			X509Certificate2 renewed = new X509Certificate2(TestKeys.DataFile("signer-renewed.cer"));
			X509Certificate2 stranger = new X509Certificate2(TestKeys.DataFile("stranger.cer"));
			store.Add(TestKeys.Signer);
			try
			{
				Keystore ks = KeystoreBase.NewInstance(new QName(AMF, "trust"), TestKeys.Element("<ap:keystore xmlns:ap=\"" + AMF + "\" name=\"trust\">"
					+ "<ap:msKeystore provider=\"System\" location=\"CurrentUser\" name=\"TrustStore\" shelfLife=\"1\"/></ap:keystore>"));
				ks.RegisterKeyConfiguration("signer", new KeyConfig("signer", TestKeys.SignerKeyId));
				ks.Validate();
				store.Add(renewed);
				store.Add(stranger);
				// The wait of 1500 ms is meant to outlast the shelf life of 1 set on the keystore,
				// so the next access reloads the store.
				System.Threading.Thread.Sleep(1500);
				// Reloaded: the new certificate is there, and the alias keeps its key with one of its two certificates.
				Assert.True(ks.ContainsCert(new JX509Certificate(new Microsoft.Web.Services.Security.X509.X509Certificate(stranger)).GetPublicKey()));
				Assert.NotNull(ks.GetCertificate("signer"));
				Assert.NotNull(((JPrivateKey) ks.GetKey("signer", null)).Key);
			}
			finally
			{
				// Runs even when an assertion fails, so all three certificates are taken out of
				// the Trust store again.
				store.Remove(TestKeys.Signer);
				store.Remove(renewed);
				store.Remove(stranger);
				store.Close();
			}
		}

		[Fact]
		public void SigningKeyOfAnUnknownAliasIsRefused()
		{
			SignatureParameters p = new SignatureParameters(TestKeys.Element(
				"<ap:signatureParameters xmlns:ap=\"" + AMF + "\"><ap:signingKey><ap:alias>nobody</ap:alias></ap:signingKey></ap:signatureParameters>"),
				new KeystoreRef("ks"));
			p.DereferenceObjects(new OneKeystore(Keystore));
			// Without a key under the alias "nobody", validation fails with a
			// KeystoreConfigException.
			Assert.Throws<BrileRix.Util.KeystoreConfigException>(() => p.Validate());
		}
	}
}
