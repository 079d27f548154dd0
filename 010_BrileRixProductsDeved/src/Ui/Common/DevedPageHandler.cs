using System;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Framing;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Util;
namespace BrileRix.Products.Deved.Ui.Common {

	/// <summary> Superclass for all DevedUI PageHandlers.</summary>
	public class DevedPageHandler : AwpxPageHandler {

		/// <summary>
		/// Cookie that remembers the last web service id across sessions; SetWsIdToCookies writes
		/// it and GetWsIdFromCookies reads it.
		/// </summary>
		private const String COOKIE_LAST_WSID = "BrileRix_Express_lastWsId";

		protected internal FramingNavigator FramingNavigator;

		/// <summary>Return the product version.</summary>
		public virtual String GetProductVersion() {
			// Uses the literal key rather than I18N_APPLICATION_NAME; both hold
			// "application.name". With an empty version tag the result ends in a trailing space.
			return Support.ToString(GetTextOrKey("application.name")) + " " + Support.ToString(ProductVersion.GetVersionTag());
		}

		/// <summary> Returns the web application's context path.</summary>
		public virtual String ApplicationPath() {
			return GetRequestContext().GetApplicationPath();
		}

		/// <summary>Returns the link for the flash performnance page.</summary>
		public virtual String GetFlashLink() {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Builds "<appPath>/<moduleId>/FlashPerformancePageHandler.awpx"; the cast assumes the
			// module is a ModuleBase.
			sb.Append(GetRequestContext().GetApplicationPath()).Append("/").Append(((ModuleBase)GetModule()).GetId()).Append("/").Append("FlashPerformancePageHandler.awpx");
			return sb.ToString();
		}

		/// <summary>Returns the locale info that's passed to Flash, or an empty string
		/// when control.localize_flash is missing or not longer than three characters.
		/// </summary>
		public virtual String GetFlashLocale() {
			String locale = GetTextOrNull(DevedI18N_Constants.I18N_LOCALIZE_FLASH);
			// A missing or short entry turns localization off, and Flash then gets an empty string
			// instead of the request locale.
			if (locale == null || locale.Length <= 3) {
				return "";
			}
			return GetRequestContext().GetLocale().ToString();
		}

		/// <summary> Returns the FramingNavigator.</summary>
		public virtual FramingNavigator GetFramingNavigator() {
			return FramingNavigator;
		}

		/// <summary>Returns the real home page.</summary>
		public virtual String GetHomePage() {
			return DevedConstants_Constants.PAGE_LINK;
		}

		public override AwpxForward OnEnter() {
			return base.OnEnter();
		}


		/// <summary> Takes class name and extracts the page handler name from the fully qualified
		/// class name. Use this method instead of doing this manually.
		/// 
		/// The full class name is lower-cased and cut at "pagehandler" (or, if that is missing,
		/// at "handler"); then the namespace is stripped. For example, SamplePageHandler and
		/// SampleHandler both result in "sample", and SamplePH results in "sampleph".
		///</summary>
		protected internal static String MakePageHandlerName(System.Type clazz) {
			// Lower-casing first means the search for "pagehandler" and "handler" ignores case in
			// the class name.
			String fullName = clazz.FullName.ToLower();

			// "pagehandler" is tried before "handler" so that a name ending in PageHandler loses
			// the whole suffix, not just "handler".
			int idx = fullName.IndexOf("pagehandler");
			if (idx != -1) {
				fullName = StringSupport.Substring(fullName, 0, idx);
			} else {
				idx = fullName.IndexOf("handler");
				if (idx != -1) {
					fullName = StringSupport.Substring(fullName, 0, idx);
				}
			}
			// Stripping the namespace after the cut means only the short class name remains, for
			// example "a.b.samplepagehandler" becomes "sample".
			idx = fullName.LastIndexOf(".");
			if (idx != -1) {
				fullName = BrileRix.System_Mappings.String.substring(fullName, idx + 1);
			}
			return fullName;
		}


