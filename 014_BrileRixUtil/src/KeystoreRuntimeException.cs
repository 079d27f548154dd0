using System;

using BrileRix.Framework.Misc;

namespace BrileRix.Util
{

/// <summary>
/// General Runtime Exception wrapper
/// for keystore exceptions.
///
/// @since Hop-2.1-hopper
/// @since platform-1.2-breeze
/// </summary>
[Serializable]
public class KeystoreRuntimeException : RuntimeExceptionWithCause, KeystoreException, JThrowableWithCauseIntf
{

	/// <summary>
	/// Constructor.
	/// </summary>
	public KeystoreRuntimeException()
	{}

	/// <summary>
	/// Constructor.
	/// </summary>
	public KeystoreRuntimeException(String message)
	    : base(message)
	{ }

	/// <summary>
	/// Constructor.
	/// </summary>
	public KeystoreRuntimeException(String message, Exception cause)
	    : base(message, cause)
	{ }

}


}
