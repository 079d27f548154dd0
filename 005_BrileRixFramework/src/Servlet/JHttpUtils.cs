/*
 * Request URL helpers built on IJHttpServletRequest.
 */
namespace BrileRix.Framework.Servlet {
	using System.Text;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Util;

	/// <summary>
	/// Description of JHttpUtils.
	/// </summary>
	public class JHttpUtils {
		public static StringBuilder GetRequestURL(IJHttpServletRequest req) {
			StringBuilder uri = req.GetRequestURL();
			string qs = req.GetQueryString();
			if((qs != null) && (qs.Length > 0))
				uri.Remove(uri.Length - qs.Length - 1, qs.Length + 1);
			return uri;
		}

		public static JHashtable ParseQueryString(string s) {
			return new JHashtable();
		}
	}
}
