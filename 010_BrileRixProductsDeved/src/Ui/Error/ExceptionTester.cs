using System;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Util;
namespace BrileRix.Products.Deved.Ui.Error {

	/// <summary> A class for debgging exceptions.</summary>
	public class ExceptionTester : KuiModelListener {
		private const String PARAM_DEBUG_EXCEPTION = "DebugException";
		private String Marker;
		private String Id;

		/// <summary> Will mark the KuiModel class as an exception thrower for our exception tester class.</summary>
		public static void SetTestException(AwpxPageHandler pageHandler) {
			// Expects the form "marker:id"; it splits at the first colon, and a value without a
			// colon is ignored.
			String attribute = pageHandler.GetNavigationStateAttribute(PARAM_DEBUG_EXCEPTION);
			if (attribute != null) {
				int colonIdx = attribute.IndexOf(":");
				if (colonIdx != - 1) {
					String marker = StringSupport.Substring(attribute, 0, colonIdx);
					String id = BrileRix.System_Mappings.String.substring(attribute, colonIdx + 1);
					// The constructor registers the instance with KuiModel, so no reference needs
					// to be kept.
					new ExceptionTester(marker, id);
				}
			}
		}

		/// <summary> Will throw a KuiWebServiceNotFoundException exception with the id and marker given.</summary>
		public ExceptionTester(String marker, String id) {
			Marker = marker;
			Id = id;
			KuiModel.SetIdListener(id, this);
		}

		public virtual void HandleEvent(int eventId) {
			// A fresh exception's stack trace is used to find out whether the marker appears among
			// the current callers.
			System.Exception tempEx = new System.Exception();
			String s = StringUtil.GetStackTrace(tempEx);
			if (s.IndexOf(Marker) != - 1) { /* only when find the caller */
				JSystem.Out.Println("----------- THROWING AN EXCEPTION FOR MARKER [" + Support.ToString(Marker) + "] AND ID [" + Support.ToString(Id) + "]"); //logging

				// The listener removes itself before throwing, so the test exception fires only
				// once.
				KuiModel.RemoveIdListener(Id);
				throw new KuiWebServiceNotFoundException("Provoked Throw for Debug, id = [" + Support.ToString(Id) + "] -- marker = [" + Support.ToString(Marker) + "]");
			}
		}
	}
}
