using System;
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.System_Mappings;
using BrileRix.Util;

namespace BrileRix.Common
{

	/// <summary>
	/// Utility for the AM Common beans.
	/// </summary>
	public class XMLHelper
	{
		private static readonly string CLASS_NAME = "com.brilerix.common" + ".XMLHelper";
		private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;
	
		/// <summary>
		/// Instantiation Not Allowed
		/// </summary>
		private XMLHelper()
		{
		}
	
		/// <summary>
		/// Convert a true/false attribute value into a bool value.  It looks to see
		/// if the attribute is "0", "no", "false", "1", "yes" or "true", and
		/// returns the appropriate value.  If the attribute was not provided, or
		/// the value of the attribute is blank or as spaces, returns the default.
		/// Otherwise, it throws an Exception.
		/// </summary>
		/// <param name="attr">
		/// Attribute holding the value of true or false.
		/// </param>
		/// <param name="tfDefault">
		/// bool to return if this attribute wasn't set at all.
		/// </param>
		/// <returns>
		/// bool value true or false, or the default value is blank/empty.
		/// </returns>
		/// <exception cref="Util.ConfigException">
		/// Issues when parsing the attribute value.
		/// </exception>
		public static bool TrueOrFalse(System.Xml.XmlAttribute attr, bool tfDefault)
		{
			if (attr == null)
			{
				// No attribute.
				return tfDefault;
			}

			string val = attr.Value;
		
			// Trim() the value
			string tfVal = val.Trim().ToLower();
			// A value of only whitespace counts as unset and also yields the default.
			if ("".Equals(tfVal))
			{
				// Default.
				return tfDefault;
			}
		
			// Besides the documented words, the single letters t/y and f/n are accepted. Matching
			// follows trimming and lower-casing, so " YES " gives true.
			if ("t".Equals(tfVal) || "true".Equals(tfVal) || "y".Equals(tfVal) || "yes".Equals(tfVal) || "1".Equals(tfVal))
			{
				return true;
			}
			else if ("f".Equals(tfVal) || "false".Equals(tfVal) || "n".Equals(tfVal) || "no".Equals(tfVal) || "0".Equals(tfVal))
			{
				return false;
			}
			else
			{
				// Anything else, such as "2" or "on", is a configuration error naming the
				// attribute and its element. The untrimmed value is reported.
				string attrName = attr.Name;
				string tagName = attr.OwnerElement.Name;
				string msg = Errors.GetText("illegal-attr-value", val, attrName, tagName);
				throw new BrileRix.Util.ConfigException(msg, attr);
			}
		}
	}
}
