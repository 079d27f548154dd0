/*
 * Logger keeps a name, an optional level, a link to its parent and an array of handlers. Loggers
 * are created and linked through LogManager, which gives each new logger its nearest existing
 * ancestor, or the root (""), as parent. Every Log, Logp, Entering, Exiting, Throwing and
 * level-named overload first checks the level, so no record is built for a level that is filtered
 * out. Each then builds a LogRecord and hands it to Log(LogRecord). That method checks the level
 * again and sends the record up the parent chain to each logger's handlers.
 */
using System;

namespace BrileRix.Logging
{
	/// <summary>
	/// A named logger in the dot-separated hierarchy kept by LogManager. A logger with no level of
	/// its own uses its nearest ancestor's. A record that passes the level goes to this logger's
	/// handlers, then to each ancestor's until one does not use its parent's handlers.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// Shared starting value for every logger. AddHandler and RemoveHandler only ever replace
		/// the array and never write into it, so one shared empty array is enough.
		/// </summary>
		private static readonly Handler[] NoHandlers = new Handler[0];

		private readonly string Name;
		/// <summary>
		/// Null means the level comes from the nearest ancestor that has one.
		/// </summary>
		private volatile Level TheLevel;
		/// <summary>
		/// Null only on the root, which LogManager never links to a parent. That null is what ends
		/// the loops in GetEffectiveLevel and Log.
		/// </summary>
		private volatile Logger Parent;
		/// <summary>
		/// Replaced whole under HandlersLock and never changed in place. Log reads it without
		/// locking and always sees one complete array, either the old one or the new one.
		/// </summary>
		private volatile Handler[] Handlers = NoHandlers;
		private volatile bool UseParentHandlers = true;
		private readonly object HandlersLock = new object();

