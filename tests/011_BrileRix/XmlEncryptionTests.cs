/*
 * Encrypts one element of a SOAP request and decrypts it again. Parameters builds encryption
 * parameters from XML naming a method and the key alias "signer", fills in defaults, resolves the
 * "ks" keystore reference to this instance's keystore and validates them. The encryptor replaces
 * the element with EncryptedData plus an EncryptedKey in the context's "request" document, and the
 * decryptor, given the same keystore, restores the clear element.
 */
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.AgentSec.MsgSec;
using BrileRix.AgentSec.MsgSec.XMLEnc;
using BrileRix.Common.MsgSec.XmlEnc;
using BrileRix.Framework.Util;
using BrileRix.Security.Util;
using BrileRix.Xmlaccess;
using Xunit;

namespace BrileRix.Tests.Security
{
	/// <summary>
	/// XML encryption of a SOAP message as the xmlenc module does it: the provider that
	/// ProviderFactory creates encrypts an element for the certificate of the configured encryption
	/// key, and decrypts it again with the private key that belongs to that certificate.
	/// </summary>
	public class XmlEncryptionTests
	{
		private const string AMF = TestKeys.AMF;
		private const string XENC = "http://www.w3.org/2001/04/xmlenc#";

		private readonly Keystore Keystore = TestKeys.NewKeystore();
		/// <summary>
		/// The factory's provider is cast to EncryptProvider, which hands out both the encryptor
		/// and the decryptor used below.
		/// </summary>
		private readonly EncryptProvider Provider = (EncryptProvider) ProviderFactory.GetEncryptProvider(null);

		/// <summary>
		/// Defaults are applied, then the keystore reference is resolved, and validation comes
		/// last, because it checks the method against the key found in the keystore; that check is
		/// where AES_128 is refused.
		/// </summary>
		private EncryptionParameters Parameters(string method)
		{
			EncryptionParameters p = new EncryptionParameters(TestKeys.Element(
				"<ap:encryptionParameters xmlns:ap=\"" + AMF + "\" xmlns:xenc=\"" + XENC + "\">"
				+ "<xenc:EncryptionMethod Algorithm=\"" + method + "\"/>"
				+ "<ap:encryptionKey><ap:alias>signer</ap:alias></ap:encryptionKey></ap:encryptionParameters>"),
				new KeystoreRef("ks"));
			p.SetNeededDefaults(EncryptionParameters.GetDefaultDefaults());
			p.DereferenceObjects(new OneKeystore(Keystore));
			p.Validate();
			return p;
		}

		[Fact]
		public void EncryptedElementIsDecryptedBack()
		{
			Context ctx = new ContextStandard(null, 0);
			ctx.Add("request", DocumentInstanceFactory.Create(
				"<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>"
				+ "<e:card xmlns:e=\"urn:test:pay\"><e:number>4111-1111</e:number></e:card></soapenv:Body></soapenv:Envelope>", false));
			IJSet elems = new JHashSet();
			elems.Add(ctx.GetDocument("request").GetElementsByTagName("card", "urn:test:pay")[0]);

			// "cardEnc" is the reference id that ends up as the Id of the EncryptedData and in the
			// key's DataReference.
			Provider.GetEncryptor().DoEncryptions(ctx, "request", elems, Parameters(XmlEncConstants.EncryptionMethods.RSA_1_5), false, "cardEnc");

			XmlDocument encrypted = ctx.GetDocument("request");
			Assert.DoesNotContain("4111-1111", encrypted.OuterXml);
			// One element was encrypted, so exactly one EncryptedKey is expected.
			Assert.Equal(1, encrypted.GetElementsByTagName("EncryptedKey", XENC).Count);
			XmlElement data = (XmlElement) encrypted.GetElementsByTagName("EncryptedData", XENC)[0];
			Assert.True(Provider.GetDecryptor().IsEncryptedData(data));
			// The encryptionRefId names the EncryptedData, and the key's reference points at it.
			Assert.Equal("cardEnc", data.GetAttribute("Id"));
			Assert.Equal("#cardEnc", ((XmlElement) encrypted.GetElementsByTagName("DataReference", XENC)[0]).GetAttribute("URI"));

			IJSet toDecrypt = new JHashSet();
			toDecrypt.Add(data);
			// Decryption needs the keystore with the private key that belongs to the certificate
			// the element was encrypted for.
			Provider.GetDecryptor().DoDecryptions(ctx, "request", toDecrypt, Keystore);

			XmlDocument clear = ctx.GetDocument("request");
			Assert.Equal("4111-1111", clear.GetElementsByTagName("number", "urn:test:pay")[0].InnerText);
			// Decryption removes the EncryptedKey as well as the EncryptedData.
			Assert.Equal(0, clear.GetElementsByTagName("EncryptedKey", XENC).Count);
		}

		[Fact]
		public void EncryptionMethodThatDoesNotFitTheKeyIsRefused()
		{
			Assert.Throws<XmlEncConfigException>(() => Parameters(XmlEncConstants.EncryptionMethods.AES_128));
		}
	}
}
