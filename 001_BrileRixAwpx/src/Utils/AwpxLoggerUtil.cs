/*
 * Sets up and looks up the framework's loggers. Request, render and application loggers are found
 * by adding a fixed suffix to an application name, and the lifecycle logger by a fixed id.
 * InitLogger sets a logger's level, can swap in a single console handler, and attaches a
 * size-capped file handler under the default log directory, so SetDefaultLogPath must be called
 * first. File handlers are kept per absolute path in a locked static map, so loggers that write to
 * one physical file share a single handler. The nested formatters add a timestamp, WARNING/SEVERE
 * markers, optional HTML anchors and stack traces, and MakeExceptionAnchor supplies the anchor
 * names.
 */
using System;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Awpx.Framework.Common;
using String = BrileRix.System_Mappings.String;
using StringBuilder = BrileRix.System_Mappings.StringBuilder;


namespace BrileRix.Awpx.Utils
{
	/**
	 * A utilities class for AWPX logging.
	 */
	public sealed class AwpxLoggerUtil: AwpxConstants_Constants
	{
        /// <summary>
        /// Logs msg and t at SEVERE unless the exception was already logged: either t is an
        /// AwpxLoggedException, or t is an AwpxException whose root cause is one. A null t is still
        /// logged, with no exception attached; logger itself must not be null.
        /// </summary>
        public static void LogThrown(Logger logger, string msg, Exception t)
        {
            if (t != null)
            {
                if (t is AwpxLoggedException)
                {
                    return;
                }
                if (t is AwpxException)
                {
                    Exception cause = ((AwpxException)t).GetRootCause();
                    if (cause != null && cause is AwpxLoggedException)
                    {
                        return;
                    }
                }
            }

            if (logger.IsLoggable(Level.SEVERE))
            {
                logger.Log(Level.SEVERE, msg, t);
            }
        }

		public const string AWPX_REQUEST_LOGGER_SUFFIX = ".awpx.request";

		public static Logger GetRequestLogger(string appName)
		{
            // Each call goes through Logger.GetLogger; for an application named "shop" the logger
            // name is "shop.awpx.request", and the render and application loggers follow the same
            // pattern.
            return Logger.GetLogger(appName + AWPX_REQUEST_LOGGER_SUFFIX);
		}

		public static bool IsRequestLoggable(string appName, Level level)
		{
		    return GetRequestLogger(appName).IsLoggable(level);
		}

		public const string AWPX_RENDER_LOGGER_SUFFIX = ".awpx.render";

		public static Logger GetRenderLogger(string appName)
		{
            return Logger.GetLogger(appName + AWPX_RENDER_LOGGER_SUFFIX);
		}

		public static bool IsRenderLoggable(string appName, Level level)
		{
		    return GetRenderLogger(appName).IsLoggable(level);
		}

		public const string AWPX_APPLICATION_LOGGER_SUFFIX = ".awpx.application";
        public const string AWPX_LIFECYCLE_LOGGER_ID = "com.brilerix.awpx.lifecycle";

        public static Logger GetLifecycleLogger()
        {
            // Not tied to any application name, so every caller gets the same lifecycle logger.
            return Logger.GetLogger(AWPX_LIFECYCLE_LOGGER_ID);
        }

        public static bool IsLifecycleLoggable(Level level)
        {
            return GetLifecycleLogger().IsLoggable(level);
        }

		public static Logger GetApplicationLogger(string appName)
		{
            return Logger.GetLogger(appName + AWPX_APPLICATION_LOGGER_SUFFIX);
		}

		public static bool IsApplicationLoggable(string appName, Level level)
		{
		    return GetApplicationLogger(appName).IsLoggable(level);
		}

		private AwpxLoggerUtil()
		{
			// Never called
		}

		/// <summary>
		/// Gates Println; while true, setup messages go to standard output.
		/// </summary>
		private static bool VERBOSE = true;