		/// <summary>
		/// The name is not checked here; DemandLogger refuses null before it calls this.
		/// </summary>
		protected internal Logger(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Returns the logger of that name, created and put into the hierarchy on first use.
		/// </summary>
		public static Logger GetLogger(string name)
		{
			return LogManager.GetLogManager().DemandLogger(name);
		}

		public virtual string GetName()
		{
			return Name;
		}

		public virtual Logger GetParent()
		{
			return Parent;
		}

		public virtual void SetParent(Logger parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");
			Parent = parent;
		}

		public virtual Level GetLevel()
		{
			return TheLevel;
		}

		/// <summary>A null level makes the logger use its parent's.</summary>
		public virtual void SetLevel(Level level)
		{
			TheLevel = level;
		}

		public virtual void AddHandler(Handler handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			lock (HandlersLock)
			{
				// Copy-on-write: the new array is one longer than the old one, and the handler
				// goes in the last place. Adding the same handler twice makes it publish each
				// record twice.
				Handler[] handlers = new Handler[Handlers.Length + 1];
				Array.Copy(Handlers, handlers, Handlers.Length);
				handlers[Handlers.Length] = handler;
				Handlers = handlers;
			}
		}

		public virtual void RemoveHandler(Handler handler)
		{
			if (handler == null)
				return;
			lock (HandlersLock)
			{
				// Only the first match is removed. Example: removing B from [A,B,C] finds index 1,
				// copies A, then copies the one element after it, which gives [A,C].
				int index = Array.IndexOf(Handlers, handler);
				if (index < 0)
					return;
				Handler[] handlers = new Handler[Handlers.Length - 1];
				Array.Copy(Handlers, 0, handlers, 0, index);
				Array.Copy(Handlers, index + 1, handlers, index, Handlers.Length - index - 1);
				Handlers = handlers;
			}
		}

		public virtual Handler[] GetHandlers()
		{
			// A copy, so that a caller cannot change the live array.
			return (Handler[]) Handlers.Clone();
		}

		public virtual void SetUseParentHandlers(bool useParentHandlers)
		{
			UseParentHandlers = useParentHandlers;
		}

		public virtual bool GetUseParentHandlers()
		{
			return UseParentHandlers;
		}

		/// <summary>
		/// True when a record of this level would pass this logger's level (or its nearest
		/// ancestor's). Nothing passes OFF.
		/// </summary>
		public virtual bool IsLoggable(Level level)
		{
			Level effective = GetEffectiveLevel();
			// The second test shuts out even a record whose own level is OFF. Example: with an
			// effective level of INFO (800), FINE (500) fails and WARNING (900) passes.
			return level.IntValue() >= effective.IntValue() && effective.IntValue() != Level.OFF.IntValue();
		}

		private Level GetEffectiveLevel()
		{
			for (Logger logger = this; logger != null; logger = logger.Parent)
			{
				Level level = logger.TheLevel;
				if (level != null)
					return level;
			}
			// Reached only when no logger up to the root has a level. GetLogManager sets the
			// root's level, but SetLevel(null) on the root can clear it.
			return Level.INFO;
		}

		public virtual void Log(LogRecord record)
		{
			// Checked again because a record can be passed straight to this method.
			if (!IsLoggable(record.GetLevel()))
				return;
			// A logger name that is already set is kept.
			if (record.GetLoggerName() == null)
				record.SetLoggerName(Name);
			for (Logger logger = this; logger != null; logger = logger.Parent)
			{
				// Each handler still applies its own level inside Publish.
				foreach (Handler handler in logger.Handlers)
					handler.Publish(record);
				// The handlers of the logger with the flag off still get the record; only its
				// ancestors' handlers do not.
				if (!logger.UseParentHandlers)
					break;
			}
		}

		public virtual void Log(Level level, string msg)
		{
			if (!IsLoggable(level))
				return;
			Log(new LogRecord(level, msg));
		}

		public virtual void Log(Level level, string msg, object param1)
		{
			if (!IsLoggable(level))
				return;
			LogRecord record = new LogRecord(level, msg);
			record.SetParameters(new object[] { param1 });
			Log(record);
		}

		public virtual void Log(Level level, string msg, params object[] parameters)
		{
			if (!IsLoggable(level))
				return;
			LogRecord record = new LogRecord(level, msg);
			// Null or empty parameters leave the message unformatted.
			record.SetParameters(parameters);
			Log(record);
		}

		public virtual void Log(Level level, string msg, Exception thrown)
		{
			if (!IsLoggable(level))
				return;
			LogRecord record = new LogRecord(level, msg);
			record.SetThrown(thrown);
			Log(record);
		}

		public virtual void Logp(Level level, string sourceClass, string sourceMethod, string msg)
		{
			if (!IsLoggable(level))
				return;
			// The source names are set even when they are null, so the record never walks the
			// stack to find its caller.
			Log(SourceRecord(level, sourceClass, sourceMethod, msg));
		}

		public virtual void Logp(Level level, string sourceClass, string sourceMethod, string msg, object param1)
		{
			// The params overload does the level check.
			Logp(level, sourceClass, sourceMethod, msg, new object[] { param1 });
		}

		public virtual void Logp(Level level, string sourceClass, string sourceMethod, string msg, params object[] parameters)
		{
			if (!IsLoggable(level))
				return;
			LogRecord record = SourceRecord(level, sourceClass, sourceMethod, msg);
			record.SetParameters(parameters);
			Log(record);
		}

		public virtual void Logp(Level level, string sourceClass, string sourceMethod, string msg, Exception thrown)
		{
			if (!IsLoggable(level))
				return;
			LogRecord record = SourceRecord(level, sourceClass, sourceMethod, msg);
			record.SetThrown(thrown);
			Log(record);
		}

		private static LogRecord SourceRecord(Level level, string sourceClass, string sourceMethod, string msg)
		{
			LogRecord record = new LogRecord(level, msg);
			record.SetSourceClassName(sourceClass);
			record.SetSourceMethodName(sourceMethod);
			return record;
		}

		public virtual void Entering(string sourceClass, string sourceMethod)
		{
			Logp(Level.FINER, sourceClass, sourceMethod, "ENTRY");
		}

		public virtual void Entering(string sourceClass, string sourceMethod, object param1)
		{
			Logp(Level.FINER, sourceClass, sourceMethod, "ENTRY {0}", param1);
		}

		public virtual void Entering(string sourceClass, string sourceMethod, object[] parameters)
		{
			if (!IsLoggable(Level.FINER))
				return;
			string msg = "ENTRY";
			// Example: two parameters give "ENTRY {0} {1}"; null or none give "ENTRY".
			for (int i = 0; parameters != null && i < parameters.Length; i++)
				msg += " {" + i + "}";
			Logp(Level.FINER, sourceClass, sourceMethod, msg, parameters);
		}

		public virtual void Exiting(string sourceClass, string sourceMethod)
		{
			Logp(Level.FINER, sourceClass, sourceMethod, "RETURN");
		}

		public virtual void Exiting(string sourceClass, string sourceMethod, object result)
		{
			Logp(Level.FINER, sourceClass, sourceMethod, "RETURN {0}", result);
		}

		public virtual void Throwing(string sourceClass, string sourceMethod, Exception thrown)
		{
			// The exception goes in as the record's thrown exception, not as a parameter.
			Logp(Level.FINER, sourceClass, sourceMethod, "THROW", thrown);
		}

		/// <summary>
		/// The level-named methods pass no parameters, so any "{0}" in msg is printed as written.
		/// </summary>
		public virtual void Severe(string msg)
		{
			Log(Level.SEVERE, msg);
		}

		public virtual void Warning(string msg)
		{
			Log(Level.WARNING, msg);
		}

		public virtual void Info(string msg)
		{
			Log(Level.INFO, msg);
		}

		public virtual void Config(string msg)
		{
			Log(Level.CONFIG, msg);
		}

		public virtual void Fine(string msg)
		{
			Log(Level.FINE, msg);
		}

		public virtual void Finer(string msg)
		{
			Log(Level.FINER, msg);
		}

		public virtual void Finest(string msg)
		{
			Log(Level.FINEST, msg);
		}
	}
}
