using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using BrileRix.AgentSec.Keystore;
using BrileRix.Security.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Tests.Security
{
	/// <summary>
	/// The test signer's certificate and private key (data/signer.pfx), put once into the current
	/// user's "My" certificate store with Mono's certmgr, and a keystore of the agent (msKeystore)
	/// over that store that names it "signer".
	/// </summary>
	public static class TestKeys
	{
		public const string AMF = "http://namespace.brilerix.com/amf";
		public static readonly X509Certificate2 Signer;
		public static readonly string SignerKeyId;
		private static readonly object Lock = new object();

		static TestKeys()
		{
			Signer = new X509Certificate2(DataFile("signer.pfx"), "", X509KeyStorageFlags.Exportable);
			SignerKeyId = Convert.ToBase64String(new Microsoft.Web.Services.Security.X509.X509Certificate(Signer).GetKeyIdentifier());
			ProcessStartInfo start = new ProcessStartInfo("certmgr", "-add -c -p \"\" My \"" + DataFile("signer.pfx") + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (Process p = Process.Start(start))
			{
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
		}

		public static string DataFile(string name, [CallerFilePath] string path = "")
		{
			return Path.Combine(Path.GetDirectoryName(path), "data", name);
		}

		public static XmlElement Element(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		/// <summary>
		/// A validated keystore "ks" over the current user's "My" store, with the alias "signer".
		/// </summary>
		public static Keystore NewKeystore()
		{
			lock (Lock)
			{
				XmlElement ksElem = Element("<ap:keystore xmlns:ap=\"" + AMF + "\" name=\"ks\">"
					+ "<ap:msKeystore provider=\"System\" location=\"CurrentUser\" name=\"MyStore\"/></ap:keystore>");
				Keystore ks = KeystoreBase.NewInstance(new QName(AMF, "ks"), ksElem);
				ks.RegisterKeyConfiguration("signer", new KeyConfig("signer", SignerKeyId));
				ks.Validate();
				return ks;
			}
		}
	}

	/// <summary>
	/// Resolves every keystore reference to one keystore, as the keystore module does by name.
	/// </summary>
	public class OneKeystore : Dereferencer
	{
		private readonly object Keystore;

		public OneKeystore(object keystore)
		{
			Keystore = keystore;
		}

		public object FindObject(QName qname)
		{
			return Keystore;
		}
	}
}
