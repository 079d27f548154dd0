using System;
using System.Text;
using System.Xml;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Xmlaccess;
using APSupport = global::BrileRix.Framework.Support;
using AP = global::BrileRix.System_Mappings;
using APClassLoader = global::BrileRix.Framework.Lang.JClassLoader;
using JavaString = global::BrileRix.System_Mappings.String;
using JavaStringBuilder = global::BrileRix.System_Mappings.StringBuilder;
using APStringSupport = global::BrileRix.Framework.Lang.StringSupport;

namespace BrileRix.Awpx.Framework.Config {

	/// <summary>
	/// Locale alias configuration.
	/// </summary>
	public class LocaleAliasConfig : ConfigBase {

		/// <summary>
		/// Constant for a locale alias element name.
		/// </summary>
		public const string XML_TAG_LOCALEALIAS = "localeAlias";

		/// <summary>
		/// Constant for a locale alias language attribute.
		/// </summary>
		public const string XML_ATTR_LANGUAGE = "language";

		/// <summary>
		/// Constant for a locale alias country attribute.
		/// </summary>
		public const string XML_ATTR_COUNTRY = "country";

		/// <summary>
		/// Constant for a locale alias variant attribute.
		/// </summary>
		public const string XML_ATTR_VARIANT = "variant";

		/// <summary>
		/// Constant for a locale alias name attribute.
		/// </summary>
		public const string XML_ATTR_NAME = "name";


		// Instance Variables.

		/// <summary>
		/// Language with which to alias <code>name</code>.
		/// </summary>
		private string Language;

		/// <summary>
		/// Country with which to alias <code>name</code>.
		/// </summary>
		private string Country;

		/// <summary>
		/// Variant with which to alias <code>name</code>.
		/// </summary>
		private string Variant;

		/// <summary>
		/// Name with which to alias <code>language</code>, <code>country</code>
		/// and <code>variant</code>.
		/// </summary>
		private string Name;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="di">Source of this configuration.</param>
		/// <param name="el">XML element from which to construct this
		/// configuration.</param>
		public LocaleAliasConfig(DocumentInstance di, XmlElement el) : base(XML_TAG_LOCALEALIAS, di, el) {
			_AP_Init();

			string language = el.GetAttribute(XML_ATTR_LANGUAGE);
			
			// Absent attributes come back as "", which this check keeps out, so Language and Name
			// stay null while Country and Variant stay "".
			if (language != null && language.Length > 0) {
				this.Language = language;
				
			}

			string country = el.GetAttribute(XML_ATTR_COUNTRY);
			
			if (country != null && country.Length > 0) {
				this.Country = country;
				
			}

			string variant = el.GetAttribute(XML_ATTR_VARIANT);
			
			if (variant != null && variant.Length > 0) {
				this.Variant = variant;
				
			}

			string name = el.GetAttribute(XML_ATTR_NAME);
			
			if (name != null && name.Length > 0) {
				this.Name = name;
				
			}

		}

		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="language">Language name with which to alias <code>name</code>.</param>
		/// <param name="country">Country name with which to alias <code>name</code>.</param>
		/// <param name="variant">Variant with which to alias <code>name</code>.</param>
		/// <param name="name">Name with which to alias <code>language</code>,
		/// <code>country</code> and <code>variant</code>.</param>
		public LocaleAliasConfig(string language, string country, string variant, string name) {
			_AP_Init();
			
			// Unlike the XML constructor, values are stored as given, so null or "" may reach the
			// getters.
			this.Language = language;
			this.Country = country;
			this.Variant = variant;
			this.Name = name;

		}



		/// <summary>
		/// Get language with which to alias <code>name</code>.
		/// </summary>
		/// <returns>language - language with which to alias <code>name</code>
		/// or <code>null</code>.</returns>
		public virtual string GetLanguage() {
			return Language;

		}


		/// <summary>
		/// Return the country with which to alias <code>name</code>.
		/// </summary>
		/// <returns>country - country with which to alias <code>name</code>
		/// or <code>null</code>.</returns>
		public virtual string GetCountry() {
			return Country;

		}


		/// <summary>
		/// Return the variant with which to alias <code>name</code>.
		/// </summary>
		/// <returns>variant - variant with which to alias <code>name</code>
		/// or <code>null</code>.</returns>
		public virtual string GetVariant() {
			return Variant;

		}
		

		/// <summary>
		/// Get name with which to alias <code>language</code>, <code>country</code>
		/// and <code>variant</code>.
		/// </summary>
		/// <returns>Name with which to alias <code>language</code>,
		/// <code>country</code> and <code>variant</code>.</returns>
		public virtual string GetName() {
			return Name;

		}
		
		/// <summary>
		/// Return String representation of this configuration using
		/// indentation string <code>indent</code>.
		/// </summary>
		/// <param name="indent">Identation string to prefix lines with.</param>
		/// <returns>String representation of this configuration.</returns>
		public override string ToString(string indent) {
			StringBuilder sb = new StringBuilder(128);
			
			sb.Append(indent);
			sb.Append('<').Append(XML_TAG_LOCALEALIAS).Append(' ');
			// A null language or name drops that attribute; country and variant default to "" and
			// are printed as empty attributes.
			sb.Append(AppendAttr(XML_ATTR_LANGUAGE, GetLanguage())).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_COUNTRY, GetCountry())).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_VARIANT, GetVariant())).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_NAME, GetName()));
			// Written as an opening tag with no closing tag or self-closing slash, so the output
			// is not well-formed on its own.
			sb.Append('>');
			
			return sb.ToString();
			
		}
		

		// 
		// Instance variable initializer.
		// 
		private void _AP_Init() {
			Language = null;
			// Empty rather than null, so GetCountry and GetVariant return "" when the attribute is
			// absent.
			Country = "";
			Variant = "";
			Name = null;
			
		}

	}

}
