/*
 * Writes log records to a named logger from Logger.GetLogger, at a level chosen during
 * configuration. Configure walks the child elements of an XML configuration node. logClass must
 * come first and creates the logger; after that, logLevel sets the level each record is written
 * at, and logHandler attaches a handler with an optional formatter. The second Configure overload
 * sets the logger and level directly from strings. Log throws if the logger or level is still
 * null, writes the record's message text, and, when requested, flushes the logger's handlers.
 */
namespace BrileRix.AgentNS.Log
{
	using System;
	using Action = BrileRix.AgentNS.Action;
	using System.Xml;
	using BrileRix.AgentNS.BackplaneNS.Intrinsics;
	using LogRecord = BrileRix.AgentNS.BackplaneNS.Intrinsics.LogRecord;
	using BrileRix.AgentNS.Transform;
	using BrileRix.DOM;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Logging;
	using BrileRix.Modman;
	using BrileRix.Util.Text;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.Xmlaccess.Utils;
	using BrileRix.Xmlaccess.Xml;

	/// <summary> A LogHandler that uses the Java logging facility.
	/// </summary>
	public class JavaLogHandler: LogHandler, AgentConfigurable
	{
		private const String HANDLER_TAG = "logHandler";
		private const String HANDLER_DESC = "logging handler class";
		private const String KLASS_TAG = "logClass";
		private const String KLASS_DESC = "logging class";
		private const String LEVEL_TAG = "logLevel";
		private const String LEVEL_DESC = "logging level";
		private const String MGMT_NAMESPACE = "http://namespace.brilerix.com/amf";

		/// <summary> The maximum level for the logger.
		/// </summary>
		private Level Level = null;

		/// <summary> The Java logger.
		/// </summary>
		private Logger Logger = null;

		/// <summary>
		/// Set to true only by a true "flush" attribute on logClass; nothing here resets it to
		/// false.
		/// </summary>
		private bool Flush = false;

		public JavaLogHandler()
			: base()
		{
			/* empty */
		}

		public override String GetHandlerName()
		{
			return ("programLog");
		}


		public override void Log(Context ctx, Action action, LogRecord rec)
		{
			bool loggable = false;
			if (Logger == null || Level == null)
				throw new InvalidOperationException("JavaLogHandler has not been properly configured");

			loggable = Logger.IsLoggable(Level);

			// The record text is the single argument to a "{0}" pattern, with the logger's own
			// name as the source class and "log" as the source method.
			Logger.Logp(Level, Logger.GetName(), "log", "{0}", rec.GetMessageString());

			if (Flush)
				foreach (Handler handler in Logger.GetHandlers())
					handler.Flush();
		}


		public virtual void Configure(AgentConfig conf, XmlNode root)
		{
			base.BaseConfigure(conf, root);

			// Non-element children such as text and comments are skipped; elements outside
			// MGMT_NAMESPACE only produce a warning and the loop continues.
			for (XmlNode child = root.FirstChild; child != null; child = child.NextSibling)
			{
				if (NodeSupport.GetNodeType(child) != NodeSupport.ELEMENT_NODE)
				{
					continue;
				}
				else
				{
					XmlElement el = (XmlElement)child;

					if (!MGMT_NAMESPACE.Equals(NodeSupport.GetNamespaceURI(child)))
					{
						conf.ReportError(AgentConfig_Constants.WARNING, child, null, "Unrecognized child element for {0}", root.Name);
					}
					else
					{
						String tag = child.LocalName;

						if (tag.Equals(JavaLogHandler.KLASS_TAG))
						{
							SetLogger(conf, el);
							// If SetLogger could not read the class text, Logger keeps its old
							// value (null on first use) and the remaining children are not
							// processed.
							if (Logger == null)
							{
								return;
							}
						}
						else if (tag.Equals(JavaLogHandler.LEVEL_TAG))
						{
							// logLevel and logHandler need a logger, so one that appears before
							// logClass reports an ordering error and ends configuration. For
							// example, children logLevel then logClass give an error at logLevel,
							// and logClass is never read.
							if (Logger == null)
							{
								OrderError(conf, child, JavaLogHandler.KLASS_TAG, JavaLogHandler.LEVEL_TAG);
								return;
							}
							SetLevel(conf, el);
						}
						else if (tag.Equals(JavaLogHandler.HANDLER_TAG))
						{
							if (Logger == null)
							{
								OrderError(conf, child, JavaLogHandler.KLASS_TAG, JavaLogHandler.HANDLER_TAG);
								return;
							}
							SetHandler(conf, el);
						}
					}
				}
			}
		}


