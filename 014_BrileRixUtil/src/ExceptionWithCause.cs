/*
 * Wraps Exception so a message and an optional cause reach the base constructors unchanged.
 */
using System;
using BrileRix.Framework.Misc;

namespace BrileRix.Util
{
	
	
	/// <summary>
	/// An exception with a cause.
	/// </summary>
	public class ExceptionWithCause: Exception, JThrowableWithCauseIntf {
		public ExceptionWithCause() {
			
		}
		
		public ExceptionWithCause(String msg): base(msg) {
		}
		
		/// <summary>
		/// Cause is stored as InnerException.
		/// </summary>
		public ExceptionWithCause(String msg, Exception cause): base(msg, cause) {
		}
	}
}
