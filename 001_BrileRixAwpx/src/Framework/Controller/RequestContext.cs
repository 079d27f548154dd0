/*
 * Holds the state of one request and supplies the behaviour shared by every request type, leaving
 * transport-specific parts abstract: parameters, headers, cookies, session and request attributes,
 * URLs and the response. Several values are computed on first use and cached in fields. These are
 * the view state from the "~vs" parameter, the locale from the Accept-Language header, the module
 * id, the action parsed from "~action", and a text manager. Text managers are also cached per
 * locale in one static map that all instances share under a lock. Context attributes live in a
 * per-instance map; the trace is stored as one of them under a private key. IsPostBack depends on
 * GetAction, and ConsumeAction lets the action be claimed once per request.
 */
using System;
using System.Text;

using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Platform;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Wsutility;
using BrileRix.Xmlaccess;
using BrileRix.XmlSchema;

namespace BrileRix.Awpx.Framework.Controller
{
	public abstract class RequestContext : AwpxConstants_Constants, AwpxRequestContext // provides info about a request and state
	{

		/// <summary>
		/// Reserved parameter names: "~action" is read by ParseAction and "~vs" by GetViewState.
		/// </summary>
		public const string PARAMETER_ACTION = "~action";
		public const string PARAMETER_VIEWSTATE = "~vs";
		public const string PARAMETER_PAGESESSION = "~ps";

		public const string PARAMETER_START_OF_LINK = "~sol";
		public const string PARAMETER_END_OF_LINK = "~eol";


		public const string HEADER_ACCEPT_LANGUAGE = "accept-language";

		/// <summary>
		/// _AP_Init runs before Driver is stored, creating the attribute, parameter and error
		/// containers every other method assumes are non-null.
		/// </summary>
		protected internal RequestContext(PageRequestDriver driver)
		{
			_AP_Init();
			Driver = driver;
		}



		//Abstracts


		public abstract IJIterator GetParameterNames();

		public abstract string GetRawParameter(string name);

		public abstract string[] GetRawParameterValues(string name);

		public abstract string GetRootDirectory();


		public abstract IJIterator GetRequestAttributeNames();

		public abstract void SetRequestAttribute(string name, Object value);

		public abstract IJIterator GetSessionAttributeNames();

		public abstract Object GetRequestAttribute(string name);

		public abstract void SetSessionAttribute(string name, Object value);

		public abstract void RemoveRequestAttribute(string name);

		public abstract Object GetSessionAttribute(string name);

		public abstract string StringDump();

		public abstract string DumpRequestParameters(bool htmlFormat);

		public abstract void RemoveSessionAttribute(string name);

		public abstract string HtmlDump();

		public abstract string GetQueryString();

		public abstract string GetHeader(string key);

		public abstract string GetCookie(string name);

		public abstract string GetApplicationPath();

		public abstract string GetApplicationRelativeUrl();

		public abstract string GetApplicationId();

		public abstract string GetFullUrl();

		public abstract AwpxResponse GetResponse();

		public abstract AwpxApplication GetApplication();

		public abstract bool IsTestMode();

		public abstract string GetServerName();
		public abstract int GetServerPort();
		public abstract string GetScheme();
		public abstract bool IsSecure();

		public abstract string GetRemoteAddr();



		public virtual Logger GetLogger()
		{
			return AwpxLoggerUtil.GetRequestLogger(GetApplicationId());
		}

		public virtual PageRequestDriver GetDriver()
		{
			return Driver;
		}

		/// <summary>
		/// Built once from the raw "~vs" parameter and then reused; a subclass that returns no such
		/// parameter passes null to the ViewState constructor.
		/// </summary>
		public virtual ViewState GetViewState()
		{
			if (ViewState == null)
			{
				ViewState = new ViewState(GetRawParameter(PARAMETER_VIEWSTATE));
			}
			return ViewState;
		}







