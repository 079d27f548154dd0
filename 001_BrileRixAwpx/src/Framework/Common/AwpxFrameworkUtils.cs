using BrileRix.System_Mappings;

namespace BrileRix.Awpx.Framework.Common {
using System;
using System.Text;
using System.Text.RegularExpressions;
using BrileRix.Awpx.Framework.Config;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.IO;
using BrileRix.Framework.Text;

// <summary> common utility methods</summary>
public class AwpxFrameworkUtils {
    private const Int32 DUMP_MAX_LENGTH = 150;
    private const String DUMP_JS_FUNCTION_NAME = "_awpxTraceExpand_";
    private const String INDICATORFILENAME = "/AwpxDevelopmentMode";
    /// <summary>
    /// Development mode is entered only when the indicator file exists or SetDevelopmentMode(true)
    /// is called.
    /// </summary>
    private const Int32 DS_DEVELOPMENT = -1; // development is default
    private const Int32 DS_UNKNOWN = 0;
    private const Int32 DS_PRODUCTION = 1;
	/// <summary>
	/// Shared counter keeps function and element names unique across truncated entries in one dump.
	/// </summary>
	private static Int32 JsFunctionNameCounter = 0;
	/// <summary>
	/// These repeat the suffixes in AwpxConstants_Constants and must stay in step with them.
	/// </summary>
	private static String PAGE_SUFFIX_WITH_QUERY_STRING = ".xhtml" + "?";
	private static String PAGE_SUFFIX_WITH_HASH = ".xhtml" + "#";
	private static String HANDLER_SUFFIX_WITH_QUERY_STRING = ".awpx" + "?";
	private static String HANDLER_SUFFIX_WITH_HASH = ".awpx" + "#";
	/// <summary>
	/// Starts unknown; resolved on the first IsProductionMode call and then kept.
	/// </summary>
	private static Int32 DeploymentState = DS_UNKNOWN;

// <summary> testfor Array</summary>
public static Boolean IsStringArray(Object val)
{
  if(val == null) {
	return false;
  }
  return (val is String[]);
}

// <summary> Keeps dumped text from closing an enclosing xmp element</summary>
private static String NeutralizeXmpEnd(String s)
{
  // $1 keeps the original case: "</XMP>" becomes "&lt;/XMP>".
  return Regex.Replace(s, "</(xmp)", "&lt;/$1", RegexOptions.IgnoreCase);
}

// <summary> Appends a name/value pair for env. dump</summary>
public static StringBuilder Append(StringBuilder ret, String name, Object value, Boolean truncateLongHtml)
{
  ret.Append("\n");
  if (name != null) {
	ret.Append(name).Append(" = ");
  }
  if (value == null) {
	ret.Append("*NULL*");
  } else {
	String str = value.ToString();
	if (name != null) {
	  ret.Append("[");
	}
	// Only values longer than 150 characters are cut; exactly 150 prints whole.
	if (truncateLongHtml && (str.Length > DUMP_MAX_LENGTH)) {
		JsFunctionNameCounter++;
		String elementName = DUMP_JS_FUNCTION_NAME + JsFunctionNameCounter;
		String textElemName = DUMP_JS_FUNCTION_NAME + "src" + JsFunctionNameCounter;
		// The chain below closes the caller's xmp, adds a hidden xmp with the full text, then
		// reopens an xmp so the enclosing section stays balanced. The new window's xmp tags are
		// written in two writeln pieces, so the script source holds no literal xmp tag.
		str = NeutralizeXmpEnd(str);
	    // Since there is a very strong possibility of cross-scripting attacks, we want to present the html
	    // in this dump, but unable to interpret it. This is why we clearly separate the html into an xmp element
	    // and propogate innerHTML to a newly rendered page. This way every closing and opening html/xhtml tag is
	    // escaped in the browser.
	    ret.Append(StringSupport.Substring (str, 0, DUMP_MAX_LENGTH)).Append("]...").Append("</xmp>")
	                                     .Append ("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;The display of [")
					                     .Append (name).Append ("] has been truncated; click here to <a href=\"#\" onClick=\"return ")
					                     .Append (elementName).Append ("();\"><b>Expand</b></a>")
                                         .Append("<xmp id='").Append (textElemName).Append ("' style='{display: none;}'>")
                                         .Append (str).Append ("</xmp>")
                                         .Append("<script language=\"javascript\">")
                                         .Append("\nfunction ").Append (elementName).Append ("(){")
                                         .Append("\nvar varWin = window.open('','EnvironmentDump','scrollbars=yes,resizable=yes,height=300,width=500,menubar=no,location=no,titlebar=no,toolbar=no');")
                                         .Append("\nvarWin.document.writeln('<h2>").Append (name).Append ("</h2><','xmp>');")
                                         .Append("\nvarWin.document.writeln(document.getElementById('").Append (textElemName).Append ("').innerHTML);")
                                         .Append("\nvarWin.document.writeln('<','/xmp>');")
                                         .Append("\nvarWin.document.close();")
                                         .Append("\nvarWin.focus();")
                                         .Append("return false;\n}\n</script>")
                                         .Append("<xmp>");
	} else {
	  // Text is neutralized only in html mode; the plain dump gets it unchanged.
	  ret.Append(truncateLongHtml ? NeutralizeXmpEnd(value.ToString()) : value.ToString());
	  if (name != null) {
		ret.Append("]");
	  }
	}
  }
  return ret;
}

public static String RemoveQueryAndHash (String url)
{
	if (url == null)
	  return url;
	// '?' is cut first, then '#': "a.xhtml?x=1#top" and "a.xhtml#s?q" both give "a.xhtml".
	Int32 quesIndex = url.IndexOf ("?");
	if (quesIndex != -1)
	{
		url = StringSupport.Substring (url, 0, quesIndex);
	}
	Int32 hashIndex = url.IndexOf ("#");
	if (hashIndex != -1)
	{
		url = StringSupport.Substring (url, 0, hashIndex);
	}
	return url;
}

// <summary> Appends a name/value pair for env. dump</summary>
public static StringBuilder Append(StringBuilder ret, String name, Object value)
{
  // Unlike the four-argument overload: a space separator, no truncation and no xmp handling.
  ret.Append(" ");
  if (name != null) {
	ret.Append(name).Append(" = ");
  }
  if (value == null) {
	ret.Append("*NULL*");
  } else {
	if (name != null) {
	  ret.Append("[");
	}
	ret.Append(value.ToString());
	if (name != null) {
	  ret.Append("]");
	}
  }
  return ret;
}

