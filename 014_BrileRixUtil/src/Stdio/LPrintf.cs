using System;
using System.Text;

using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

using BrileRix.Logging;

namespace BrileRix.Util.Stdio
{
/*
    <methodSet src="ch/LPrintf.java"/>
    <memberSet>
        <m name="LPrintf(className :String): PrintBuf"	type="constructor"/>
        <m name="format(lvl: Level, fmt: JString): PrintBuf"	type="method"/>
        <m name="format(lvl: Level, klass: JString, method: JString, fmt: JString): PrintBuf"	type="method"/>
        <m name="isLoggable(level: Level): boolean"	type="method"/>
        <m name="printbuf(level: Level): PrintBuf"	type="method"/>
        <m name="CONFIG: Level"	type="field" static="true" redirect="BrileRix.Logging.Level.CONFIG" visibility="public"/>
        <m name="FINE: Level"	type="field" static="true" redirect="BrileRix.Logging.Level.FINE" visibility="public"/>
        <m name="FINER: Level"	type="field" static="true" redirect="BrileRix.Logging.Level.FINER" visibility="public"/>
        <m name="FINEST: Level"	type="field" static="true" redirect="BrileRix.Logging.Level.FINEST" visibility="public"/>
        <m name="INFO: Level"	type="field" static="true" redirect="BrileRix.Logging.Level.INFO" visibility="public"/>
        <m name="M_log: Logger"	type="field"/>
        <m name="PACKAGE: JString"	type="field" static="true" value="BrileRix.Util.Stdio"/>
        <m name="SEVERE: Level"	type="field" static="true" redirect="BrileRix.Logging.Level.SEVERE" visibility="public"/>
        <m name="ThreadData: ThreadLocal"	type="field"/>
        <m name="WARNING: Level"	type="field" static="true" redirect="BrileRix.Logging.Level.WARNING" visibility="public"/>
        <m name="LogBuffer(): LogBuffer"	type="nested class constructor"/>
        <m name="format(lvl: Level, klass: JString, method: JString, fmt: JString): PrintBuf"	type="nested class method"/>
        <m name="format(lvl: Level, fmt: JString): PrintBuf"	type="nested class method"/>
        <m name="_AP_this: LPrintf"	type="nested class field"/>
        <m name="M_level: Level"	type="nested class field"/>
        <m name="M_klass: JString"	type="nested class field"/>
        <m name="M_method: JString"	type="nested class field"/>
        <m name="PrintBufAdapter(level: Level): PrintBufAdapter"	type="nested class constructor"/>
        <m name="format(fmt: JString): PrintBuf"	type="nested class method" access="public"/>
        <m name="_AP_this: LPrintf"	type="nested class field"/>
        <m name="M_level: Level"	type="nested class field"/>
        <m name="M_buf: LogBuffer"	type="nested class field"/>
    </memberSet>
*/
	/**
	 * Provides a mechanism for buffering multiple individually constructed
	 * strings into a single string. The string is put to a logger upon
	 * termination of buffer. Strings are buffered in a thread specific buffer.
	 * <p>
	 * Basic usage:
	 *
	 *  <pre>
	 *  LPrintf outlog = new LPrintf("packageName.myClassName");
	 *  outlog.Format(LPrintf.FINE, "My method called doit({0}, {1}, {2})").Arg(arg1).Arg(arg2).Arg(arg3);
	 *  </pre>
	 *
	 * When the buffer is ended, the message is passed to the logger only if the
	 * level is loggable. The class and method reported to the logger are taken
	 * from the first stack frame outside the BrileRix.Util.Stdio namespace.
	 */
	public class LPrintf
	{
		/// <summary>
		/// One LogBuffer exists per thread per LPrintf, so a message built on one thread is never
		/// interleaved with another thread's text.
		/// </summary>
		internal class LogBuffer : PrintBuf
		{
			private LPrintf _AP_this;
			private Level M_level;
			private string M_klass;
			private string M_method;

			public LogBuffer(LPrintf _AP_this)
				: base(new StringBuilder())
			{
				this._AP_this = _AP_this;
			}

			// Store explicit Klass and Method
			public PrintBuf Format(Level level, string klass, string method, string fmt)
			{
				// Klass and method stored here are overwritten in End whenever the level is
				// loggable, so they never reach the logger as given.
				M_level = level;
				M_klass = klass;
				M_method = method;
				base.Format(fmt);
				return this;
			}

			// Calcluate Klass and Method based upon generated stack trace
			public PrintBuf Format(Level level, string fmt)
			{
				// Leaves M_klass and M_method from any earlier message; End recomputes them before
				// logging.
				M_level = level;
				base.Format(fmt);
				return this;
			}

