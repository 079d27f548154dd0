/*
 * An in-memory realm read once from a realm configuration element. The constructor parses each
 * user element into an entry of name, password and role set, keys it by name in UserMap, and
 * collects every role seen into AllRoles. Afterwards the state is only read: lookups query
 * UserMap, both CheckPwd overloads go through GetPassword, and the digest overload recomputes a
 * digest from prefix bytes, stored password and suffix bytes before comparing. Unknown users yield
 * null passwords and roles and false checks rather than exceptions.
 */
namespace BrileRix.Security.Realm
{
	using DigestHelper = BrileRix.Security.Util.DigestHelper;
	using ByteBuffer = BrileRix.Security.Util.ByteBuffer;
	using System;
	using System.Text;
	using System.Xml;
	using BrileRix.Util;
	using BrileRix.Util.Security;
	using BrileRix.Util.Text;
	using BrileRix.Security.Util;
	using BrileRix.Framework;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Logging;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.Xmlaccess.Utils;
	using BrileRix.Xmlaccess.Xml;
	using SbMapping = BrileRix.System_Mappings.StringBuilder;

	public class DOMRealmImpl : BrileRix.Util.Security.APRealm
	{
		private static readonly string CLASS_NAME;
		private static Logger Logger;
		private static TextManager Errors;

		// From APRealm.GetName()
		private string RealmName;

		/// <summary>
		/// Keyed by each user's name attribute and filled only in the constructor.
		/// </summary>
		private IJMap /* String => XMLRealmEntry */ UserMap;
		/// <summary>
		/// Union of the role sets of every parsed user, returned as is by GetRoles().
		/// </summary>
		private IJSet /* String */ AllRoles;

		private const string USER_TAG = "user";
		private const string NAME_ATTR = "name";
		private const string ROLES_ATTR = "roles";

		public DOMRealmImpl(Digester cfg, XmlElement realmElem, Encryptor simpleEncryptor)
		{
			_AP_Init();
			string errStr = null;
			AllRoles = new JHashSet();
			UserMap = new JHashMap();
			RealmName = realmElem.GetAttribute(NAME_ATTR);
			// This overload matches every descendant element named user in the amf namespace, not
			// only direct children.
			XmlNodeList userElems = realmElem.GetElementsByTagName(USER_TAG, "http://namespace.brilerix.com/amf");
			if (userElems == null || userElems.Count == 0)
			{
				// OK null or empty list.
				return;
			}
			int nUsers = userElems.Count;
			for (int i = 0; i < nUsers; i++)
			{
				XmlElement userElem = (XmlElement) userElems.Item(i);
				string username = userElem.GetAttribute(NAME_ATTR);
				// A user without a name is reported to the Digester and skipped, and parsing
				// carries on with the next element.
				if ("".Equals(username))
				{
					errStr = Errors.GetText("user-missing-attr", NAME_ATTR);
					cfg.ReportError(ErrorList.ERROR, userElem, null, errStr, null);
				}
				else
				{
					string pwd = (new ACFPasswordHandler(userElem, simpleEncryptor)).GetPassword();
					// A missing password is stored as "", so such a user exists and the clear-text
					// CheckPwd succeeds only for an empty password.
					if (pwd == null)
					{
						pwd = "";
					}

					// If roles attribute is empty, roles list will be empty.
					IJSet roles = new JHashSet();
					string rolesList = userElem.GetAttribute(ROLES_ATTR);
					if (!"".Equals(rolesList))
					{
						// Splits on commas and trims each token, so roles="admin, ops" gives the
						// set {"admin", "ops"}.
						for (JStringTokenizer st = new JStringTokenizer(rolesList, ","); st.HasMoreTokens(); )
						{
							string role = st.NextToken().Trim();
							roles.Add(role);
						}
					}

					// Roles join the realm-wide set before the entry is stored.
					AllRoles.AddAll(roles);
					XMLRealmEntry entry = new XMLRealmEntry(username, pwd, roles);
					UserMap.Put(username, entry);
					if (Logger.IsLoggable(Level.FINE))
					{
						object[] objs = new object[] { RealmName, entry };
						errStr = Errors.GetText("user-in-realm", objs);
						Logger.Fine(errStr);
					}
				}
			}
		}