		/// <summary>
		/// Stays null until SetDefaultLogPath is called, and GetDefaultLogPath throws
		/// SystemException before then, so GetLogFile and file-based InitLogger calls fail too.
		/// </summary>
		private static string DefaultLogPath = null;

		public static void SetDefaultLogPath( string theDefaultLogPath )
		{
			DefaultLogPath = theDefaultLogPath;
		}

		public static string GetDefaultLogPath()
		{
			if (DefaultLogPath == null)
			{
				throw new SystemException("The default log directory has not been set");
			}
			return DefaultLogPath;
		}

		/// <summary>
		/// Maps a logger name to the absolute path of its file; InitLogger fills it and
		/// GetLogFileName returns null for names set up without a file.
		/// </summary>
		private static JHashMap LogFileNames = new JHashMap();

		/// <summary>
		/// Maps an absolute file path to its FileHandler, so two logger names that point at the
		/// same file reuse one handler.
		/// </summary>
		private static JHashMap LogFileHandlers = new JHashMap();

		private const string INIT_PARAM_AWPF_LOG_FILE_DEFAULT_VALUE = "BrileRixDefault";

		public const string AWPX_DEFAULT_LOG_DIR_NAME = "logs";

        public const string AWPF_DEFAULT_LOG_FILENAME = "awpx.log";

		/// <summary>
		/// 10 * 1024 * 1024 = 10,485,760 bytes, the size cap given to each new file handler.
		/// </summary>
		public const int AWPX_MAX_LOG_FILE_SIZE = 10 * 1024 * 1024;

		/// <summary>
		/// A null level string means INFO, and otherwise Level.Parse decides. A null parse result
		/// throws NullReferenceException naming the bad string and the log.
		/// </summary>
		public static Logger InitLogger(string logName, string logLevelStr, string logFileName, bool logToConsole)
		{
			Level logLevel = null;

			if (logLevelStr == null)
			{
				logLevel = Level.INFO;
			}
			else
			{
				logLevel = Level.Parse(logLevelStr);
			}

			if (logLevel == null)
			{
				throw new NullReferenceException("Invalid log level specification '" + logLevelStr + "' for " + "log '" + logName + "'");
			}

			return InitLogger(logName, logLevel, logFileName, logToConsole);
		}

		/**
		 * Resolves a log file name against the default log directory.
		 *
		 * Leading slashes are stripped so that the file name is always treated as 
		 * relative to the same default directory.  All portions of the path are 
		 * created if they do not exist.
		 */
		public static JFile GetLogFile(string relativeLogPath)
		{
            JFile defaultLogDirFile = new JFile(GetDefaultLogPath());
			// Only one leading slash is removed, so "/app/x.log" becomes "app/x.log" and resolves
			// inside the default directory.
			if (relativeLogPath.StartsWith("/"))
			{
				relativeLogPath = String.substring(relativeLogPath, 1);
			}
            JFile logFile = new JFile(defaultLogDirFile.GetCanonicalPath(), relativeLogPath);
            JFile parentDirsFile = logFile.GetParentFile();
            // Creates any missing parent directories so the file handler can open the file.
            if (!parentDirsFile.Exists())
            {
                parentDirsFile.Mkdirs();
            }
            return logFile;
		}

		public static JFile GetDefaultLogFile()
		{
            // Resolves to the default directory joined with "logs" and "awpx.log" by
            // PATH_SEPARATOR.
            return GetLogFile(AWPX_DEFAULT_LOG_DIR_NAME + AwpxConstants_Constants.PATH_SEPARATOR + AWPF_DEFAULT_LOG_FILENAME);
		}

		public static string GetLogFileName(string logName)
		{
			return (string)LogFileNames.Get(logName);
		}

