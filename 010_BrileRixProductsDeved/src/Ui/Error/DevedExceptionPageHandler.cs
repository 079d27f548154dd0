using System;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Framing;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Util;
namespace BrileRix.Products.Deved.Ui.Error {

	/// <summary> Handles displaying error screen for a given exception in the Navigation State.</summary>
	public class DevedExceptionPageHandler : DevedPageHandler {
		public virtual System.String GetErrorId() {
			return BrileRix.Products.Deved.Ui.Error.DevedException.ERROR_ID;
		}

		public virtual System.String GetWindowTitle() {
			return Support.ToString(GetTextOrKey(DevedI18N_Constants.I18N_WINDOW_TITLE)) + " - " + Support.ToString(GetTextOrKey(DevedI18N_Constants.I18N_ERROR_WINDOW_TITLE));
		}

		/// <summary> Returns an error source as a string.</summary>
		public virtual System.String GetErrorSource() {
			return DevedException.ERROR_SOURCE;
		}

		/// <summary> Returns an error anchor or empty string if null.</summary>
		public virtual System.String GetErrorAnchor() {
			// Anchor is set in OnEnter; it stays null when the exception has no anchor.
			if (Anchor != null) {
				return Anchor;
			} else {
				return "";
			}
		}

		public virtual System.String GetExceptionMessage() {
			return ((Message == null) ? "" : Message);
		}

		public virtual System.Exception GetException() {
			return Exception;
		}

		/// <summary> Returns the stack trace to the exception associated with this error page or empty string.</summary>
		public virtual System.String GetStackTrace() {
			if (Exception != null) {
				if (Exception is AwpxException) {
					return ((AwpxException) Exception).GetStackTraceAsString();
				} else {
					return StringUtil.GetStackTrace(Exception);
				}
			} else return "";
		}

		/// <summary> Returns the webservice id.</summary>
		public virtual System.String GetWebServiceId() {
			return WebServiceId;
		}

		/// <summary> Handles the error page actions: either rediscovers the deployed web services
		/// and shows the resources, or returns to the entry page.
		/// </summary>
		public override AwpxForward DefaultHandler() {
			// ConsumeAction is checked in order, so only one action is handled per request.
			if (GetRequestContext().ConsumeAction(ACTION_DISCOVER)) {
				//clearing
				ClearNavigationState();
				SetWsIdToCookies(null);

				//re-discovery of deployed web services and operations
				try {
					// The model is loaded lazily here, before discovery, for the case where no
					// container exists yet.
					if (KuiModel.GetContainer() == null) {
						ModelLoader.Load(this);
					}

					KuiModel.Discover();
				} catch (KomDiscoveryException de) {
					// Constructing TotalDisplayDevedException already logs the error and records
					// it on this page handler.
					System.Exception de2 = new TotalDisplayDevedException(this, GetTextOrKey(DevedI18N_Constants.I18N_DISCOVERY_ERROR), "Discovery error", de);
					if (de2 == de) {
						throw;
					} else {
						throw de2;
					}
				}

				AwpxFramingNavigator fn = new AwpxFramingNavigator(this);

				fn.SetCommand("resources");

				//go to main page handler to display resources
				return CreateForwardToPageHandler(typeof (MainPageHandler), false);
			} else if (GetRequestContext().ConsumeAction(ACTION_ENTRY_PAGE)) {
				// Only the service and operation selection are dropped here, unlike the full clear
				// done by the discover action.
				RemoveNavigationStateAttribute("wsid");
				RemoveNavigationStateAttribute("opid");

				SetWsIdToCookies(null);

				//forward to the entry page
				return CreateForwardToPageHandler(typeof (MainPageHandler), true);

			} else {
				return null;
			}
		}

		public const String ACTION_DISCOVER = "discoverAfterErrorAction";
		public const String ACTION_ENTRY_PAGE = "entryPageAction";

		private String WebServiceId;
		private String Anchor;
		private String Message;
		private System.Exception Exception;

		public override AwpxForward OnEnter() {
			// Reads the exception stored under "exception" by DisplayPartialException or by other
			// handlers.
			Exception = (System.Exception)GetRequestContext().GetRequestAttribute("exception");
			if (Exception != null) {
				if (Exception is AwpxAnchoredException) {
					Anchor = ((AwpxAnchoredException) Exception).GetAnchor();
				}

				Message = Exception.Message;

				// Walks the root-cause chain so that the innermost non-null message and the
				// deepest non-null anchor are the ones shown.
				System.Exception e = Exception;
				do {
					if (e is AwpxAnchoredException) {
						String tempAnchor = ((AwpxAnchoredException) e).GetAnchor();
						if (tempAnchor != null) {
							Anchor = tempAnchor;
						}
					}

					if (e is AwpxException) {
						e = ((AwpxException) e).GetRootCause();
					} else if (e is DevedException) {
						e = ((DevedException) e).GetRootCause();
					} else {
						// Any other exception type ends the walk, because only these two types
						// expose a root cause.
						break;
					}

					if (e != null) {
						if (e.Message != null) {
							Message = e.Message;
						}
					} else {
						break;
					}
				} while (e != null);
			}

			return null;
		}
	}
}