		/// <summary> Nests the characteristics of AddChildOfType(String, Class) by deriving
		/// the String key from the Class type given.
		/// </summary>
		/// <returns> the key of the PageHandler just added.
		/// </returns>
		public virtual String AddChildOfType(System.Type clazz) {
			// Two classes whose names reduce to the same string produce the same child key.
			String key = MakePageHandlerName(clazz);
			if (DevedLogger.IsFinest()) {
				DevedLogger.GetLogger().Finest("---- ADDING CHILD [" + Support.ToString(key) + "] CLASS = " + Support.ToString(clazz) + "\n      IN " + this);
			}
			AddChildOfType(key, clazz);
			return key;
		}

		/// <summary> Sets tool mode (to be used before creating the next forward)</summary>
		protected internal virtual void SetToolMode(bool setTo) {
			((MainPageHandler)GetRoot()).SetToolMode(setTo);
		}

		/// <summary> Returns whether the main page handler is in tool mode.</summary>
		public virtual bool IsToolMode() {
			// Assumes the root handler is a MainPageHandler; any other root type causes an invalid
			// cast.
			return ((MainPageHandler)GetRoot()).IsToolMode();
		}

		/// <summary> Records the error for partial display and forwards to the root page handler.</summary>
		public virtual AwpxForward DisplayPartialException(String displayText, String logText) {
			return DisplayPartialException(displayText, logText, null);
		}

		/// <summary> Records the error and its logged exception for partial display and
		/// forwards to the root page handler.
		/// </summary>
		public virtual AwpxForward DisplayPartialException(String displayText, String logText, System.Exception e) {
			AwpxError awpxError = new AwpxError(DevedException.ERROR_SOURCE, DevedException.ERROR_ID, displayText);
			LoggedDevedException newE = new LoggedDevedException(displayText, logText, e);
			awpxError.SetException(newE);
			// The error is recorded both in the request errors and as the "exception" request
			// attribute, which DevedExceptionPageHandler.OnEnter reads.
			GetRequestContext().AddError(awpxError);
			GetRequestContext().SetRequestAttribute("exception", newE);
			// Setting this flag marks the error for partial display before control returns to the
			// root handler.
			SetNavigationStateAttribute(PartialDisplayDevedExceptionPageHandler.PARAM_PARTIAL_ERROR, PartialDisplayDevedExceptionPageHandler.PARAM_PARTIAL_ERROR_ON);
			return CreateForwardToPageHandler(GetRoot().GetType(), false);
		}

		/// <summary> Returns whether the KomContainerFactory is a Simple container.</summary>
		public virtual bool IsSimpleContainer() {
			return KomContainerFactory.IsSimpleContainer();
		}

		/// <summary> Returns whether we should load the ShowHelp.xml file at navigation state load.</summary>
		public virtual String GetShowHelpImmediately() {
			return ((MainPageHandler)GetRoot()).GetShowHelpImmediately();
		}

		/// <summary> Sets whether we should load the ShowHelp.xml file at navigation state load.</summary>
		public virtual void SetShowHelpImmediately(String showHelpImmediately) {
			((MainPageHandler)GetRoot()).SetShowHelpImmediately(showHelpImmediately);
		}

		public virtual String GetFlashTab1Hour() {
			return "1Hour";
		}

		public virtual String GetFlashTab5Minutes() {
			return "5Minutes";
		}

		public virtual String GetFramePerformance() {
			return "performance";
		}

		protected internal virtual String GetWsIdFromCookies() {
			String cookieValue = GetRequestContext().GetCookie(COOKIE_LAST_WSID);
			return cookieValue;
		}

		protected internal virtual void SetWsIdToCookies(String wsId) {
			JDate expirationDate = null;
			// A null id clears the cookie: it is stored as an empty value with no expiration date.
			if (wsId == null) {
				wsId = "";
			} else {
				JCalendar calendar = JCalendar.GetInstance();
				calendar.SetTime(new JDate());
				// Expiry is one month from now; the calendar rolls a December date over into the
				// next year.
				calendar.Set(JCalendar.MONTH, calendar.Get(JCalendar.MONTH) + 1);
				expirationDate = calendar.GetTime();
			}
			AwpxResponse resp = GetRequestContext().GetResponse();
			resp.AddCookie(COOKIE_LAST_WSID, wsId, expirationDate);
		}

		/// <summary> Returns whether we are running under an IIS or non-IIS container.</summary>
		public virtual bool IsIISContainer() {
			return KuiModel.IsIISContainer();
		}
	}
}