		/// <summary>
		/// The attribute methods work on the per-instance map; subclasses may redirect them, as the
		/// dispatch context does.
		/// </summary>
		public virtual IJSet GetAttributeNames()
		{
			return Attributes.KeySet();
		}

		public virtual Object GetAttribute(string name)
		{
			return Attributes.Get(name);
		}

		public virtual void SetAttribute(string name, Object value)
		{
			Attributes.Put(name, value);
		}

		public virtual void RemoveAttribute(string name)
		{
			Attributes.Remove(name);
		}

		public virtual void SetTimeZone(JTimeZone tz)
		{
			Tz = tz;
		}
		public virtual JTimeZone GetTimeZone()
		{
			return Tz;
		}
		/// <summary>
		/// Setting a locale here bypasses the header parsing in GetLocale from then on.
		/// </summary>
		public virtual void SetLocale(JLocale value)
		{
			TheLocale = value;
		}

		/// <summary>
		/// The first call caches its result in TheLocale, so later header changes are not seen.
		/// </summary>
		public virtual JLocale GetLocale()
		{

			if (TheLocale != null)
			{
				return TheLocale;
			}


			string locale = GetHeader(HEADER_ACCEPT_LANGUAGE);

			if (locale == null)
			{
				locale = "";
			}

			//defaultLocale is often broken. use only the first.

			int pos = locale.IndexOf(',');
			if (pos != -1)
			{
				locale = locale.Substring(0, pos);
			}
			int semipos = locale.IndexOf(';');
			if (semipos != -1)
			{
				locale = locale.Substring(0, semipos);
			}
			locale = locale.Trim();

			// A missing or empty header, or a wildcard such as "*", falls back to the default
			// locale.
			if (locale.Length == 0 || locale.StartsWith("*"))
			{
				TheLocale = JLocale.GetDefault();
			}
			else
			{

				TheLocale = AwpxFrameworkUtils.ParseLocaleOrDefault(locale);
			}
			return TheLocale;
		}


		public virtual bool IsTrace()
		{
			return (GetTrace() != null);
		}

		public virtual AwpxTrace GetTrace()
		{
			// The trace exists only when an attribute holds it under the TRACE key, which SetTrace
			// stores.
			return (AwpxTrace)GetAttribute(TRACE);
		}

		//the ModuleId is not obtainable during constructor

		public virtual string GetModuleId()
		{
			if (ModuleId != null)
			{
				return ModuleId;
			}

			//Check the session / request module
			ModuleBase awpxModule = (ModuleBase)GetRequestAttribute(ATTRIBUTE_AWPX_MODULE);
			if (awpxModule == null)
			{
				awpxModule = (ModuleBase)GetSessionAttribute(ATTRIBUTE_AWPX_MODULE);
			}
			if (awpxModule != null)
			{
				ModuleId = awpxModule.GetId();
				return ModuleId;
			}

			// Fallback: the first path segment of the relative URL. Example: "/admin/users/list"
			// gives "admin". "/home" has no second slash, so the result is null.
			string relUrl = GetApplicationRelativeUrl();
			// A null result is not cached, so later calls repeat the attribute lookups and URL
			// parsing.
			ModuleId = null;
			if (relUrl.StartsWith("/"))
			{
				relUrl = relUrl.Substring(1);
			}

			int slash = relUrl.IndexOf("/");
			if (slash != -1)
			{
				ModuleId = relUrl.Substring(0,slash);
			}

			return ModuleId;
		}

		public virtual AwpxPageHandler GetRequestedRootPageHandler()
		{
			return RequestedRootPageHandler;
		}

		internal virtual void SetRequestedRootPageHandler(AwpxPageHandler requestedRootPageHandler)
		{
			RequestedRootPageHandler = requestedRootPageHandler;
		}

		public virtual AwpxPageHandler GetPageHandlerRendered()
		{
			return PageHandlerRendered;
		}

