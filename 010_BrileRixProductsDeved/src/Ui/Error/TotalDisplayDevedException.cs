/*
 * An exception whose construction logs it through the DevedException constructors and then adds an
 * AwpxError to the page handler's request context.
 */
using System;
using BrileRix.Awpx.Page;

namespace BrileRix.Products.Deved.Ui.Error {
	[Serializable]
    public class TotalDisplayDevedException : DevedException {
		public TotalDisplayDevedException(AwpxPageHandler pageHandler, System.String displayText, System.String logText, System.Exception e)
            : base(displayText, logText, e) {
			SetError(pageHandler, displayText, e);
		}

		public TotalDisplayDevedException(AwpxPageHandler pageHandler, System.String displayText, System.String logText)
            : base(displayText, logText) {
			SetError(pageHandler, displayText);
		}
	}
}
