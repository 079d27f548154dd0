namespace BrileRix.Framework.Servlet {
  using System;
  using System.IO;
  using System.Text;
  using System.Configuration;
  using System.Web;
  using System.Collections;
	using System.Collections.Specialized;
  
  using BrileRix.Framework.IO;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Util;
  using BrileRix.Framework.Text;
  using BrileRix.Framework.Net;

	/// <summary>
	/// Description of JServletContext.
	/// </summary>
	public class JServletContext : IJServletContext {
    public JServletContext() {
      // The defaults are the built-in log name, the default config group, and dot stripping on.
      SetupFields(null, null, true);
    }

    public JServletContext(string logFileName, string cfgGroup, bool stripPrefixDots) {
      SetupFields(logFileName, cfgGroup, stripPrefixDots);
    }

    private void SetupFields(string logFileName, string cfgGroup, bool stripPrefixDots)
    {
      // This must be created before the temp-dir step below, which stores an attribute in it.
      _attributes = new Hashtable();

      if (logFileName == null) {
        _logFileName = DefaultLogFileName;
        _logFileExt = DefaultLogFileExt;
      } else {
        int ndx = logFileName.LastIndexOf('.');

        // A dot at position 0 (as in ".log") or no dot at all keeps the whole name and uses the
        // default extension.
        if (ndx < 1) {
          _logFileName = logFileName;
          _logFileExt = DefaultLogFileExt;
        } else {
          _logFileName = logFileName.Substring(0, ndx);
          // For example, "app.log" gives the name "app" and the extension "log".
          _logFileExt = logFileName.Substring(ndx + 1, logFileName.Length - ndx - 1);
        }
      }
			
      _configGroup = (cfgGroup == null) 
        ? DefaultConfigGroup
        : cfgGroup;
      _stripPrefixDots = stripPrefixDots;

      try {
        char dirSep = Path.DirectorySeparatorChar;
        // GetRealPath("/") gives the physical root ending in a separator. Trimming it and then
        // cutting at the last separator, if any, gives its parent directory.
        string tempDir = GetRealPath("/");
        
        tempDir = tempDir.Substring(0, tempDir.Length - 1);
        int lastSep = tempDir.LastIndexOf(dirSep);
        if (lastSep >= 0) {
          tempDir = tempDir.Substring(0, lastSep);
        }

        string contextName = GetServletContextName();
        // The result has the form parent\brilerix\appname, so each application gets its own folder
        // for temp files and logs.
        string contextTempDir = tempDir + dirSep + "brilerix" + dirSep + contextName;

        DirectoryInfo dirInfo = Directory.CreateDirectory(contextTempDir);

        if (dirInfo.Exists) {
          _attributes["javax.servlet.context.tempdir"] = new JFile(contextTempDir);
          // The log path becomes absolute only if the directory exists. Otherwise the bare name
          // resolves against the process's working directory.
          _logFileName = contextTempDir + dirSep + _logFileName;
        }
      } catch (Exception e) {
        // Any failure, such as having no HttpContext, is written to the log under the path chosen
        // so far instead of being thrown.
        StreamWriter sw = File.AppendText(currentLogFileName);

        sw.WriteLine("Error in context log: " + e.ToString());
        sw.Close();
      }
    }
		
    public int GetMajorVersion() {
      // Reports version 2.2 of the servlet API to callers that check it.
      return(2);
    }

    public int GetMinorVersion() {
      return(2);
    }
		
    public IJServletContext GetContext(string uripath) {
      return null;
    }

    public JUrl GetResource(string path) {

      JUrl jurl = null;

      try {
        string contextName = GetServletContextName();
 
        string fpath;

        // Only the final path segment is used, so every resource resolves to a flat
        // "/contextName/resources" folder.
        fpath = path.Substring(path.LastIndexOf("/")+1);

        string rpath = HttpContext.Current.Server.MapPath("/"+contextName+"/resources");

        string fullpath = System.IO.Path.Combine(rpath,fpath);

        FileInfo fileInfo = new FileInfo(fullpath);

        if (fileInfo.Exists) {
          // Returns null when the file is missing or on any error.
          jurl = new JUrl ("file://" + rpath + System.IO.Path.DirectorySeparatorChar + fpath);
        }
	  
        return (jurl);
      } catch (Exception) {
        return(null);
      }
    }
	
    public JInputStream GetResourceAsStream(string path) {
      JUrl jurl = GetResource(path);
      
      if (jurl == null)
		return null;
      
      try {
      	// This relies on the JUrl path being the local file path built in GetResource.
      	string fpath = jurl.GetPath();
      	return new JFileInputStream(fpath);
      } catch (Exception) {
        return(null);
      }
    }
	
    
    private string currentLogFileName {
      get {
        // The date is read on every access, so log output rolls over to a new file each day, for
        // example brilerixLog.2024-03-05.txt.
        DateTime now = DateTime.Now;
        StringBuilder result = new StringBuilder();

        result.Append(_logFileName);
        result.Append('.');
        result.Append(now.Year.ToString("D4"));
        result.Append('-');
        result.Append(now.Month.ToString("D2"));
        result.Append('-');
        result.Append(now.Day.ToString("D2"));
        result.Append('.');
        result.Append(_logFileExt);
        return result.ToString();
      }
    }
    
    
		public void Log(string msg) {
			// The file is opened and closed for each message, which keeps the daily rollover
			// correct but makes each call cost a file open. One at a time: the contexts of an
			// application share the file, and a second open of it fails.
			lock (LogLock) {
				StreamWriter sw = File.AppendText(currentLogFileName);

				sw.WriteLine(msg);
				sw.Close();
			}
		}
		
		public string GetRealPath(string path) {
			string realPath = null;
			string appPath = null;
			string physicalPath = null;
			HttpContext ctx = HttpContext.Current;

			// Returns null when no request is in progress, for example when called during startup.
			if(ctx != null && ctx.Server != null && ctx.Request != null)
			{
				if(path.Equals("/"))
				{
					appPath = ctx.Request.ApplicationPath;
					// The virtual app path such as "/shop" becomes "\shop\" (with this system's
					// separator), and the physical path is cut just after the separator where it
					// last appears, giving the folder that holds the application. A root app "/"
					// gives the application folder itself.
					appPath = appPath.TrimEnd('/').Replace('/', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
					physicalPath = ctx.Request.PhysicalApplicationPath;
					realPath = physicalPath.Substring(0, (physicalPath.LastIndexOf(appPath)+1));
				}
				else
				{
					realPath = ctx.Server.MapPath(path);
				}
			}
			return realPath;
		}

		public string GetServerInfo() {
			return HttpContext.Current.Request.ServerVariables["SERVER_SOFTWARE"];
		}

		public string GetInitParameter(string name) {
			try {
				string slookup = name;

				if (_stripPrefixDots) {
					// When stripping is on, "a.b.key" looks up "key", and a name without dots is
					// left as it is.
					slookup = slookup.Substring(slookup.LastIndexOf(".") + 1);
				}

				NameValueCollection properties = 
					(NameValueCollection)ConfigurationSettings.GetConfig(_configGroup);

        if (properties == null) {
          return null;
        }

				return properties[slookup];
			} catch (Exception) {
				return null;
			}
		}

		public object GetAttribute(string name) {
			return _attributes[name];
		}		

		public IJEnumerator GetAttributeNames() {
			return new HashtableKeyEnumerator(_attributes.GetEnumerator());
		}

		public IJEnumerator GetInitParameterNames() {
			IJEnumerator result = null;
			try {
				NameValueCollection properties =
					(NameValueCollection)ConfigurationSettings.GetConfig(_configGroup);
				// A missing section makes properties null, and the exception is caught, so this
				// returns null.
				IEnumerator en = properties.Keys.GetEnumerator();
				result = new Utils.EnumeratorWrapper(en);
			} catch (Exception) {
				return null;
			}
			return result;
		}

		public string GetServletContextName() {
			string contextName = null;
			HttpContext ctx = HttpContext.Current;

			if(ctx != null && ctx.Request != null)
			{
				// Drops the leading "/", so the root application gives an empty name.
				contextName = ctx.Request.ApplicationPath.Substring(1);
			}
			return contextName;
		}

    private static string DefaultConfigGroup = "BrileRix/Agent";
    private static string DefaultLogFileName = "brilerixLog";
    private static string DefaultLogFileExt = "txt";
    private static readonly object LogLock = new object();

    private Hashtable _attributes;
    private string _logFileName;
    private string _logFileExt;
    private string _configGroup;
    private bool _stripPrefixDots;
  }
}