		/// <summary>
		/// Returns the handler that was current before, so a caller can put it back after a nested
		/// render.
		/// </summary>
		internal virtual AwpxPageHandler SetPageHandlerRendered(AwpxPageHandler pageHandlerRendered)
		{
			AwpxPageHandler oldPhRendered = GetPageHandlerRendered();
			PageHandlerRendered = pageHandlerRendered;
			return oldPhRendered;
		}

		/// <summary>
		/// With null, an existing trace attribute is reused; only if none exists is a new trace
		/// created for this application id.
		/// </summary>
		protected internal virtual void SetTrace(AwpxTrace trace)
		{
			if (trace == null) {
				trace = GetTrace();
				if (trace == null)
				{
					trace = new AwpxTrace(GetApplicationId());
				}
			}
			SetAttribute(TRACE, trace);
		}

		protected internal virtual void SetTrace()
		{
			SetTrace(null);
		}


		/// <summary>
		/// The trace attribute is skipped here because DumpTrace prints it in its own section.
		/// </summary>
		protected internal virtual void DumpAttributes(StringBuilder ret, bool htmlFormat)
		{

			EnvironmentDump.OpenSection(ret, "Context Attributes", htmlFormat);

			IJIterator iter = GetAttributeNames().Iterator();
			while (iter.HasNext())
			{
				string key = (string)iter.Next();
				if (TRACE.Equals(key))
				{
					continue;
				}
				Object val = GetAttribute(key);
				EnvironmentDump.Append(ret, "ATTRIBUTE: " + Support.ToString(key), val, htmlFormat);
			}

			EnvironmentDump.CloseSection(ret, htmlFormat);

		}

		protected internal virtual void DumpTrace(StringBuilder ret, bool htmlFormat)
		{
			if (IsTrace())
			{
				EnvironmentDump.OpenSection(ret, "Trace", htmlFormat);
				EnvironmentDump.Append(ret, null, GetTrace().ToString(), false);
				EnvironmentDump.CloseSection(ret, htmlFormat);
			}
		}


		public virtual AwpxErrors GetErrors()
		{
			return Errors;
		}

		public virtual void AddError(AwpxError error)
		{
			// Null errors are ignored, so they never make HasErrors true.
			if(error != null)
			{
				Errors.Add(error);
			}
		}

		public virtual bool HasErrors()
		{
			return !(Errors.IsEmpty());
		}

		/// <summary>
		/// Looked up once per context in Tm, then shared per locale string through the static
		/// TmHash; the lock stops concurrent requests from creating two managers for one locale.
		/// </summary>
		public virtual TextManager GetTextManager()
		{
			if (Tm == null)
			{

				JLocale locale = GetLocale();
				if (locale == null)
				{
					// With no locale, Tm stays null and the lookup is retried on the next call.
					GetLogger().Severe("getLocale() returned NULL");
				}
				else
				{

					string localeString = locale.ToString();
					lock (TmHash)
					{

						Tm = (TextManager)TmHash.Get(localeString);

						if (Tm == null)
						{

							String textBase = "com.brilerix.awpx";

							String textDomain = "text";

							GetLogger().Finest("Creating Global TextManager for Locale " + Support.ToString(localeString) + ": Base=" + Support.ToString(textBase) + " Domain=" + Support.ToString(textDomain));

							Tm = TextManager.GetTextManager(textBase, textDomain, locale, null, typeof(RequestContext));

							TmHash.Put(localeString, Tm);
						}
					}
				}

			}
			return Tm;
		}

		/// <summary>
		/// The text getters differ only on a missing key: this one returns "Key '&lt;key&gt;' not
		/// found", the OrKey forms return the key and the OrNull forms return null. Without a text
		/// manager, every form returns "No Text Manager".
		/// </summary>
		public virtual string GetText(string key)
		{
			TextManager tm = GetTextManager();
			string val = null;

			if (tm == null)
			{
				GetLogger().Severe("getTextManager() returned NULL");
				val = "No Text Manager";
			}
			else
			{
				try
				{
					val = tm.GetTextStrict(key);
				}
				catch (JMissingResourceException)
				{
					val = "Key '" + Support.ToString(key) + "' not found";
				}
			}
			return val;
		}

