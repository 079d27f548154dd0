/*
 * Percent-decodes URL text with HttpUtility, reading escaped bytes as UTF-8 in both overloads.
 */
using System.Web;
using System.Text;

namespace BrileRix.Framework.Net
{
	public class JURLDecoder
	{
		public static string Decode(string s)
		{
			return HttpUtility.UrlDecode(s, Encoding.UTF8);
		}

		public static string Decode(string s, string enc)
		{
			return HttpUtility.UrlDecode(s, Encoding.UTF8);
		}
	}
}
