using System;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Products.Deved.Ui.Util;

namespace BrileRix.Products.Deved.Ui.Error {

	/// <summary> A root class for all Simple WebUI exceptions.</summary>
	[Serializable]
    public abstract class DevedException : SystemException, AwpxAnchoredException, AwpxLoggedException {

		private System.Exception RootCause;
		private String Anchor;

		public const String ERROR_SOURCE = "DevedExceptionErrorSource";
		public const String ERROR_ID = "DevedExceptionErrorId";

		/// <summary> Glorified constructor to be overriden by subclasses.</summary>
		protected internal DevedException()
            : base() {
			// Each exception gets its own anchor so the shown error can be matched to its log
			// entry; this constructor does not log.
			Anchor = AwpxLoggerUtil.MakeExceptionAnchor();
		}

		protected internal DevedException(String displayText)
            : base(displayText) {
			Anchor = AwpxLoggerUtil.MakeExceptionAnchor();
			// Logging runs inside the constructor, so every instance created this way is logged
			// once, even if it is never thrown.
			LogError();
		}

		/// <summary> Designed for cases where we want to display text to the user
		/// and also log a more detailed text.
		/// </summary>
		protected internal DevedException(String displayText, String logText)
            : base(displayText) {
			Anchor = AwpxLoggerUtil.MakeExceptionAnchor();
			LogError(logText);
		}

		/// <summary> Constructor for wrapping an exception.</summary>
		protected internal DevedException(System.Exception e) {
			// Calls the base constructor with no message, so the display text falls back to the
			// base message.
			RootCause = e;
			Anchor = AwpxLoggerUtil.MakeExceptionAnchor();
			LogError();
		}

		/// <summary> Constructor for wrapping an exception and adding display text.</summary>
		protected internal DevedException(String displayText, System.Exception e)
            : base(displayText) {
			RootCause = e;
			Anchor = AwpxLoggerUtil.MakeExceptionAnchor();
			LogError();
		}

		/// <summary> Constructor for wrapping an exception and adding display and log text.</summary>
		protected internal DevedException(String displayText, String logText, System.Exception e)
            : base(displayText) {
			RootCause = e;
			Anchor = AwpxLoggerUtil.MakeExceptionAnchor();
			LogError(logText);
		}

		public virtual System.String GetAnchor() {
			return Anchor;
		}

		public virtual System.Exception GetRootCause() {
			return RootCause;
		}

		/// <summary> Returns the string of the root cause, or an empty string if null.</summary>
		public virtual System.String GetRootCauseString() {
			// The leading newline lets LogError append this value directly after the message.
			return ((RootCause == null)?"":"\n" + Support.ToString(RootCause.ToString()));
		}

		/// <summary> Returns the message, or empty string if null.</summary>
		public virtual System.String GetDisplayTextString() {
			return ((base.Message == null) ? "" : base.Message);
		}

		protected internal virtual void LogError() {
			LogError(null);
		}

		protected internal virtual void LogError(String logText) {
			// Log line layout: display text, then the optional log text, then the root cause, each
			// on a new line.
			DevedLogger.GetLogger().Log(Level.SEVERE, Support.ToString(GetDisplayTextString()) + Support.ToString(((logText == null)?"":"\n" + Support.ToString(logText))) + Support.ToString(GetRootCauseString()), this);
		}

		/// <summary> This method abstracts out the steps that it takes to actuall put an exception
		/// into the form of an error.  The purpose of doing this is that exception handling code
		/// is complex and the fact that we are placing exceptions in the request context as errors
		/// should be abstracted out.
		/// </summary>
		protected internal virtual void SetError(AwpxPageHandler pageHandler, String displayText)
		{
		    SetError(pageHandler, displayText, null);
		}

		protected internal virtual void SetError(AwpxPageHandler pageHandler, String displayText, System.Exception e)
		{
		    // An error is recorded even when there is no exception, for text-only errors.
		    AwpxError error = new AwpxError(ERROR_SOURCE, ERROR_ID, displayText);
		    if (e != null)
		    {
		        error.SetException(e);
		    }
		    pageHandler.GetRequestContext().AddError(error);
		}
	}
}
