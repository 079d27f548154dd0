using System.Text;
using System.Xml;
using BrileRix.AgentSec.Encrypt;
using BrileRix.Security.Realm;
using BrileRix.Util.Security;
using Xunit;

namespace BrileRix.Tests.Security
{
	/// <summary>
	/// Authentication of a user against a realm that the test user-information module's
	/// configuration holds (APRealmFactory picks the realm class from its type URI); the password in
	/// the configuration may be encrypted by the encryption module.
	/// </summary>
	public class RealmTests
	{
		private const string AMF = TestKeys.AMF;

		private static APRealm Realm(string users, Encryptor encryptor)
		{
			XmlElement parent = TestKeys.Element("<ap:userInfoTestModuleConfiguration xmlns:ap=\"" + AMF + "\">"
				+ "<ap:realm name=\"test\" type=\"" + APRealmFactory.DOM_REALM_URI_V1 + "\">" + users + "</ap:realm>"
				+ "</ap:userInfoTestModuleConfiguration>");
			return APRealmFactory.NewRealm(null, parent, encryptor);
		}

		[Fact]
		public void UserIsAuthenticatedWithTheRightPasswordOnly()
		{
			APRealm realm = Realm("<ap:user name=\"alice\" password=\"wonder\" roles=\"admin, users\"/>", null);
			StringBuilder err = new StringBuilder();
			Assert.True(realm.CheckPwd("alice", "wonder", err));
			Assert.False(realm.CheckPwd("alice", "guess", err));
			Assert.Contains("Wrong password", err.ToString());
			Assert.False(realm.CheckPwd("bob", "wonder", null));
			Assert.True(realm.IsUserInRole("alice", "users"));
			Assert.False(realm.IsUserInRole("alice", "guests"));
		}

		[Fact]
		public void EncryptedPasswordIsDecrypted()
		{
			SimpleEncryptionModule encryptor = new SimpleEncryptionModule();
			APRealm realm = Realm("<ap:user name=\"carol\" encryptedPassword=\"" + encryptor.Encrypt("hidden") + "\"/>"
				+ "<ap:user name=\"dave\" password=\"plain\"/>", encryptor);
			Assert.True(realm.CheckPwd("carol", "hidden", null));
			Assert.True(realm.CheckPwd("dave", "plain", null));
		}
	}
}