		public virtual void Configure(AgentConfig conf, String klass, String level)
		{
			// GetLevel gets a null node, so an invalid level string is reported with no element
			// attached and Level is left null, which makes Log throw.
			Logger = Logger.GetLogger(klass);
			Level = GetLevel(conf, null, level);
		}

		private void OrderError(AgentConfig conf, XmlNode child, String first, String second)
		{
			conf.ReportError(AgentConfig_Constants.ERROR, child, null, "a definition for {0} must precede the definition for {1}", first, second);
		}

		private void SetLogger(AgentConfig conf, XmlElement el)
		{
			String klass = conf.GetRequiredText(el, KLASS_DESC);
			if (klass == null)
				return;
			klass = klass.Trim();

			Logger = Logger.GetLogger(klass);

			JBoolean clearHandlers = DOM.GetBooleanAttr(el, null, "clearHandlers");
			// clearHandlers="true" removes every handler on the logger and stops records reaching
			// parent handlers, so only handlers added later through logHandler receive them.
			if (clearHandlers != null && clearHandlers.BooleanValue())
			{
				Handler[] hh = Logger.GetHandlers();
				if (hh != null)
				{
					for (int i = 0; i < hh.Length; i++)
						Logger.RemoveHandler(hh[i]);
				}
				Logger.SetUseParentHandlers(false);
			}

			JBoolean flush = DOM.GetBooleanAttr(el, null, "flush");
			if (flush != null && flush.BooleanValue())
				Flush = true;

			// maxLevel sets the threshold on the logger itself; it is separate from the Level
			// field, which is the level each record is written at.
			String maxLevel = DOM.GetAttr(el, null, "maxLevel");
			if (maxLevel != null)
			{
				Level lev = GetLevel(conf, el, maxLevel);
				if (lev != null)
					Logger.SetLevel(lev);
			}
		}


		private void SetLevel(AgentConfig conf, XmlElement el)
		{
			String level = conf.GetRequiredText(el, JavaLogHandler.LEVEL_DESC);
			if (level == null)
				return;
			level = level.Trim();

			Level = GetLevel(conf, el, level);
		}

		private Level GetLevel(AgentConfig conf, XmlNode levelNode, String level)
		{
			Level p = null;
			try
			{
				p = Level.Parse(level);
			}
			catch (ArgumentException ae)
			{
				conf.ReportError(AgentConfig_Constants.ERROR, levelNode, null, "Invalid logger level \"{0}\": root cause \"{1}\"", level, ae);
			}
			return p;
		}

		private void SetHandler(AgentConfig conf, XmlElement el)
		{
			String klass = conf.GetRequiredAttr(el, null, "name", HANDLER_DESC);

			String formatterClass = DOM.GetAttr(el, null, "formatter");
			if (klass == null)
				return;

			Backplane bp = GetConfig().GetBackplane();

			Handler handler = null;

			Formatter formatter = null;

			try
			{
				// The handler class name is resolved through LogFacility.GetLoggerClass and
				// instantiated; any failure other than a thread abort is reported and no handler
				// is added.
				handler = (Handler)JClassLoader.NewInstance(LogFacility.GetLoggerClass(klass));
			}
			catch (System.Threading.ThreadAbortException)
			{
				throw;
			}
			catch (Exception e)
			{
				conf.ReportError(AgentConfig_Constants.ERROR, el, e, "Failed to instantiate a logging handler object for class {0}", klass);
				return;
			}

			try
			{
				if (formatterClass != null)
					formatter = (Formatter)JClassLoader.NewInstance(LogFacility.GetLoggerClass(formatterClass));
				if (formatter != null)
					handler.SetFormatter(formatter);
			}
			catch (System.Threading.ThreadAbortException)
			{
				throw;
			}
			catch (Exception e)
			{
				// A formatter failure also abandons the handler, so a handler is added only when
				// both objects were created.
				conf.ReportError(AgentConfig_Constants.ERROR, el, e, "Failed to instantiate a logging formatter object for class {0}", formatterClass);
				return;
			}

			Logger.AddHandler(handler);
		}
	}
}
