/*
 * A serializable exception type whose four constructors forward an optional message and cause to
 * the ExceptionWithCause base.
 */
using System;
using BrileRix.Util;
using BrileRix.Framework.Misc;

namespace BrileRix.Wsutility.Wsdl
{
	[Serializable]
	public class WSDLReadingException : ExceptionWithCause, JThrowableWithCauseIntf
	{
		public WSDLReadingException (): base()
		{
		}
				
		public WSDLReadingException (string message) : base (message)
		{
		}

		public WSDLReadingException (string message, Exception cause): base (message, cause) {}
				
		/// <summary>
		/// The message becomes the cause's ToString text, or null when no cause is given.
		/// </summary>
		public WSDLReadingException (Exception cause): base (cause ==  null ? null : cause.ToString(), cause) {}

	}
}
