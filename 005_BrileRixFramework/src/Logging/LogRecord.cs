using System;
using System.Diagnostics;
using System.Threading;

namespace BrileRix.Logging
{
	/// <summary>
	/// One logging request as it passes from a logger to its handlers. When no source class or
	/// method was given, they are found from the stack: the first caller outside this namespace.
	/// </summary>
	public class LogRecord
	{
		private static long GlobalSequenceNumber = 0;

		private Level TheLevel;
		private string Message;
		private object[] Parameters;
		private Exception Thrown;
		private string LoggerName;
		private string SourceClassName;
		private string SourceMethodName;
		private bool NeedToInferCaller = true;
		private long Millis;
		private long SequenceNumber;
		private int ThreadID;

		public LogRecord(Level level, string msg)
		{
			if (level == null)
				throw new ArgumentNullException("level");
			TheLevel = level;
			Message = msg;
			Millis = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
			SequenceNumber = Interlocked.Increment(ref GlobalSequenceNumber) - 1;
			ThreadID = Thread.CurrentThread.ManagedThreadId;
		}

		public virtual Level GetLevel()
		{
			return TheLevel;
		}

		public virtual void SetLevel(Level level)
		{
			if (level == null)
				throw new ArgumentNullException("level");
			TheLevel = level;
		}

		public virtual string GetMessage()
		{
			return Message;
		}

		public virtual void SetMessage(string message)
		{
			Message = message;
		}

		public virtual object[] GetParameters()
		{
			return Parameters;
		}

		public virtual void SetParameters(object[] parameters)
		{
			Parameters = parameters;
		}

		public virtual Exception GetThrown()
		{
			return Thrown;
		}

		public virtual void SetThrown(Exception thrown)
		{
			Thrown = thrown;
		}

		public virtual string GetLoggerName()
		{
			return LoggerName;
		}

		public virtual void SetLoggerName(string name)
		{
			LoggerName = name;
		}

		public virtual long GetMillis()
		{
			return Millis;
		}

		public virtual void SetMillis(long millis)
		{
			Millis = millis;
		}

		public virtual long GetSequenceNumber()
		{
			return SequenceNumber;
		}

		public virtual int GetThreadID()
		{
			return ThreadID;
		}

		public virtual string GetSourceClassName()
		{
			if (NeedToInferCaller)
				InferCaller();
			return SourceClassName;
		}

		public virtual void SetSourceClassName(string name)
		{
			SourceClassName = name;
			NeedToInferCaller = false;
		}

		public virtual string GetSourceMethodName()
		{
			if (NeedToInferCaller)
				InferCaller();
			return SourceMethodName;
		}

		public virtual void SetSourceMethodName(string name)
		{
			SourceMethodName = name;
			NeedToInferCaller = false;
		}

		/// <summary>
		/// Walks the stack to the logger's frames and takes the first frame after them that is
		/// outside this namespace. A record published outside a logger call keeps no source.
		/// </summary>
		private void InferCaller()
		{
			NeedToInferCaller = false;
			StackFrame[] frames = new StackTrace().GetFrames();
			if (frames == null)
				return;
			bool inLogger = false;
			foreach (StackFrame frame in frames)
			{
				Type type = frame.GetMethod() == null ? null : frame.GetMethod().DeclaringType;
				if (type == null)
					continue;
				if (typeof(Logger).IsAssignableFrom(type))
				{
					inLogger = true;
				}
				else if (inLogger && type.Namespace != typeof(Logger).Namespace)
				{
					SourceClassName = type.FullName;
					SourceMethodName = frame.GetMethod().Name;
					return;
				}
			}
		}
	}
}
