using System;

using BrileRix.Framework.Misc;

namespace BrileRix.Util
{
	/// <summary>
	/// Title:        RuntimeExceptionWithCause
	/// Description:  Exception with cause that extends a Java RuntimeException. You
	///               should NOT extend this class. If you need a customized exception,
	///               extend one of the standard exceptions instead.
	/// </summary>
	public class RuntimeExceptionWithCause : System.SystemException, JThrowableWithCauseIntf{
		//--- Constructors for RuntimeExceptionWithCause ---

		public RuntimeExceptionWithCause()
			: base()    {}
    
		/// <summary>
		/// Serves callers with a message but no underlying cause.
		/// </summary>
		public RuntimeExceptionWithCause(String msg)
			: base(msg)    {}
    
		/// <summary>
		/// The cause is passed to the base constructor and becomes InnerException.
		/// </summary>
		public RuntimeExceptionWithCause(String msg, System.Exception cause)
			: base(msg, cause)    {}
	}
}
