using System;
using System.Xml;
using BrileRix.Framework.Misc;

namespace BrileRix.Util
{

/// <summary>
/// General Runtime Exception wrapper for keystore.config exceptions.
///
/// @since platform-1.2-breeze
/// </summary>
[Serializable]
public class KeystoreConfigException : ConfigException, KeystoreException, JThrowableWithCauseIntf
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public KeystoreConfigException() {}

	/// <summary>
	/// Constructor.
	///
	/// @param n the supplied xml node
	/// </summary>
	public KeystoreConfigException(XmlNode	n)
		: base(n)
	{
	}

	/// <summary>
	/// Constructor.
	///
	/// @param message the exception message
	/// </summary>
	public KeystoreConfigException(String message)
		: base(message)
	{
	}

	/// <summary>
	/// Constructor.
	///
	/// @param message the exception message
	/// @param n the supplied xml node
	/// </summary>
	public KeystoreConfigException(String message, XmlNode n)
		: base(message, n)
	{
	}

	/// <summary>
	/// Constructor.
	///
	/// @param message the exception message
	/// @param cause the causing exception
	/// </summary>
	public KeystoreConfigException(String message, Exception cause)
		: base(message, cause)
	{
	}

	/// <summary>
	/// Constructor.
	///
	/// @param message the exception message
	/// @param cause the causing exception
	/// @param n the supplied xml node
	/// </summary>
	public KeystoreConfigException(String message, Exception cause, XmlNode n)
		: base(message, cause, n)
	{
	}

}


}
