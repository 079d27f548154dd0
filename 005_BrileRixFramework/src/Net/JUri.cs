/*
 * Extends System.Uri with query and fragment getters that drop the leading '?' or '#'. On a 1.0
 * runtime the static constructor sets a flag, and both getters then treat '%23' inside the query
 * as the fragment's start: the query is cut there and the fragment is read after it.
 */
using System;
using System.Net.Sockets;

namespace BrileRix.Framework.Net
{
	public class JUri : System.Uri
	{
		private static bool hasFragmentBug;

		static JUri()
		{
			Version ver = Environment.Version;
			hasFragmentBug = (ver.Major == 1 && ver.Minor == 0);
		}

		public JUri(string url) : base(url)
		{

		}

		public JUri(string url, bool dontEncode) 
			: base(url, dontEncode)
		{
		}

		public JUri(string scheme, string host, string path, string fragment)
			: base(scheme+"://"+host+path+fragment)
		{
		}

		public string ToASCIIString()
		{
			string uri = ToString();
			uri = Uri.EscapeString(uri);
			return uri;
		}

		public string GetJQuery()
		{
			string query = Query;
			string result = "";
			if (query.Length > 0)
				result = query.Substring(1);

			if (hasFragmentBug) 
			{
				if (result.IndexOf("%23") != -1)
					result = result.Substring(0, result.IndexOf("%23"));
			}
			return result;
		}

		public string GetJFragment()
		{
			if (!hasFragmentBug)
			{
				string ret = Fragment;
				if (ret.Length > 0)
					ret = ret.Substring(1);
				return ret;
			}
			else
			{
				string query = Query;
				// Example: a query "?a=1%23top" yields fragment "top", the three characters of
				// "%23" being skipped.
				return query.IndexOf("%23") != -1 ? 
					query.Substring(query.IndexOf("%23")+3) : "";
			}
		}
	}
}
