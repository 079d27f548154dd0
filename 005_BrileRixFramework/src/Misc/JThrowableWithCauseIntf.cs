using System;

namespace BrileRix.Framework.Misc {
	/// <summary>
	/// Marks an exception that carries its cause. The cause is the exception's InnerException,
	/// which SOAP faults report as the fault's cause.
	/// </summary>
	public interface JThrowableWithCauseIntf {
		Exception InnerException { get; }
	}
}