		public static Logger InitLogger(string logName, Level logLevel, string logFileName, bool logToConsole)
		{
			try
			{
				Logger logger = Logger.GetLogger(logName);
				logger.SetLevel(logLevel);
				if (logToConsole)
				{
					SetConsoleLog(logger, logLevel);
				}

				if (logFileName != null)
				{
					JFile logFile = null;
					// The sentinel value "BrileRixDefault" selects logs/awpx.log under the default
					// directory instead of a file with that name.
					if (INIT_PARAM_AWPF_LOG_FILE_DEFAULT_VALUE.Equals(logFileName))
					{
						logFile = GetDefaultLogFile();
					}
					else
					{
						logFile = GetLogFile(logFileName);
					}

					// The path is recorded before the handler is created, so GetLogFileName can
					// return it even if opening the file later throws.
					LogFileNames.Put(logName, logFile.GetAbsolutePath());
					Println("Setting File Log Level to [" + logLevel + "] for " +  logName + ", file " + logFile.GetAbsolutePath());
					lock (LogFileHandlers)
					{
						// The lookup key is the absolute path, so different spellings of one file
						// still map to one handler.
						FileHandler fileHandler = (FileHandler)LogFileHandlers.Get(logFile.GetAbsolutePath());
                        if (fileHandler == null)
						{
							// Created with the size cap, a count of 1 and true; its level is set
							// once here.
							fileHandler = new FileHandler(logFile.GetAbsolutePath(), AWPX_MAX_LOG_FILE_SIZE, 1, true);
							fileHandler.SetFormatter(new MyFormatter());
							LogFileHandlers.Put(logFile.GetAbsolutePath(), fileHandler);
							fileHandler.SetLevel(logLevel);
						}
						else
                        {
							// A reused handler keeps the level from the first InitLogger call for
							// that file; this logger's own level still filters before the handler
							// sees a record.
							Println("Log for " + logName + " will be forced to Log Level " + fileHandler.GetLevel() + " because it is using the already requested physical file " + logFile.GetAbsolutePath());
                        }
						logger.AddHandler(fileHandler);
					}
				}

				return logger;
			}
			catch (Exception t)
			{
				// If translation returns the same object, the bare throw rethrows it with its
				// original stack; otherwise the translated exception is thrown.
				Exception translated = AwpxFrameworkUtils.TranslateException( t );
				if (translated == t)
				{
					throw;
				}
				throw translated;
			}
		}

        /**
         * To avoid ambiguous console log level, use this method to add console log.  This should NOT
         * be used as the primary API.
         */
        public static void SetConsoleLog(Logger logger, Level logLevel)
        {
            // Every existing ConsoleHandler is removed first so the logger ends up with exactly
            // one, at a single level.
            Handler[] handlers = logger.GetHandlers();
            for (int i = 0, size = handlers.Length; i < size; i++)
            {
                if (handlers[i] is ConsoleHandler)
                {
                    logger.RemoveHandler(handlers[i]);
                }
            }

            ConsoleHandler consoleHandler = null;
            consoleHandler = new ConsoleHandler();
            consoleHandler.SetFormatter(new MyConsoleFormatter());
            logger.AddHandler(consoleHandler);
            consoleHandler.SetLevel(logLevel);
            
            logger.SetLevel(logLevel);

            // Stops records from also reaching parent loggers' handlers, which would otherwise
            // print them to the console a second time.
            logger.SetUseParentHandlers(false);
            Println("Console Log Level set to [" + logger.GetLevel() + "] for " + logger.GetName());
        }

		internal class MyFormatter: Formatter
		{
			internal string Newline;

			protected internal MyFormatter()
			{
				Newline = JSystem.GetProperty( "line.separator" );
				if (Newline == null)
				{
					// Falls back to "\n" when the line.separator property is missing.
					Newline = "\n";
				}
			}

			public virtual string MakeTime(LogRecord record)
			{
				JDate d = new JDate(record.GetMillis());
				return d.ToString();
			}

