using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using BrileRix.Framework.Util;

namespace BrileRix.Logging
{
	/// <summary>
	/// Keeps the named loggers and the logging properties. The root logger ("") starts at INFO
	/// with a ConsoleHandler. Properties are read from the file that the application setting
	/// "java.util.logging.config.file" names, if any; a property "&lt;logger name&gt;.level"
	/// gives that logger its level when it is created (".level" for the root).
	/// </summary>
	public class LogManager
	{
		public const string CONFIG_FILE_SETTING = "java.util.logging.config.file";

		private static LogManager Manager;
		private static readonly object ManagerLock = new object();

		private readonly Dictionary<string, Logger> Loggers = new Dictionary<string, Logger>();
		private readonly Dictionary<string, string> Props = new Dictionary<string, string>();
		private readonly Logger Root;

		protected LogManager()
		{
			Root = new Logger("");
			Loggers[""] = Root;
		}

		public static LogManager GetLogManager()
		{
			lock (ManagerLock)
			{
				if (Manager == null)
				{
					LogManager manager = new LogManager();
					string file = null;
					try
					{
						file = ConfigurationManager.AppSettings[CONFIG_FILE_SETTING];
					}
					catch (ConfigurationException)
					{
					}
					if (file != null && File.Exists(file))
					{
						using (Stream stream = File.OpenRead(file))
							manager.ReadConfiguration(stream);
					}
					manager.Root.SetLevel(manager.GetLevelProperty(".level", Level.INFO));
					ConsoleHandler console = new ConsoleHandler();
					manager.Root.AddHandler(console);
					Manager = manager;
				}
				return Manager;
			}
		}

		/// <summary>
		/// Reads properties in the java properties form: "key=value" or "key: value" lines,
		/// '#' or '!' comments.
		/// </summary>
		public virtual void ReadConfiguration(Stream ins)
		{
			TextReader reader = new StreamReader(ins);
			string line;
			lock (Props)
			{
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0 || line[0] == '#' || line[0] == '!')
						continue;
					int sep = line.IndexOfAny(new char[] { '=', ':' });
					if (sep < 0)
						Props[line] = "";
					else
						Props[line.Substring(0, sep).Trim()] = line.Substring(sep + 1).Trim();
				}
			}
		}

		public virtual string GetProperty(string name)
		{
			lock (Props)
			{
				string value;
				return Props.TryGetValue(name, out value) ? value : null;
			}
		}

		private Level GetLevelProperty(string name, Level defaultLevel)
		{
			string value = GetProperty(name);
			if (value == null)
				return defaultLevel;
			try
			{
				return Level.Parse(value);
			}
			catch (ArgumentException)
			{
				return defaultLevel;
			}
		}

		public virtual Logger GetLogger(string name)
		{
			lock (Loggers)
			{
				Logger logger;
				return Loggers.TryGetValue(name, out logger) ? logger : null;
			}
		}

		/// <summary>
		/// Adds the logger unless one of that name is there already, links it to its nearest
		/// existing ancestor and moves the existing descendants below it.
		/// </summary>
		public virtual bool AddLogger(Logger logger)
		{
			string name = logger.GetName();
			lock (Loggers)
			{
				if (Loggers.ContainsKey(name))
					return false;
				Loggers[name] = logger;
				logger.SetLevel(GetLevelProperty(name + ".level", logger.GetLevel()));
				logger.SetParent(FindParent(name));
				foreach (Logger other in Loggers.Values)
				{
					string otherName = other.GetName();
					if (otherName.StartsWith(name + ".") && IsParentOf(other.GetParent(), name))
						other.SetParent(logger);
				}
				return true;
			}
		}

		internal Logger DemandLogger(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			lock (Loggers)
			{
				Logger logger = GetLogger(name);
				if (logger == null)
				{
					logger = new Logger(name);
					AddLogger(logger);
				}
				return logger;
			}
		}

		// True when the current parent lies above the new logger of that name.
		private static bool IsParentOf(Logger parent, string name)
		{
			string parentName = parent == null ? "" : parent.GetName();
			return parentName.Length == 0 || (name.StartsWith(parentName + ".") && parentName.Length < name.Length);
		}

		private Logger FindParent(string name)
		{
			for (int dot = name.LastIndexOf('.'); dot > 0; dot = name.LastIndexOf('.', dot - 1))
			{
				Logger logger;
				if (Loggers.TryGetValue(name.Substring(0, dot), out logger))
					return logger;
			}
			return Root;
		}

		public virtual IJEnumerator GetLoggerNames()
		{
			lock (Loggers)
			{
				string[] names = new string[Loggers.Count];
				Loggers.Keys.CopyTo(names, 0);
				return new Utils.StringArrayEnumerator(names);
			}
		}
	}
}
