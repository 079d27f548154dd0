namespace BrileRix.Security.Util
{
	using System.Xml;
	using BrileRix.DOM;
	using BrileRix.Util;
	using BrileRix.Framework.Util;
	using BrileRix.Xmlaccess.Xml;

	/// <summary>
	/// Holds a reference to a keystore entry.  This entry is from a WSF deployment
	/// descriptor that has &lt;useKeystore&gt; elements.
	/// </summary>
	public class KeystoreRef
	{
		/// <summary>
		/// With no name or element, the reference points at the default keystore.
		/// </summary>
		public KeystoreRef()
		{
			_AP_Init();
			KeystorePrefixedName = DEFAULT_KEYSTORE_PNAME;
			UseKeystoreElem = null;
			KeystoreQName = GetDefaultKeystoreQName();
		}

		public KeystoreRef(string name)
		{
			_AP_Init();
			// A null name falls back to the default name; an empty name is not rejected here.
			KeystorePrefixedName = (name == null ? DEFAULT_KEYSTORE_PNAME : name);
			UseKeystoreElem = null;
			KeystoreQName = NewQName(KeystorePrefixedName, UseKeystoreElem);
		}

		/// <summary>
		/// A null element means the default keystore; otherwise the element must be useKeystore in
		/// the amf namespace and carry a non-empty ref attribute.
		/// </summary>
		public KeystoreRef(XmlElement root)
		{
			_AP_Init();
			UseKeystoreElem = root;
			if (UseKeystoreElem == null)
			{
				KeystorePrefixedName = DEFAULT_KEYSTORE_PNAME;
			}
			else
			{
				if (!Namespace.IsNodeNamed(root, "http://namespace.brilerix.com/amf", USE_KEYSTORE_TAG))
				{
					throw new KeystoreConfigException("Expecting an <ap:" + USE_KEYSTORE_TAG + "> element, got <" + NodeSupport.GetPrefix(root) + ":" + root.LocalName + ">.", root);
				}
				KeystorePrefixedName = root.GetAttribute(REF_ATTR);
			}

			if ("".Equals(KeystorePrefixedName))
			{
				throw new KeystoreConfigException("This <ap:" + USE_KEYSTORE_TAG + "> element has no \"" + REF_ATTR + "=\" attribute.", root);
			}

			// The prefixed name is resolved against the element's namespace declarations; an
			// unknown prefix becomes a KeystoreConfigException.
			KeystoreQName = NewQName(KeystorePrefixedName, UseKeystoreElem);
		}

		private static QName NewQName(string pname, XmlElement context)
		{
			QName qname = null;
			try
			{
				if (context == null)
				{
					qname = new QName(pname, "");
				}
				else
				{
					qname = new QName(pname, context);
				}
			}
			catch (QName.UnknownNamespaceException e)
			{
				throw new KeystoreConfigException("Keystore reference to namespace that does not exist: \"" + pname + "\": " + e.Message, e);
			}
			return qname;
		}

		private static void InitDefaultKeystoreQName()
		{
			lock (typeof(KeystoreRef))
			{
				if (DEFAULT_KEYSTORE_QNAME == null)
				{
					DEFAULT_KEYSTORE_QNAME = NewQName(DEFAULT_KEYSTORE_PNAME, null);
				}
			}
		}

		/// <summary>
		/// Created lazily; the null check is repeated under the lock so only one default name is
		/// stored.
		/// </summary>
		public static QName GetDefaultKeystoreQName()
		{
			if (DEFAULT_KEYSTORE_QNAME == null)
			{
				InitDefaultKeystoreQName();
			}
			return DEFAULT_KEYSTORE_QNAME;
		}

		/*
		 * DATA MEMBERS
		 */

		private static QName DEFAULT_KEYSTORE_QNAME = null;

		public const string USE_KEYSTORE_TAG = "useKeystore";
		public const string REF_ATTR = "ref";
		private const string DEFAULT_KEYSTORE_PNAME = "[DEFAULT-KEYSTORE]";

		/// <summary>
		/// Accessor for `element' field.
		/// </summary>
		/// <returns> DOM element of this keystore reference </returns>
		public virtual XmlElement GetUseKeystoreElem()
		{
			return UseKeystoreElem;
		}

		/// <summary>
		/// Accessor for `name' field.
		/// </summary>
		/// <returns> name of this keystore reference </returns>
		public virtual string GetKeystorePName()
		{
			return KeystorePrefixedName;
		}

		/// <summary>
		/// Accessor for `key' field.
		/// </summary>
		/// <returns> xml qualified name of keystore reference </returns>
		public virtual QName GetKeystoreQName()
		{
			return KeystoreQName;
		}

		private string KeystorePrefixedName;
		private XmlElement UseKeystoreElem;
		private QName KeystoreQName;

		/*
		 * COMMON STATE
		 */
		private void _AP_Init()
		{
			KeystorePrefixedName = null;
			UseKeystoreElem = null;
			KeystoreQName = null;
		}
	}
}