    // <summary> Opens a titled dump section</summary>
    public static void OpenSection(StringBuilder ret, String title, bool htmlFormat) {
        ret.Append("\n");
        if (htmlFormat) {
            // Leaves an xmp open; CloseSection with the same htmlFormat closes it.
            ret.Append("<P></P><h2>").Append(title).Append("</h2>\n<xmp>");
        } else {
            ret.Append("\n").Append(" --- ").Append(title).Append(" --- ");
        }
    }

    // <summary> Closes a dump section</summary>
    public static void CloseSection(StringBuilder ret, bool htmlFormat) {
        if (htmlFormat) {
            ret.Append("</xmp>\n");
        } else {
            ret.Append("\n");
        }
    }

// <summary> Appends a back link</summary>
public static void BackButton(StringBuilder ret)
{
  ret.Append("<P>&nbsp;<P>").Append("<a href=\"javascript:history.back()\">Back</a>");
}

// <summary> Parses Locale string to produce a Locale</summary>
// <returns> Locale or null</returns>
public static JLocale ParseLocale(String localeStr)
{
  if (localeStr == null) {
	return null;
  }

  JLocale retVal = null;
  // Splits at the first '-': "en-US" gives (en, US), "zh-Hant-TW" gives (zh, Hant-TW), "de" gives
  // (de, empty). An underscore is not a separator.
  Int32 index = localeStr.IndexOf ("-");
  if (index == -1)
  {
    retVal = new JLocale (localeStr, "");
  }
  else
  {
    retVal = new JLocale(StringSupport.Substring (localeStr, 0, index), BrileRix.System_Mappings.String.substring (localeStr, (index + 1)));
  }
  return retVal;
}

// <summary> Parses Locale string, falling back to the default Locale</summary>
public static JLocale ParseLocaleOrDefault(String localeStr)
{
  JLocale ret = ParseLocale(localeStr);
  return ret == null ? JLocale.GetDefault() : ret;
}

// <summary> tests if an url has been targeted to ".awpx" or ".xhtml" files</summary>
// <returns> true if test is passed</returns>
public static Boolean IsAwpxUrl(String url)
{
	return  IsAwpxTaggedPageUrl (url)
		 || IsAwpxHandlerUrl (url);
}

// <summary> tests if an url has been targeted to ".awpx" files</summary>
// <returns> true if test is passed</returns>
public static Boolean IsAwpxHandlerUrl(String url)
{
  // A null url throws here. Lowercasing lets "/a/Page.AWPX?id=1" match through the
  // suffix-plus-query test.
  url = url.ToLower ();
  return url.EndsWith (".awpx")
  		|| url.IndexOf (HANDLER_SUFFIX_WITH_QUERY_STRING) != -1
              || url.IndexOf (HANDLER_SUFFIX_WITH_HASH) != -1;
}

// <summary> tests if an url has been targeted to a Tagged Page (".xhtml") file</summary>
// <returns> true if test is passed</returns>
public static Boolean IsAwpxTaggedPageUrl(String url)
{
  url = url.ToLower ();
  return url.EndsWith (".xhtml")
  			|| url.IndexOf (PAGE_SUFFIX_WITH_QUERY_STRING) != -1
                || url.IndexOf (PAGE_SUFFIX_WITH_HASH) != -1;
}

// <summary> creates hard coded admin menu</summary>
public static String AdminMenu(AwpxRequestContext context)
{
  StringBuilder ret = new StringBuilder();
  ret.Append("\n<ul>");
  ret.Append("\n<li>");
  // Yields <applicationPath>/awpxApplicationInfo.xhtml?awpxApplicationInfo=1.
  AddAdminMenuEntry(ret, "Application Info", context.GetApplicationPath () + "/" + "awpxApplicationInfo" + AwpxConstants_Constants.PAGE_SUFFIX + "?" + "awpxApplicationInfo" + "=1");
  ret.Append("\n</ul>");
  return ret.ToString();
}

// <summary> creates menu entry</summary>
private static void AddAdminMenuEntry(StringBuilder ret, String text, String url)
{
  ret.Append("<a href=\"")
	 .Append(url).Append("\"")
		 .Append(">").Append(text).Append("</a>");
}

// <summary> Formats the result according to the given format string. first it will try to parse the result into
// Double using JDouble. If succeeded, we will use DecimalFormat of the same format to format it.
// If we don't have any format string, it will round to integer if it is very close to integer, otherwise
// it will return the string representation of the double</summary>
// <param name="obj"> the result of the node expression evaluation. this is never null</param>
// <param name="format"> the format string. this can be null</param>
// <returns> the formatted result. this is never null</returns>
public static String FormatResult( Object obj, String format)
{
	String ret;
	if (obj is String && format == null)
	{
		ret = (String) obj;
	}
	else
	{
		// Text that does not parse as a double keeps its ToString form.
		ret = obj.ToString ();
		try
		{
			JDouble d  = new JDouble (ret);
			Double dVal = d.DoubleValue ();
			if (format != null)
			{
				JDecimalFormat df = new JDecimalFormat (format);
				ret = df.Format (dVal);
			}
			else
			{
				// The cast truncates toward zero, so 3.00005 prints "3" but 2.99999 keeps its
				// decimals.
				Int32 intVal = (Int32) dVal;
				if (System.Math.Abs (dVal - intVal) < 0.0001)
				{
					ret = JInteger.ToString (intVal);
				}
				else
				{
					ret = JDouble.ToString (dVal);
				}
			}
		}
		catch (FormatException)
		{
		}
	}
	return ret;
}

public static AwpxException TranslateException (Exception t)
{
	// Unwraps one reflection layer; a wrapper with no inner exception is itself wrapped.
	if (t is System.Reflection.TargetInvocationException)
	{
		Exception realT = ((System.Reflection.TargetInvocationException) t).InnerException;
		if (realT != null)
		{
			if (realT is AwpxException)
			{
				return (AwpxException) realT;
			}
			return new AwpxException (realT);
		}
	}
	else
	{
		if (t is AwpxException)
		{
			return (AwpxException) t;
		}
	}
	return new AwpxException (t);
}

/// <summary>
/// Checks the state of the deployment switch file in order to determine the
/// mode the application is running in.
/// </summary>
/// <returns>true - production, false - development</returns>
public static Boolean IsProductionMode()
{
	// The file is checked at most once; SetDevelopmentMode overrides the result and nothing checks
	// again afterwards.
	if (DeploymentState == DS_UNKNOWN)
	{
		JFile indicatorFile = new JFile (INDICATORFILENAME);
		if (indicatorFile.Exists() == true) {
			DeploymentState = DS_DEVELOPMENT;
		} else {
			DeploymentState = DS_PRODUCTION;
		}
	}
	if (DeploymentState == DS_DEVELOPMENT) {
		return false;
	} else {
		return true;
	}
}

/// <summary>
/// Checks the state of the deployment switch file in order to determine the
/// mode the application is running in.
/// </summary>
/// <returns> true - development, false - production </returns>
public static Boolean IsDevelopmentMode()
{
	return !IsProductionMode();
}

/// <summary>
/// Changes our static variable for the current mode. This ability is provided
/// for the use in test cases, for it modifies program's behavior to a great
/// extent.
/// </summary>
/// <param name="value"> true - development, false - production </param>
public static void SetDevelopmentMode(bool value) {
	if (value) {
		DeploymentState = DS_DEVELOPMENT;
	} else {
		DeploymentState = DS_PRODUCTION;
	}
}

}
}