			public override string Format(LogRecord record)
			{
				// Formatting is serialized per formatter instance, so records that share one
				// formatter are built one at a time.
				lock( this )
				{
					string time = MakeTime(record);
					string text = null;
					try
					{
						// On ArgumentException the raw message is used, followed by each parameter
						// after a space, with null shown as empty; parameters 1 and null turn "m"
						// into "m 1 ".
						text = JMessageFormat.Format(record.GetMessage(), record.GetParameters());
					}
					catch (ArgumentException)
					{
						text = record.GetMessage();
						Object[] args = record.GetParameters();
						if (args != null)
						{
							for (int i = 0; i < args.Length; i++)
							{
								text = text + " " + (args[i] == null ? "" : args[i].ToString());
							}
						}
					}

					// Entry and return traces get the simple class name: "a.b.Foo" has its last
					// dot at 3, so substring(4) gives "Foo"; a name with no dot gives -1 and stays
					// whole.
					if (text.StartsWith("ENTRY") || text.StartsWith("RETURN"))
					{
						string className = record.GetSourceClassName();
						if (className != null)
						{
							int pos = className.LastIndexOf(".");
							className = String.substring(className, pos + 1);
						}
						text = className + "." + record.GetSourceMethodName() + ": " + text;
					}

					Exception t = record.GetThrown();
					System.Text.StringBuilder buf = new System.Text.StringBuilder(128);
					if (t != null && t is AwpxAnchoredException)
					{
						string anchorName = ((AwpxAnchoredException)t).GetAnchor();
						if (anchorName != null)
						{
							// Closes the xmp block, inserts a named anchor and reopens xmp, so a
							// log viewed as HTML can link to the exception.
							StringBuilder.append(StringBuilder.append(StringBuilder.append(buf, "\n</xmp><a name=\""), anchorName), "\"></a><xmp>\n");
						}
					}
					StringBuilder.append(buf, time);
					StringBuilder.append(buf, ' ');
					Level level = record.GetLevel();
					// Only WARNING and SEVERE get the "****LEVEL****" marker after the timestamp.
					if (level == Level.WARNING || level == Level.SEVERE)
					{
						StringBuilder.append(StringBuilder.append(StringBuilder.append(buf, " ****"), level.GetName()), "**** ");
					}
					StringBuilder.append(buf, text);
					StringBuilder.append(buf, Newline);
					if (t != null)
					{
						StringBuilder.append(buf, "Related Exception:" + Newline);
						// The full stack trace follows a "Related Exception:" line.
						StringBuilder.append(buf, AwpxException.GetStackTraceAsString(t));
					}
					return buf.ToString();
				}
			}
		}

		internal class MyConsoleFormatter: MyFormatter
		{
			public override string MakeTime(LogRecord record)
			{
                // The console shows only hour and minute of the record's time, taken from a
                // calendar set to that time.
                JCalendar rightNow = JCalendar.GetInstance();
                rightNow.SetTime(new JDate(record.GetMillis()));
                // Zero-pads the hour and minute to two digits, for example 7 and 5 become "07:05".
                // Only these two fields are printed on the console.
                int hour = rightNow.Get(JCalendar.HOUR_OF_DAY);
                int minute = rightNow.Get(JCalendar.MINUTE);
                return (hour < 10 ? "0" : "") + hour + ":" + ((minute < 10 ? "0" : "")) + minute;
			}
		}

		private static void Println(string msg)
		{
			if( VERBOSE == true )
			{
				JSystem.Out.Println( msg );
			}
		}

		/// <summary>
		/// The prefix holds the load time in milliseconds, so anchors from different runs differ as
		/// well.
		/// </summary>
		private static readonly string ExceptionAnchorPrefix = "" + JSystem.CurrentTimeMillis() + "-";

		private static long ExceptionAnchorCount = 0;

		public static string MakeExceptionAnchor()
		{
			// The counter is incremented under a lock on the prefix, so the first call returns the
			// prefix followed by 1, the next by 2, with no repeats within a run.
			lock( ExceptionAnchorPrefix )
			{
				return "" + ExceptionAnchorPrefix + (++ExceptionAnchorCount);
			}
		}

	} // class
} // package
