using System;
using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Intrinsics.Objects
{
	/// <summary>
	/// Base of the XPath values made here; adds iteration over the items of a value.
	/// </summary>
	public abstract class XObject : XPathObject
	{
		/// <summary>Iterates over the items of AsSequence, each an XPathObject.</summary>
		public virtual IJIterator AsIterator()
		{
			return AsSequence().Iterator();
		}

		/// <summary>The XPath 1.0 string value of a number: integers without a fraction, NaN, Infinity.</summary>
		internal static string NumberToString(double d)
		{
			if (Double.IsNaN(d))
				return "NaN";
			if (Double.IsPositiveInfinity(d))
				return "Infinity";
			if (Double.IsNegativeInfinity(d))
				return "-Infinity";
			if (d == Math.Floor(d) && Math.Abs(d) < 1e15)
				return ((long) d).ToString(System.Globalization.CultureInfo.InvariantCulture);
			return d.ToString("0.###############", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>The XPath 1.0 number value of a string: NaN unless it is a plain decimal number.</summary>
		internal static double StringToNumber(string s)
		{
			s = s.Trim();
			if (s.Length == 0)
				return Double.NaN;
			foreach (char c in s)
			{
				if (!(c >= '0' && c <= '9') && c != '.' && c != '-')
					return Double.NaN;
			}
			double d;
			if (Double.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
				System.Globalization.CultureInfo.InvariantCulture, out d))
				return d;
			return Double.NaN;
		}
	}
}
