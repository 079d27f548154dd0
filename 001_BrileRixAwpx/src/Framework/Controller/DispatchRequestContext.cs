/*
 * Runs a forward or include against another application-relative URL while reusing an existing
 * request context. The constructor splits the target URL at '?' into a path and a query string,
 * and parses the query into its own parameter map. It then forces a leading slash and builds the
 * full URL from the original request's application path. Attributes, session, headers, locale,
 * trace, errors and response all delegate to the wrapped request, so anything set here lands on
 * the original. Parameter lookups use the parsed map unless PreserveRequest is set, in which case
 * they read the original request's parameters. Action, post-back and view-state queries always
 * report nothing, so the target page behaves as a fresh, non-post-back request.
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
using BrileRix.Util.Text;

namespace BrileRix.Awpx.Framework.Controller
{
	public class DispatchRequestContext : RequestContext
	{

		//Top level (not ~vs render)
		public DispatchRequestContext(RequestContext originalRequest, string appRelUrl, bool include, bool preserveRequest) : base(originalRequest.GetDriver())
		{
			// Resets every field of this class; by now the base constructor has already run its
			// own initialisation and stored the same driver the original request uses.
			_AP_Init();
			// Must be assigned before FullUrl is built below, because GetApplicationPath reads
			// through OriginalRequest and would otherwise dereference null.
			OriginalRequest = originalRequest;
			PreserveRequest = preserveRequest;
			Include = include;
			// Example: "page/view?id=5&x=1" gives AppRelUrl "page/view", QueryString "id=5&x=1",
			// and a parameter map holding id and x.
			int qmark = appRelUrl.IndexOf('?');
			if (qmark != -1)
			{
				AppRelUrl = appRelUrl.Substring(0, qmark);
				QueryString = appRelUrl.Substring(qmark + 1);
				RequestParameters = AwpxHtmlUtils.ParseQueryString(QueryString);
			}
			else
			{
				AppRelUrl = appRelUrl;
				// With no '?' the parameter map is empty and QueryString keeps its null from
				// _AP_Init, so GetQueryString returns null.
				RequestParameters = new JHashMap();
			}

			// Normalises "page/view" to "/page/view" so both spellings produce the same AppRelUrl
			// and FullUrl.
			if (!AppRelUrl.StartsWith("/"))
			{
				AppRelUrl = "/" + Support.ToString(AppRelUrl);
			}

			// Example: an application path of "/app" and an AppRelUrl of "/page/view" give FullUrl
			// "/app/page/view".
			FullUrl = Support.ToString(GetApplicationPath()) + Support.ToString(AppRelUrl);
		}


		public override bool IsTestMode()
		{
			return false;
		}

		/// <summary>
		/// Attribute reads and writes go straight to the wrapped request, so the caller sees any
		/// attribute the dispatched page sets.
		/// </summary>
		public override IJSet GetAttributeNames()
		{
			return OriginalRequest.GetAttributeNames();
		}

		public override Object GetAttribute(string name)
		{
			return OriginalRequest.GetAttribute(name);
		}

		public override void SetAttribute(string name, Object value)
		{
			OriginalRequest.SetAttribute(name, value);
		}

		public override void RemoveAttribute(string name)
		{
			OriginalRequest.RemoveAttribute(name);
		}

		public override JLocale GetLocale()
		{
			return OriginalRequest.GetLocale();
		}

		public override bool IsTrace()
		{
			return OriginalRequest.IsTrace();
		}

		public override AwpxTrace GetTrace()
		{
			return OriginalRequest.GetTrace();
		}

		/// <summary>
		/// A dispatched page never sees the original's action: IsPostBack is false and GetAction is
		/// null, so the base ConsumeAction always returns false here.
		/// </summary>
		public override bool IsPostBack()
		{
			return false;
		}

		public override string GetAction()
		{
			return null;
		}

		public override string GetActionHandlerPath()
		{
			return null;
		}


		/// <summary>
		/// The view-state accessors declared here report no values, no arrays and no changes for
		/// any name.
		/// </summary>
		public virtual string[] GetViewStateValues(string name)
		{
			return null;
		}

		public virtual string GetViewStateValue(string name)
		{
			return null;
		}

		public virtual bool IsViewStateArray(string name)
		{
			return false;
		}

		public virtual bool IsViewStateChanged(string name)
		{
			return false;
		}

		public override string GetRootDirectory()
		{
			return OriginalRequest.GetRootDirectory();
		}


		public override IJIterator GetRequestAttributeNames()
		{
			return OriginalRequest.GetRequestAttributeNames();
		}

		public override void SetRequestAttribute(string name, Object value)
		{
			OriginalRequest.SetRequestAttribute(name, value);
		}

		public override Object GetRequestAttribute(string name)
		{
			return OriginalRequest.GetRequestAttribute(name);
		}

		public override void RemoveRequestAttribute(string name)
		{
			OriginalRequest.RemoveRequestAttribute(name);
		}



		public override IJIterator GetSessionAttributeNames()
		{
			return OriginalRequest.GetSessionAttributeNames();
		}

		public override void SetSessionAttribute(string name, Object value)
		{
			OriginalRequest.SetSessionAttribute(name, value);
		}

		public override Object GetSessionAttribute(string name)
		{
			return OriginalRequest.GetSessionAttribute(name);
		}

		public override void RemoveSessionAttribute(string name)
		{
			OriginalRequest.RemoveSessionAttribute(name);
		}


		public override string GetHeader(string key)
		{
			return OriginalRequest.GetHeader(key);
		}


		public override String GetRemoteAddr()
		{
			return OriginalRequest.GetRemoteAddr();
		}

		public override string GetCookie(string name)
		{
			return OriginalRequest.GetCookie(name);
		}

		public override JTimeZone GetTimeZone()
		{
			return OriginalRequest.GetTimeZone();
		}

		public override string GetApplicationPath()
		{
			return OriginalRequest.GetApplicationPath();
		}

		public override string GetApplicationId()
		{
			return OriginalRequest.GetApplicationId();
		}

		public override AwpxApplication GetApplication()
		{
			return OriginalRequest.GetApplication();
		}

		public override AwpxResponse GetResponse()
		{
			return OriginalRequest.GetResponse();
		}

		public override string GetScheme()
		{
			return OriginalRequest.GetScheme();
		}

		public override string GetServerName()
		{
			return OriginalRequest.GetServerName();
		}

		public override int GetServerPort()
		{
			return OriginalRequest.GetServerPort();
		}

		public override bool IsSecure()
		{
			return OriginalRequest.IsSecure();
		}

		public override AwpxErrors GetErrors()
		{
			return OriginalRequest.GetErrors();
		}

		public override void AddError(AwpxError error)
		{
			OriginalRequest.AddError(error);
		}

		public override bool HasErrors()
		{
			return OriginalRequest.HasErrors();
		}

		public override string StringDump()
		{
			return Dump(false);
		}

		public override string HtmlDump()
		{
			return Dump(true);
		}

		public override string DumpRequestParameters(bool htmlFormat)
		{
			StringBuilder ret = new StringBuilder();
			EnvironmentDump.DumpRequestParameters(ret, RequestParameters, htmlFormat);
			return ret.ToString();
		}

		/// <summary>
		/// Builds this context's own dump sections first, then appends the complete dump of the
		/// wrapped request under an "Original Request" heading.
		/// </summary>
		private string Dump(bool htmlFormat)
		{

			StringBuilder ret = EnvironmentDump.StartDump(htmlFormat);

			// The admin menu markup is appended in both the HTML and the text format.
			ret.Append("\n<div align=\"right\">").Append(AwpxFrameworkUtils.AdminMenu(this)).Append("</div>\n");

			DumpTrace(ret, htmlFormat);

			// The Include flag only selects the section heading here; it has no other use in this
			// class.
			String dumpType = (Include ? "Include" : "Forward") + " Context Info";

			EnvironmentDump.OpenSection(ret, dumpType, htmlFormat);

			EnvironmentDump.Append(ret, "getFullUrl()", GetFullUrl(), false);
			EnvironmentDump.Append(ret, "getApplicationId()", GetApplicationId(), false);
			EnvironmentDump.Append(ret, "getApplicationPath()", GetApplicationPath(), false);
			EnvironmentDump.Append(ret, "getApplicationRelativeUrl()", GetApplicationRelativeUrl(), false);
			EnvironmentDump.Append(ret, "getQueryString()", GetQueryString(), false);
			EnvironmentDump.Append(ret, "getRootDirectory()", GetRootDirectory(), false);
			EnvironmentDump.Append(ret, "isPostBack()", new JBoolean(IsPostBack()), false);
			EnvironmentDump.Append(ret, "getAction()", GetAction(), false);

			EnvironmentDump.CloseSection(ret, htmlFormat);



			// GetAttributeNames delegates to the original, so the listed attributes are the
			// wrapped request's.
			DumpAttributes(ret, htmlFormat);

			EnvironmentDump.OpenSection(ret, "Request", htmlFormat);
			EnvironmentDump.DumpRequestParameters(ret, RequestParameters, htmlFormat);
			EnvironmentDump.CloseSection(ret, htmlFormat);

			EnvironmentDump.EndDump(ret, htmlFormat);

			ret.Append("\n<hr/><h1>Original Request</h1>\n");
			if(htmlFormat)
			{
				// When the wrapped request is itself a dispatch context, this recurses, so nested
				// dispatches print one section per level.
				ret.Append(OriginalRequest.HtmlDump());
			}
			else
			{
				ret.Append(OriginalRequest.StringDump());
			}

			return ret.ToString();
		}



		/// <summary>
		/// With PreserveRequest the original request's parameters win and the parsed query string
		/// is ignored; otherwise only the target URL's query parameters are visible.
		/// </summary>
		public override string GetRawParameter(string name)
		{
			if(PreserveRequest)
			{
				return OriginalRequest.GetRawParameter(name);
			}
			Object objVal = RequestParameters.Get(name);
			if (objVal is string)
			{
				return (string)objVal;
			}
			if (objVal is string[])
			{
				// A parameter given more than once is stored as a string array; only its first
				// value is returned.
				return ((string[])objVal)[0];
			}
			return null;
		}

		public override IJIterator GetParameterNames()
		{
			if(PreserveRequest)
			{
				return OriginalRequest.GetParameterNames();
			}
			// Names come from the parsed query map, so a URL without a query yields an empty
			// iterator.
			return RequestParameters.KeySet().Iterator();
		}

		public override string[] GetRawParameterValues(string name)
		{
			if(PreserveRequest)
			{
				return OriginalRequest.GetRawParameterValues(name);
			}
			Object objVal = RequestParameters.Get(name);
			if (objVal is string)
			{
				// A single string value is wrapped in a one-element array so callers always
				// receive an array.
				string[] ret = new string[1];
				ret[0] = (string)objVal;
				return ret;
			}
			if (objVal is string[])
			{
				return (string[])objVal;
			}
			return null;
		}

		public override string GetQueryString()
		{
			return QueryString;
		}
		public override string GetFullUrl()
		{
			return FullUrl;
		}
		public override string GetApplicationRelativeUrl()
		{
			return AppRelUrl;
		}


		/// <summary>
		/// Recursively unwraps nested dispatch contexts; e.g. a forward inside an include returns
		/// the outermost non-dispatch request.
		/// </summary>
		public virtual AwpxRequestContext GetOriginalRequestContext()
		{
			if(OriginalRequest is DispatchRequestContext)
			{
				return ((DispatchRequestContext)OriginalRequest).GetOriginalRequestContext();
			}
			return OriginalRequest;
		}


		private RequestContext OriginalRequest;
		/// <summary>
		/// Values are either a string or a string array, as the parameter getters above expect.
		/// </summary>
		private IJMap RequestParameters;
		private string QueryString;
		private string FullUrl;
		private string AppRelUrl;
		private bool Include;
		private bool PreserveRequest;

		private void _AP_Init()
		{
			OriginalRequest = null;
			RequestParameters = null;
			QueryString = null;
			FullUrl = null;
			AppRelUrl = null;
			Include = false;
			PreserveRequest = false;
		}
	}
}