			public override PrintBuf End()
			{
				// When the level is not loggable, no stack is walked and nothing is logged, but
				// the buffer is still cleared below.
				if (_AP_this.IsLoggable(M_level))
				{
					StackElement[] stack = StackTrace.GetStackElements();
					// Skips frames inside this namespace so the reported caller is user code
					// rather than LPrintf or PrintBuf.
					int idx = StackTrace.FirstFrameAfter(PACKAGE, stack);
					// A negative index means every frame was inside the namespace; a fixed class
					// and method name stand in.
					if (idx < 0)
					{
						M_klass = "com.brilerix.util.stdio.LPrintf";
						M_method = "format";
					}
					else
					{
						M_klass = stack[idx].GetClassName();
						M_method = stack[idx].GetMethodName();
					}
					_AP_this.M_log.Logp(M_level, M_klass, M_method, ToString());
				}
				// Cleared whether or not anything was logged, so the thread buffer starts empty
				// for the next message.
				Clear();
				return this;
			}
		}

		/// <summary>
		/// Fixes a level so callers can use the plain Format(fmt) signature; all text goes into the
		/// shared thread buffer, not this instance's own StringBuilder.
		/// </summary>
		internal class PrintBufAdapter : PrintBuf
		{
			private LPrintf _AP_this;

			internal Level M_level;
			internal LogBuffer M_buf;

			public PrintBufAdapter(LPrintf _AP_this, Level level, LogBuffer buf)
				: base(new StringBuilder())
			{
				this._AP_this = _AP_this;
				M_level = level;
				M_buf = buf;
			}

			/// <summary>
			/// Returns the thread buffer, not this adapter, so later Arg and End calls act on that
			/// buffer.
			/// </summary>
			public sealed override PrintBuf Format(string fmt)
			{
				return M_buf.Format(M_level, fmt);
			}
		}


		/// <summary>
		/// Namespace prefix used to skip internal stack frames when finding the caller.
		/// </summary>
		private const string PACKAGE = "BrileRix.Util.Stdio";

		/** @see BrileRix.Logging.Level#CONFIG */
		public static readonly Level CONFIG = BrileRix.Logging.Level.CONFIG;
		/** @see BrileRix.Logging.Level#FINE */
		public static readonly Level FINE = BrileRix.Logging.Level.FINE;
		/** @see BrileRix.Logging.Level#FINER */
		public static readonly Level FINER = BrileRix.Logging.Level.FINER;
		/** @see BrileRix.Logging.Level#FINEST */
		public static readonly Level FINEST = BrileRix.Logging.Level.FINEST;
		/** @see BrileRix.Logging.Level#INFO */
		public static readonly Level INFO = BrileRix.Logging.Level.INFO;
		/** @see BrileRix.Logging.Level#SEVERE */
		public static readonly Level SEVERE = BrileRix.Logging.Level.SEVERE;
		/** @see BrileRix.Logging.Level#WARNING */
		public static readonly Level WARNING = BrileRix.Logging.Level.WARNING;

		///<summary>The thread specific log buffer.</summary>
		private BrileRix.Framework.Lang.JThreadLocal ThreadData;

		/**
		 * logger associated with this instance
		 */
	    protected internal BrileRix.Logging.Logger M_log;

		/**
		 * @param className
		 */
		public LPrintf(string className)
		{
			// The thread-local store must exist before any buffer is requested.
			_AP_Init();
			M_log = BrileRix.Logging.Logger.GetLogger(className);
		}

		/**
		 * Returns a log buffer which you can use to construct a log message.
		 * The class and method reported to the logger are calculated from the
		 * current stack when the buffer is ended.
		 *
		 * @param level the log level
		 * @param klass
		 * @param method
		 * @param format
		 * @return the thread specific log buffer
		 */
		public PrintBuf Format(Level level, string klass, string method, string format)
		{
		    // The klass and method arguments are not passed on; the reported caller comes from the
		    // stack in End.
		    LogBuffer logger = GetLogger();
		    return logger.Format(level, format);
		}

		/**
		 * Returns a log buffer which you can use to construct a log message. The
		 * class and method are calculated by examining the current stack for the
		 * first element not in the BrileRix.Util.Stdio namespace.
		 *
		 * @param level the log level
		 * @param format
		 * @return the thread specific log buffer
		 */
		public PrintBuf Format(Level level, string format)
		{
		    LogBuffer logger = GetLogger();
			return logger.Format(level, format);
		}

		/**
		 * @param level
		 * @return true if lvl is loggable
		 */
		public bool IsLoggable(Level level)
		{
			return M_log.IsLoggable(level);
		}

		/**
		 * Returns a PrintBuf that is logs when finished.
		 *
		 * @param level
		 * @return
		 */
		public virtual PrintBuf GetPrintBuf(Level level)
		{
		    LogBuffer logger = GetLogger();
		    // Each call makes a new adapter, but all adapters on one thread share the same buffer.
		    return new PrintBufAdapter(this, level, logger);
		}

		// PRIVATE METHODS

		/**
		 * Returns the thread specific log buffer. Buffer is created on demand.
		 *
		 * @return thread specific log buffer
		 */
		private LogBuffer GetLogger()
		{
		    // First use on a thread finds null and creates the buffer, so each thread gets its
		    // own.
		    LogBuffer logger = (LogBuffer) ThreadData.Get();
			if (logger == null)
			{
			    logger = new LogBuffer(this);
			    ThreadData.Set(logger);
			}
			return logger;
		}

		private void _AP_Init()
		{
			ThreadData = new BrileRix.Framework.Lang.JThreadLocal();
		}
	}
}
