using BrileRix.Framework.IO;
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace BrileRix.Framework.Net
{
    public class JUrl 
    {
		// the underlying URI object
		private DecodingUri theUri;

		protected JUrl()
		{
		}

		public JUrl(string url)
		{
			if (url == null) 
			{
				throw new UriFormatException("Null URL passed into constructor");
			}
			string normUrl = normalize(url);
			theUri = new DecodingUri(normUrl);
		}

		public JUrl(JUrl baseUrl, string location)
		{
			// A file: location ignores baseUrl and is normalized on its own; anything else is
			// combined with the base as a relative reference.
			if (isFileUrl(location)) 
			{
				string normUrl = normalize(location);
				theUri = new DecodingUri(normUrl);
			}
			else 
			{
				theUri = new DecodingUri(baseUrl.GetURI(), location);
			}
		}

		public virtual JInputStream OpenStream()
		{
			string fileName = null; // file name to open (if it's local)
			Stream inStream = null;
			FileStream fs = null;
			if (theUri.IsFile) 
			{
				fileName = theUri.LocalPath;
				fs = File.OpenRead(fileName);
				return new NativeInputStream(fs);
			}

			WebClient wc = new WebClient();			
			inStream = wc.OpenRead(theUri.ToString());

			return new NativeInputStream(inStream);
		}

		public virtual JURLConnection OpenConnection()
		{
			return new JURLConnection(theUri.ToString());
		}

		public override string ToString()
		{
			return theUri.ToString();
		}

		/**
			* This is not the Path, as per http://www.ietf.org/rfc/rfc2396.txt.  This
			* returns what FILE:// (j2se) does.  In either case it returns
			* file:///some path/some file
			*/
		public virtual string GetPath()
		{
			return theUri.DecodedPath;
		}

		public virtual string GetFile()
		{
			// GetQuery yields null when the URI has no query, so the path is then returned alone.
			string query = GetQuery();
			return (query != null)? GetPath() + "?" + query : GetPath();
		}

		public virtual string GetQuery()
		{
			string query = theUri.Query;
			if (query.Length > 0) 
			{
				return query.Substring(1);
			}
			else
			{
				return null;
			}
		}

		public virtual string GetHost()
		{
			return theUri.Host;
		}

		public virtual int GetPort()
		{
			return theUri.Port;
		}

		public virtual string GetScheme()
		{
			return theUri.Scheme;
		}

		private string normalize(string url)
		{
			string ret = url;
			if (isFileUrl(url)) 
			{
				string uri = url.Substring(5);
				if (!uri.StartsWith("//")) 
				{
					if (uri.StartsWith("/"))
					{
						uri = uri.Substring(1);
					}
					FileInfo f = new FileInfo(uri);
					ret = "file://" + f.FullName;
				}
			}
			return ret;
		}

		private bool isFileUrl(string url) 
		{
			// The check is case-sensitive, so "FILE:" is not treated as a file URL.
			if (url.StartsWith("file:")) 
			{
				return true;
			} 
			else 
			{
				return false;
			}
		}

		private Uri GetURI()
		{
			return theUri;
		}

	}

	class DecodingUri : Uri 
	{
		internal DecodingUri(string s) : base (s)
		{
			
		}

		internal DecodingUri(Uri b, string r)
			: base(b, r)
		{
		}

		internal string DecodedPath
		{
			get
			{
				return Unescape(AbsolutePath);
			}
		}
	}
}
