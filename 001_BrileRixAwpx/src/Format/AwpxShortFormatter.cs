/*
 * Formats and parses short integers with the "0" pattern, checks input against a regex and the
 * JShort range, and coerces parsed numbers to JShort.
 */
namespace BrileRix.Awpx.Format {
using System;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;

public class AwpxShortFormatter : AwpxBaseNumberFormatter {

public const String FORMAT_PATTERN = "0";
public const String REGEX_PATTERN = "^\\s*[+-]?\\d{0,5}\\s*$";


public AwpxShortFormatter () : 
		base (FORMAT_PATTERN, REGEX_PATTERN)
{
	SetRegexPatternDescription (
		"Value must be an integral value of no more than 5 digits");
	// The regex admits five-digit values such as 99999, so these JShort limits are what reject
	// values beyond the short range.
	SetMinValueInclusive (new JShort (JShort.MIN_VALUE));
	SetMaxValueInclusive (new JShort (JShort.MAX_VALUE));
}

protected internal override JNumber CoerceValueIntoType (JNumber origNumber)
{
	return new JShort (origNumber.ShortValue ());
}
protected internal override String GetJavaScriptType ()
{
	return "AWPX_TYPE_SHORT";
}

} // end class

} // end namespace
