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
	/// Logging configuration.
	/// </summary>
	public class LogConfig : ConfigBase {

		/// <summary>
		/// Constant for a log element name.
		/// </summary>
		public const string XML_TAG_LOG = "log";

		/// <summary>
		/// Constant for a log console attribute.
		/// </summary>
		public const string XML_ATTR_CONSOLE = "console";

		/// <summary>
		/// Constant for a log file attribute.
		/// </summary>
		public const string XML_ATTR_LOGFILE = "logfile";

		/// <summary>
		/// Constant for a log level attribute.
		/// </summary>
		public const string XML_ATTR_LEVEL = "level";


		// Instance Variables.

		/// <summary>
		/// Level string.
		/// </summary>
		private string LevelStr;

		/// <summary>
		/// Log messages to output to console?.
		/// </summary>
		private bool Console;

		/// <summary>
		/// File to output log messages to.
		/// </summary>
		private string LogFile;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="di">Source of this configuration.</param>
		/// <param name="el">XML element from which to construct this
		/// configuration.</param>
		protected internal LogConfig(DocumentInstance di, XmlElement el) : base(XML_TAG_LOG, di, el) {
			_AP_Init();

			// 
			// Get console logging.
			// 
			Console = GetBooleanAttribute(el, XML_ATTR_CONSOLE, false);
			
			// 
			// Get logfile.
			// 
			string logFile = el.GetAttribute(XML_ATTR_LOGFILE);
			
			// An empty logfile attribute is treated as absent, leaving LogFile null.
			if (logFile != null && logFile.Length > 0) {
				this.LogFile = logFile;
				
			}
			
			// 
			// Get logging level.
			// 
			string level = el.GetAttribute(XML_ATTR_LEVEL);
			
			// An empty level leaves LevelStr null, which GetLevelString reports as no level given.
			if (level != null && level.Length > 0) {
				this.LevelStr = level;
				
			}

		}


		/// <summary>
		/// Returns a string representation of the logging level.
		/// </summary>
		/// <returns>A String representing the log level or <code>null</code> if none specified.</returns>
        public virtual string GetLevelString() {
            return LevelStr;
        }


		/// <summary>
		/// Is console logging of messages enabled?.
		/// </summary>
		/// <returns><code>true</code> if log messages should output to
		/// console, <code>false</code> otherwise.</returns>
		public virtual bool IsLogToConsole() {
			return Console;

		}


		/// <summary>
		/// Get file messages should be output to.
		/// </summary>
		/// <returns>The file logs should be posted to.</returns>
		public virtual string GetLogFile() {
			return LogFile;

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
			sb.Append('<').Append(XML_TAG_LOG).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_ID, GetId())).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_LEVEL, GetLevelString())).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_CONSOLE, IsLogToConsole())).Append(' ');
			// A null log file or level drops that attribute; the console flag is always printed.
			sb.Append(AppendAttr(XML_ATTR_LOGFILE, GetLogFile()));
			// Like the locale alias output, only an opening tag is written, with no closing
			// counterpart.
			sb.Append('>');
			
			return sb.ToString();
			
		}
		

		// 
		// Instance variable initializer.
		// 
		private void _AP_Init() {
			LevelStr = null;
			Console = false;
			LogFile = null;
			
		}

	}

}
