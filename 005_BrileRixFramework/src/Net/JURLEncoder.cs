/*
 * Percent-encodes text for URLs with HttpUtility, escaping characters as UTF-8 bytes in both
 * overloads; spaces become '+'.
 */
using System.Web;
using System.Text;

namespace BrileRix.Framework.Net
{
    public class JURLEncoder
    {
        public static string Encode(string s)
        {
            return HttpUtility.UrlEncode(s, Encoding.UTF8);
        }

        public static string Encode(string s, string enc)
        {
            return HttpUtility.UrlEncode(s, Encoding.UTF8);
        }
    }

}