		public virtual string GetText(string key, object[] args)
		{
			TextManager tm = GetTextManager();
			string val = null;

			if (tm == null)
			{
				GetLogger().Severe("getTextManager() returned NULL");
				val = "No Text Manager";
			}
			else
			{
				try
				{
					val = tm.GetTextStrict(key,args);
				}
				catch (JMissingResourceException)
				{
					val = "Key '" + Support.ToString(key) + "' not found";
				}
			}
			return val;
		}

		/// <summary>
		/// A missing key comes back as the key itself.
		/// </summary>
		public virtual string GetTextOrKey(string key)
		{
			TextManager tm = GetTextManager();
			string val = null;

			if (tm == null)
			{
				GetLogger().Severe("getTextManager() returned NULL");
				val = "No Text Manager";
			}
			else
			{
				try
				{
					val = tm.GetTextStrict(key);
				}
				catch (JMissingResourceException)
				{
					val = key;
				}
			}
			return val;
		}

		public virtual string GetTextOrKey(string key, object[] args)
		{
			TextManager tm = GetTextManager();
			string val = null;

			if (tm == null)
			{
				GetLogger().Severe("getTextManager() returned NULL");
				val = "No Text Manager";
			}
			else
			{
				try
				{
					val = tm.GetTextStrict(key, args);
				}
				catch (JMissingResourceException)
				{
					val = key;
				}
			}
			return val;
		}

		/// <summary>
		/// Only a missing key gives null; a missing text manager still gives "No Text Manager".
		/// </summary>
		public virtual string GetTextOrNull(string key)
		{
			TextManager tm = GetTextManager();
			string val = null;

			if (tm == null)
			{
				GetLogger().Severe("getTextManager() returned NULL");
				val = "No Text Manager";
			}
			else
			{
				try
				{
					val = tm.GetTextStrict(key);
				}
				catch (JMissingResourceException)
				{
					val = null;
				}
			}
			return val;
		}

		public virtual string GetTextOrNull(string key, object[] args)
		{
			TextManager tm = GetTextManager();
			string val = null;

			if (tm == null)
			{
				GetLogger().Severe("getTextManager() returned NULL");
				val = "No Text Manager";
			}
			else
			{
				try
				{
					val = tm.GetTextStrict(key, args);
				}
				catch (JMissingResourceException)
				{
					val = null;
				}
			}
			return val;
		}

		/// <summary>
		/// Returns the union of request parameter names and, when includeMissing is true, the
		/// view-state names; the set removes duplicates and the order is not fixed.
		/// </summary>
		public virtual IJIterator GetParameterNames(bool includeMissing)
		{

			IJSet included = new JHashSet();
			IJIterator iter = GetParameterNames();
			while (iter.HasNext())
			{
				included.Add(iter.Next());
			}


			if (includeMissing)
			{
				ViewState vs = GetViewState();
				iter = vs.GetParameterNames();
				while (iter.HasNext())
				{
					included.Add(iter.Next());
				}
			}


			return included.Iterator();
		}

		/// <summary>
		/// RequestParameter wrappers are cached per name, but only for names present in the raw
		/// parameters or the view state; unknown names return null and are not cached.
		/// </summary>
		public virtual AwpxRequestParameter GetParameter(string name)
		{
			RequestParameter param = (RequestParameter)RequestParameters.Get(name);

			if (param == null && HasParameter(name,true))
			{
				param = new RequestParameter(this, name);
				RequestParameters.Put(name, param);
			}

			return param;
		}

		private bool HasParameter(string name, bool includeMissing)
		{
			bool ret = (GetRawParameter(name) != null);
			if (includeMissing)
			{
				// The non-short-circuit |= always builds the view state, even when the raw
				// parameter was already found.
				ret |= GetViewState().HasParameter(name);
			}
			return ret;
		}

