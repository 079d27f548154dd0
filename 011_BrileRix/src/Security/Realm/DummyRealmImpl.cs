namespace BrileRix.Security.Realm
{
	using DigestHelper = BrileRix.Security.Util.DigestHelper;
	using ByteBuffer = BrileRix.Security.Util.ByteBuffer;
	using System;
	using System.Text;
	using System.Xml;
	using BrileRix.DOM;
	using BrileRix.Util;
	using BrileRix.Util.Security;
	using BrileRix.Util.Text;
	using BrileRix.Security.Util;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.Xmlaccess.Utils;
	using BrileRix.Xmlaccess.Xml;
	using SbMapping = BrileRix.System_Mappings.StringBuilder;

	/// <summary>
	/// Test realm that accepts any non-blank user name and checks fixed passwords; it holds no
	/// state.
	/// </summary>
	public class DummyRealmImpl : BrileRix.Util.Security.APRealm
	{
		public DummyRealmImpl()
		{
		}

		public DummyRealmImpl(Digester newConf, XmlElement realmElem, Encryptor simpleEncryptor) : this()
		{
		}

		public virtual string GetName()
		{
			return "DummyRealm";
		}

		/// <summary>
		/// DummyRealm does not support this method. If you want to use this method,
		/// use DOMRealm, or write another APRealm implementation.
		/// <p>
		/// This method throws a NotSupportedException.
		/// </summary>
		/// <returns> none </returns>
		public virtual IJSet /* String */ GetUsers()
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// This method returns true if the passed user name is not empty, ignoring
		/// leading and trailing whitespace.
		/// </summary>
		/// <param name="usr"> a username </param>
		/// <returns> whether the username is known </returns>
		public virtual bool DoesUserExist(string usr)
		{
			// Null, empty and whitespace-only names count as unknown users.
			return !("".Equals(CanonicalizeUsername(usr)));
		}

		private string CanonicalizeUsername(string usr)
		{
			if (usr == null)
			{
				return "";
			}
			else
			{
				return usr.Trim();
			}
		}

		/// <summary>
		/// Names are trimmed first, so " regularJoe " matches "regularJoe". Any other non-blank
		/// name has an empty password, so an empty clear password is accepted for it.
		/// </summary>
		public virtual string GetPassword(string usr)
		{
			usr = CanonicalizeUsername(usr);
			if ("".Equals(usr))
			{
				return null;
			}

			string realmPwd = null;
			if ("BrileRix".Equals(usr))
			{
				realmPwd = "prince";
			}
			else if ("regularJoe".Equals(usr))
			{
				realmPwd = "pauper";
			}
			else
			{
				realmPwd = "";
			}
			return realmPwd;
		}

		public virtual bool CheckPwd(string usr, string clearPwd, StringBuilder errMsg)
		{
			string realmPwd = GetPassword(usr);
			if (realmPwd == null)
			{
				if (errMsg != null)
				{
					SbMapping.append(errMsg, "Unknown user.");
				}
				return false;
			}

			if (!realmPwd.Equals(clearPwd))
			{
				if (errMsg != null)
				{
					SbMapping.append(errMsg, "Wrong password.");
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same digest rule as the XML realm: only "SHA1", bytes hashed as prefix, UTF-8 password,
		/// suffix.
		/// </summary>
		public virtual bool CheckPwd(string usr, string digestedPwd, string digestAlg, byte[] prefixBytes, byte[] suffixBytes, StringBuilder errMsg)
		{
			if (!"SHA1".Equals(digestAlg))
			{
				throw new System.NotSupportedException("The \"" + GetName() + "\" Realm does not support digest algorithm \"" + digestAlg + "\".");
			}
			string realmPwd = GetPassword(usr);
			if (realmPwd == null)
			{
				if (errMsg != null)
				{
					SbMapping.append(errMsg, "Unknown user.");
				}
				return false;
			}

			string digest = Digest(prefixBytes, realmPwd, suffixBytes);

			if (!digest.Equals(digestedPwd))
			{
				if (errMsg != null)
				{
					SbMapping.append(errMsg, "Wrong password.");
				}
				return false;
			}

			return true;
		}

		private static string Digest(byte[] nbyt, string cstr, byte[] pbyt)
		{
			byte[] cbyt = null;
			if (cstr != null)
			{
				try
				{
					cbyt = StringSupport.GetBytes(cstr, "UTF-8");
				}
				catch (JUnsupportedEncodingException)
				{
					cbyt = StringSupport.GetBytes(cstr);
				}
			}

			ByteBuffer buf = new ByteBuffer();
			if (nbyt != null)
			{
				buf.Append(nbyt);
			}
			if (cbyt != null)
			{
				buf.Append(cbyt);
			}
			if (pbyt != null)
			{
				buf.Append(pbyt);
			}

			string digest = DigestHelper.Digest(buf.GetBytes());
			return digest;
		}

		/// <summary>
		/// DummyRealm does not support this method. If you want to use this method,
		/// use DOMRealm, or write another APRealm implementation.
		/// <p>
		/// This method throws a NotSupportedException.
		/// </summary>
		/// <returns> none </returns>
		public virtual IJSet /* String */ GetRoles(string usr)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// DummyRealm does not support this method. If you want to use this method,
		/// use DOMRealm, or write another APRealm implementation.
		/// <p>
		/// This method throws a NotSupportedException.
		/// </summary>
		/// <returns> none </returns>
		public virtual IJSet /* String */ GetRoles()
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Only the exact, untrimmed name "BrileRix" is in any role, and it is in every role.
		/// </summary>
		public virtual bool IsUserInRole(string usr, string role)
		{
			return "BrileRix".Equals(usr);
		}
	}
}
