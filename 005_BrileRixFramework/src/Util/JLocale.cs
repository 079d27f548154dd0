/*
 * Wraps a .NET CultureInfo in a language/country/variant interface. The country and variant are
 * not stored; they are parsed on each call from the culture's name.
 */
using System;
using System.Globalization;

namespace BrileRix.Framework.Util
{
	public class JLocale
	{
		private CultureInfo ci=null;
		
		public JLocale(String language,String country) 
		{
			// An empty or null country builds a culture from the language alone. A bare "zh" is
			// widened to "zh-CN" before the culture is built.
			if(country!=null && country.Length>0)
			{
				ci = new CultureInfo(language+"-"+country);
			}
			else
			{
				if (language.Equals("zh"))
					language = "zh-CN";
				ci = new CultureInfo(language);
			}
		}
		
		public JLocale(CultureInfo _ci)
		{
			ci = _ci;
		}
		
		public CultureInfo GetCultureInfo()
		{
			return ci;
		}
		
		public static JLocale GetDefault()
		{
			return new JLocale(CultureInfo.CurrentUICulture);
		}
		
		public String GetLanguage()
		{
			return ci.TwoLetterISOLanguageName;
		}

		/// <summary>
		/// The country is the text between the first and second hyphen of the culture name. "en-US"
		/// gives "US", "a-b-c" gives "b", and a name with no hyphen gives "".
		/// </summary>
		public String GetCountry()
		{
			String country="";
			String ciLoc=ci.ToString();
			int firstHyphen=ciLoc.IndexOf('-');
			if(firstHyphen>-1)
			{
				int secondHyphen=ciLoc.IndexOf('-',firstHyphen+1);
				if(secondHyphen>-1)
				{
					country=ciLoc.Substring(firstHyphen+1,secondHyphen-firstHyphen-1);
				}
				else
				{
					country=ciLoc.Substring(firstHyphen+1);
				}
			}
			return country;
		}

		/// <summary>
		/// The variant is everything after the second hyphen, so "a-b-c" gives "c". A name with
		/// fewer than two hyphens gives "".
		/// </summary>
		public String GetVariant()
		{
			String variant="";
			String ciLoc=ci.ToString();
			int firstHyphen=ciLoc.IndexOf('-');
			if(firstHyphen>-1)
			{
				int secondHyphen=ciLoc.IndexOf('-',firstHyphen+1);
				if(secondHyphen>-1)
				{
					variant=ciLoc.Substring(secondHyphen+1);
				}
			}
			return variant;
		}

		public override String ToString()
		{
			return ci.ToString();
		}
	}
}
