/*
 * Passes strings through unchanged on output. On input, it checks them against a compiled regex
 * before returning them and raises AwpxValidationException on a mismatch. The same pattern text is
 * wrapped in slashes and emitted into a client-side validation call, so it has to read correctly
 * as both a .NET and a JavaScript regex.
 */
namespace BrileRix.Awpx.Format {
using System;
using System.Text.RegularExpressions;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;

public class AwpxSimpleStringFormatter : AwpxBaseFormatter {

public const String DEFAULT_REGEX_PATTERN = "^.*$";
private String RegexPattern;
private Regex Regex;
private String RegexPatternDesc; // Verbose pattern description


public AwpxSimpleStringFormatter () : this( DEFAULT_REGEX_PATTERN)
{
}

public AwpxSimpleStringFormatter ( String regexPattern) : base(  )
{
	SetRegexPattern (regexPattern);
}



/// <summary>
/// Compiles the pattern immediately, so a bad pattern fails here as an ArgumentException carrying
/// the regex error message instead of later during parsing; a null pattern skips compiling.
/// </summary>
public virtual void SetRegexPattern ( String regexPattern)
{
	this.RegexPattern = regexPattern;
	if (regexPattern != null)
	{
	try
	{
		this.Regex = new Regex (RegexPattern);
	}
	catch (Exception x)
	{
		throw new ArgumentException (
			"Invalid regular expression: " + regexPattern + ": " + x.Message);
	}
	}
}

public virtual String GetRegexPattern ()
{
	return this.RegexPattern;
}

public virtual void SetRegexPatternDescription ( String desc)
{
	this.RegexPatternDesc = desc;
}

public virtual String GetRegexPatternDescription ()
{
	return this.RegexPatternDesc;
}

/// <summary>
/// Reports the readable description when one is set, and otherwise the raw pattern, under the same
/// message key.
/// </summary>
private void Validate ( String strValue)
{
	if (this.Regex != null)
	{
		if (!Regex.IsMatch (strValue))
		{
			if (this.RegexPatternDesc != null)
			{
				throw new AwpxValidationException (
					"formatter-incorrect-regex", this.RegexPatternDesc);
			}
			else
				throw new AwpxValidationException (
					"formatter-incorrect-regex", this.RegexPattern);
		}
	}
}

/// <summary>
/// Null gives null; a non-string value becomes its ToString text.
/// </summary>
public override String Format ( AwpxRequestContext context, Object value)
{	
	if (value == null)
		return null;
	String retVal = null;
	if (value is String)
	{
		retVal = (String) value;
	}
	else
		retVal = value.ToString ();
	return retVal;
}


public override Object Parse ( AwpxRequestContext context, String formattedValue)
{	
	Validate (formattedValue);
	return formattedValue;
}

/// <summary>
/// Wrapping in slashes turns, for example, \d+ into the JavaScript regex literal /\d+/.
/// </summary>
private String GetJSRegexPattern ()
{
	return "/" + RegexPattern + "/";
}

public override String GetJavaScriptValidator ( AwpxRequestContext context, 
		bool interactive, String elementName)
{
	if (interactive)
	{
		return "awpxValidateWithDialog(" 
			+ elementName + ",'',AWPX_NO_ESCAPE,AWPX_TYPE_STRING,0,0," 
			+ GetJSRegexPattern () + ",'"
			+ RegexPatternDesc + "')";
	}
	else
	{
		return "awpxValidate(" 
		+ elementName + ",AWPX_TYPE_STRING,0,0," + GetJSRegexPattern () + ",'"
		+ RegexPatternDesc + "')";
	}
}

} // end class

} // end namespace
