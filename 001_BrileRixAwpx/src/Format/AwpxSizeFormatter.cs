/*
 * Renders a byte count as a pair of HTML spans. The count is scaled to bytes, kilobytes, megabytes
 * or gigabytes by powers of 1024. The scaled value is formatted by a separately named number
 * formatter ("int" unless changed), and the unit label comes from the module's text manager. Parse
 * returns null.
 */
using BrileRix.System_Mappings;

namespace BrileRix.Awpx.Format {
using System;
using System.Text;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
public class AwpxSizeFormatter : AwpxBaseFormatter {
	public const Int32 BYTES_PER_KILOBYTE = 1024;
	/// <summary>
	/// These are 1024 squared and 1024 cubed; all three thresholds fit in Int32 and are compared
	/// against an Int64 count.
	/// </summary>
	public const Int32 BYTES_PER_MEGABYTE = 1048576;
	public const Int32 BYTES_PER_GIGABYTE = 1073741824;
	public const String LABEL_BYTE_KEY     = "formatter.size.byte";
	public const String LABEL_KILOBYTE_KEY = "formatter.size.kilobyte";
	public const String LABEL_MEGABYTE_KEY = "formatter.size.megabyte";
	public const String LABEL_GIGABYTE_KEY = "formatter.size.gigabyte";
	private String _numberFormatterName;
	public AwpxSizeFormatter () : base()
	{
		_numberFormatterName = "int";
	}
	public virtual void SetNumberFormatterName ( String numberFormatterName)
	{
		_numberFormatterName = numberFormatterName;
	}
	public virtual String GetNumberFormatterName ()
	{
		return _numberFormatterName;
	}
	/// <summary>
	/// The formatter is looked up by name on every call, so a changed name takes effect on the next
	/// Format.
	/// </summary>
	public virtual AwpxFormatter GetNumberFormatter (AwpxRequestContext context)
	{
		return CreateFormatter (context, GetNumberFormatterName ());
	}
	/// <summary>
	/// Null counts as zero bytes, and any value that is not a JNumber raises AwpxException.
	/// </summary>
	private Int64 GetValue (Object value)
	{
		if (value == null)
			return 0;
		if (value is JNumber)
			return ((JNumber) value).LongValue ();
		throw new AwpxException ("AwpxSizeFormatter: Illegal value type: " + value.GetType ());
	}
	public override String Format (AwpxRequestContext context, Object value)
	{
		Double displayedValue = 0;
		String label = null;
		Int64 actualValue = GetValue (value);
		// Negative counts also fall into this branch and show as bytes. For example, 1536 is not
		// below 1024 but is below 1048576, so it shows as 1536 / 1024.0 = 1.5 with the kilobyte
		// label.
		if (actualValue < BYTES_PER_KILOBYTE)
		{
			displayedValue = actualValue;
			label = GetModule (context).GetTextManager (context).GetTextStrict (LABEL_BYTE_KEY);
		}
		else if (actualValue < BYTES_PER_MEGABYTE)
		{
			displayedValue = actualValue / 1024.0;
			label = GetModule (context).GetTextManager (context).GetTextStrict (LABEL_KILOBYTE_KEY);
		}
		else if (actualValue < BYTES_PER_GIGABYTE)
		{
			displayedValue = actualValue / 1048576.0;
			label = GetModule (context).GetTextManager (context).GetTextStrict (LABEL_MEGABYTE_KEY);
		}
		else
		{
			displayedValue = actualValue / 1073741824.0;
			label = GetModule (context).GetTextManager (context).GetTextStrict (LABEL_GIGABYTE_KEY);
		}
		StringBuilder ret = new StringBuilder ();
		ret.Append("<span class=\"ApSizeFormatter\"><span class=\"sizeValue\">");
		ret.Append(GetNumberFormatter (context).Format (context, new JDouble (displayedValue)));
		ret.Append("</span><span class=\"sizeUnit\">");
		ret.Append(label);
		ret.Append("</span></span>");
		return ret.ToString ();
	}
	public override  Object Parse (AwpxRequestContext context, String formattedValue)
	{
		return null;
	}
} // end class
} // end namespace
