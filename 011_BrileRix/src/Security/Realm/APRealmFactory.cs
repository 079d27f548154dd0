/*
 * Builds an APRealm from configuration. It finds the realm child element and takes the
 * implementation class from its class attribute, or else maps its type URI to one of the two
 * built-in realm classes. It then constructs that class reflectively through its (Digester,
 * XmlElement, Encryptor) constructor. Failures are logged and reported to the Digester rather than
 * thrown, so callers get null both when no realm is configured and when construction fails.
 */
namespace BrileRix.Security.Realm
{
	using System;
	using System.Reflection;
	using System.Xml;
	using BrileRix.Util;
	using BrileRix.Util.Security;
	using BrileRix.Util.Text;
	using BrileRix.Framework;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Logging;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.Xmlaccess.Utils;
	using BrileRix.Xmlaccess.Xml;

	public class APRealmFactory
	{
		private const string CLASS_LOCAL = "APRealmFactory";
		private const string REALM_TAG = "realm";
		private const string TYPE_ATTR = "type";
		private const string CLASS_ATTR = "class";
		public const string DOM_REALM_URI_V1 = "http://impls.brilerix.com/security/realm/DOMRealmImpl/1/0";
		public const string DUMMY_REALM_URI_V1 = "http://impls.brilerix.com/security/realm/DummyRealmImpl/1/0";

		private static readonly string CLASS_NAME;
		private static Logger Logger;
		private static TextManager Errors;

		/// <summary>
		/// The names Uri2class hands to the reflective lookup for the two built-in realm type URIs.
		/// </summary>
		private static readonly string DOM_REALM_CLASS = typeof(DOMRealmImpl).AssemblyQualifiedName;
		private static readonly string DUMMY_REALM_CLASS = typeof(DummyRealmImpl).AssemblyQualifiedName;

		public static APRealm NewRealm(Digester cfg, XmlElement parentElem, Encryptor simpleEncryptor)
		{
			string errStr = null;
			XmlElement realmElem = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(parentElem, "http://namespace.brilerix.com/amf", REALM_TAG);
			if (realmElem == null)
			{
				return null;
			}
			// XmlElement.GetAttribute returns an empty string for a missing attribute, so an
			// absent class attribute falls through to the type URI mapping below.
			string className = realmElem.GetAttribute(CLASS_ATTR);
			string type = realmElem.GetAttribute(TYPE_ATTR);
			if ("".Equals(className))
			{
				className = Uri2class(type);
			}
			APRealm realm = null;
			// Any realm class used here must expose a constructor with exactly these three
			// parameter types in this order; DOMRealmImpl and DummyRealmImpl both do.
			Type[] ctrParameterTypes = new Type[] { typeof(Digester), typeof(XmlElement), typeof(Encryptor) };
			object[] ctrArguments = new object[] { cfg, realmElem, simpleEncryptor };
			try
			{
				Type acClass = ReflectionSupport.ClassForName(className);
				ConstructorInfo constructor = ReflectionSupport.GetConstructor(acClass, ctrParameterTypes);
				realm = (BrileRix.Util.Security.APRealm) constructor.Invoke(ctrArguments);
			}
			catch (Exception e)
			{
				// Reached by any failure in class lookup, constructor lookup, invocation or the
				// cast, for example a class that is not an APRealm; the message names both the
				// type and the class, is reported against the realm element, and null is returned.
				object[] objs = new object[] { type, className };
				errStr = Errors.GetText("realm-impl-construction-exception", objs);
				Logger.Log(Level.WARNING, errStr, e);
				cfg.ReportError(ErrorList.ERROR, realmElem, e, errStr, null);
				return null;
			}
			object[] builtObjs = new object[] { realm.GetName(), type, className };
			errStr = Errors.GetText("realm-impl-built", builtObjs);
			Logger.Fine(errStr);
			return realm;
		}

		/// <summary>
		/// Maps a type URI to a built-in class name; any other URI, including an empty one, yields
		/// "".
		/// </summary>
		private static string Uri2class(string uri)
		{
			if (DOM_REALM_URI_V1.Equals(uri))
			{
				return DOM_REALM_CLASS;
			}
			else if (DUMMY_REALM_URI_V1.Equals(uri))
			{
				return DUMMY_REALM_CLASS;
			}
			else
			{
				return "";
			}
		}

		static APRealmFactory()
		{
			// Package here resolves to BrileRix.Security.Realm.Package, so the logger name becomes
			// "com.brilerix.security.realm.APRealmFactory".
			CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;
			Logger = Logger.GetLogger(CLASS_NAME);
			Errors = Security.Realm.Package.Errors;
		}

		public APRealmFactory()
		{
		}
	}
}