		public virtual string GetName()
		{
			return RealmName;
		}

		public virtual IJSet /* String */ GetUsers()
		{
			return UserMap.KeySet();
		}

		public virtual bool DoesUserExist(string usr)
		{
			return UserMap.ContainsKey(usr);
		}

		/// <summary>
		/// Null only for an unknown user, which is how both CheckPwd overloads tell "Unknown user."
		/// apart from "Wrong password.".
		/// </summary>
		public virtual string GetPassword(string usr)
		{
			string password = null;
			XMLRealmEntry e = (XMLRealmEntry) UserMap.Get(usr);
			if (e != null)
			{
				password = e.Pwd;
			}
			return password;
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

			// Plain, case-sensitive string comparison against the stored password.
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

		public virtual bool CheckPwd(string usr, string digestedPwd, string digestAlg, byte[] prefixBytes, byte[] suffixBytes, StringBuilder errMsg)
		{
			// Only the exact name "SHA1" is accepted; any other algorithm, null included, throws
			// instead of returning false.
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

			// The expected value is the digest of prefixBytes + UTF-8 password bytes +
			// suffixBytes, compared as a string, so digestedPwd must be in the string form
			// DigestHelper.Digest produces.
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

		public virtual IJSet /* String */ GetRoles(string usr)
		{
			IJSet roles = null;
			XMLRealmEntry e = (XMLRealmEntry) UserMap.Get(usr);
			if (e != null)
			{
				// Hands back the entry's own role set, the same object stored in UserMap.
				roles = e.Roles;
			}
			return roles;
		}

		public virtual IJSet /* String */ GetRoles()
		{
			return AllRoles;
		}

		public virtual bool IsUserInRole(string usr, string role)
		{
			bool isInRole = false;
			// A null user or role gives false without a lookup; an unknown user also gives false
			// because GetRoles returns null.
			if (usr == null || role == null)
			{
				return isInRole;
			}
			else
			{
				IJSet userRoles = GetRoles(usr);
				if (userRoles != null)
				{
					isInRole = userRoles.Contains(role);
				}
			}
			return isInRole;
		}

		/// <summary>
		/// Null arguments contribute no bytes; if UTF-8 is reported unsupported, the password is
		/// encoded with the default StringSupport.GetBytes instead.
		/// </summary>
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

		static DOMRealmImpl()
		{
			CLASS_NAME = Package.NAME + ".DOMRealmImpl";
			Logger = Logger.GetLogger(CLASS_NAME);
			Errors = Security.Realm.Package.Errors;
		}

		/// <summary>
		/// Holds one user's name, password and roles; ToString gives text such as User "u1" with
		/// the following roles: "a,b". for FINE logging.
		/// </summary>
		internal class XMLRealmEntry
		{
			// The only way to construct is with username, pwd, and maybe roles.
			internal XMLRealmEntry(string username, string pwd, IJSet roles)
			{
				_AP_Init();
				Username = username;
				Pwd = pwd;
				Roles = roles;
			}

			public override string ToString()
			{
				StringBuilder str = new StringBuilder();
				SbMapping.append(SbMapping.append(SbMapping.append(str, "User \""), Username), "\" with ");
				if (Roles == null || Roles.Size() == 0)
				{
					SbMapping.append(str, "no roles.");
				}
				else
				{
					SbMapping.append(str, "the following roles: \"");

					string delim = "";
					for (IJIterator it = Roles.Iterator(); it.HasNext(); )
					{
						StringBufferSupport.Append(SbMapping.append(str, delim), it.Next());
						delim = ",";
					}

					SbMapping.append(str, "\".");
				}
				return str.ToString();
			}

			internal string Username;
			internal string Pwd;
			internal IJSet Roles;

			private void _AP_Init()
			{
				Username = null;
				Pwd = null;
				Roles = null;
			}
		}

		/*
		 * COMMON STATE
		 */
		private void _AP_Init()
		{
			// Called first in the constructor, before the collections are created; each field is
			// then reassigned there.
			RealmName = null;
			UserMap = null;
			AllRoles = null;
		}
	}
}