		public virtual bool IsPostBack()
		{
			return (GetAction() != null);
		}

		private void ParseAction()
		{

			string action = GetRawParameter(PARAMETER_ACTION);
			// The literal "unset" counts as no action, leaving Action and ActionHandlerPath null.
			if (action != null && !"unset".Equals(action))
			{
				Action = AwpxHtmlUtils.DecodeAction(action);

				ActionHandlerPath = AwpxHtmlUtils.DecodeHandlerPathFromAction(action);
			}
		}

		/// <summary>
		/// When there is no action, Action stays null and every call parses "~action" again.
		/// </summary>
		public virtual string GetAction()
		{
			if (Action == null)
			{
				ParseAction();
			}
			return Action;
		}

		public virtual string GetActionHandlerPath()
		{
			if (ActionHandlerPath == null)
			{
				ParseAction();
			}
			return ActionHandlerPath;
		}

		public virtual bool IsHandlerForAction(AwpxPageHandler pageHandler)
		{
			string actionPh = GetActionHandlerPath();
			if(actionPh != null)
			{
				return actionPh.Equals(pageHandler.GetHandlerPath());
			}
			return false;
		}

		/// <summary>
		/// Returns false when there is no action or the name differs. The first match sets
		/// ActionConsumed and returns true; a second match throws until SetActionConsumed(false)
		/// resets the flag.
		/// </summary>
		public virtual bool ConsumeAction(string action)
		{

			bool isPostBack = IsPostBack();

			if (!isPostBack)
			{
				return false;
			}

			if (action.Equals(GetAction()))
			{
				if (ActionConsumed)
				{
					throw new InvalidOperationException("Cannot consume action '" + Support.ToString(GetAction()) + "' twice");
				}
				ActionConsumed = true;
				return true;
			}
			return false;
		}

		public virtual void SetActionConsumed(bool actionConsumed)
		{
			ActionConsumed = actionConsumed;
		}

		public virtual bool IsActionConsumed()
		{
			return ActionConsumed;
		}


		public virtual AwpxClientDescriptor GetClientDescriptor()
		{
			// A new descriptor is built from the User-Agent header on each call.
			return new AwpxClientDescriptor(GetHeader("User-Agent"));
		}

		public virtual AwpxRequestDriverContext GetDriverContext()
		{
			return Driver.GetRequestDriverContext();
		}


		private string ModuleId;
		private ViewState ViewState;
		private JHashMap Attributes;
		private JHashMap RequestParameters;
		private AwpxErrors Errors;
		private JLocale TheLocale;
		private JTimeZone Tz;
		protected internal TextManager Tm;
		private AwpxPageHandler RequestedRootPageHandler;
		private AwpxPageHandler PageHandlerRendered;
		private PageRequestDriver Driver;
		private bool ActionConsumed;
		private string Action;
		private string ActionHandlerPath;
		private Logger Logger;
		private static string ATTRIBUTE_AWPX_MODULE = "com.brilerix.awpx." + "awpxModule";
		private static readonly string TRACE = "com.brilerix.awpx." + "trace";
		public static readonly string ERRORS = "com.brilerix.awpx." + "awpxErrors";
		/// <summary>
		/// Shared by every context across all requests; access in GetTextManager is guarded by
		/// locking this map.
		/// </summary>
		private static JHashMap TmHash = new JHashMap();

		private void _AP_Init()
		{
			Attributes = new JHashMap();
			RequestParameters = new JHashMap();
			Errors = new AwpxErrors(this);
			TheLocale = null;
			// The time zone starts at the default rather than null, so GetTimeZone returns a value
			// even when SetTimeZone is never called.
			Tz = JTimeZone.GetDefault();
			Tm = null;
			ActionConsumed = false;
			Action = null;
			ActionHandlerPath = null;
			Logger = null;
		}
	}
}
