/*
 * Reads a message log on a dedicated thread and passes each request and response entry to the
 * MTSExchangeProcessingManager for matching, keeping a bookmark file so a later start can resume.
 * Calls follow a set order: Config stores the reader configuration and bookmark file,
 * PrepareToBeStarted creates, starts and positions the reader, Start launches the thread that
 * executes Run, and Stop ends the loop and then the reader. SetCurrentLogBookmark advances the
 * in-memory bookmark and rewrites the file. Updates take two steps: PrepareToBeUpdated holds a
 * pending Configuration and Update applies it. The nested Configuration parses the log reader XML
 * element with defaults and can write it back out.
 */
namespace BrileRix.MTS
{
	using JavaThread = System.Threading.Thread;
	using JavaInterruptedException = System.Threading.ThreadInterruptedException;

	using Logger = BrileRix.Logging.Logger;
	using Level = BrileRix.Logging.Level;

	using NoProxyMessageListener = BrileRix.Wsutility.Messaging.Service.NoProxyMessageListener;
	using MessageService = BrileRix.Wsutility.Messaging.Service.MessageService;

	using JFile = BrileRix.Framework.IO.JFile;
	using JFileReader = BrileRix.Framework.IO.JFileReader;
	using JFileWriter = BrileRix.Framework.IO.JFileWriter;
	using JBufferedReader = BrileRix.Framework.IO.JBufferedReader;

	using IJIterator = BrileRix.Framework.Util.IJIterator;
	using IJMap = BrileRix.Framework.Util.IJMap;
	using IJMap_Entry = BrileRix.Framework.Util.IJMap_Entry;
	using JHashMap = BrileRix.Framework.Util.JHashMap;

	using MessageLogReader = BrileRix.MsgLog.MessageLogReader;
	using MessageLogReaderConfig = BrileRix.MsgLog.MessageLogReaderConfig;
	using MessageLogReaderFactory = BrileRix.MsgLog.MessageLogReaderFactory;
	using MessageLogConfigBase = BrileRix.MsgLog.MessageLogConfigBase;
	using MessageLogEntry = BrileRix.MsgLog.MessageLogEntry;

	using JInteger = BrileRix.Framework.Lang.JInteger;
	using IRunnable = BrileRix.Framework.Lang.IRunnable;
	using JSystem = BrileRix.Framework.Lang.JSystem;
	using ThreadSupport = BrileRix.Framework.Lang.ThreadSupport;
	using ThrowableSupport = BrileRix.Framework.Lang.ThrowableSupport;
	using StringBuilder = System.Text.StringBuilder;

	using XMLCreator = BrileRix.Xmlaccess.Xml.XMLCreator;
	using Digester = BrileRix.Xmlaccess.Digester.Digester;
	using SOAPCreator = BrileRix.Xmlaccess.Soap.SOAPCreator;
	using ErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
	using XmlDOM = BrileRix.Xmlaccess.Xml.DOM;

	using TextManager = BrileRix.Util.Text.TextManager;


	using XmlNode = System.Xml.XmlNode;
	using XmlElement = System.Xml.XmlElement;

	using FileNotFoundException = System.IO.FileNotFoundException;
	using IOException = System.IO.IOException;

	using StringSupport = BrileRix.Framework.Lang.StringSupport;

	/// <summary>   This responds to a message log being written to with new entries. It reads
	/// the log, looking for requests and their corresponding responses, and
	/// hands them to the MTSExchangeProcessingManager to match the
	/// request/response.
	/// 
	/// This runs as a thread until asked to stop.
	/// </summary>

	public class MessageLogListener : NoProxyMessageListener, IRunnable
	{
		#region constants

		private const string CLASS_LOCAL = "MessageLogListener";
		/// <summary>
		/// Line separator used both as the bookmark file's line ending and between property lines
		/// in FormatConfig.
		/// </summary>
		private static readonly string NL = JSystem.GetProperty("line.separator");
		private static readonly string CLASS_NAME = "com.brilerix.agent.mts" + "." + CLASS_LOCAL;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		#endregion


		#region instance variables

		private MessageService MsgSvc;
		private JFile BookmarkDir;
		private JFile BookmarkFile;
		private MessageLogReader Rdr;
		private JavaThread LogReaderThread;
		/// <summary>
		/// Written by Start and Stop on the calling thread and read on every pass of the Run loop
		/// on the reader thread; volatile lets the reader thread see the change without taking the
		/// lock.
		/// </summary>
		private volatile bool StopNow;
		/// <summary>
		/// Set only by the reader thread for each entry read; Stop returns it after that thread has
		/// ended, and it is null if no entry was read.
		/// </summary>
		private string LastEntryRead;
		/// <summary>
		/// Id of the furthest entry recorded so far; changed only inside lock(this), the same
		/// monitor WriteLogBookmark uses.
		/// </summary>
		private string CurrentLogBookmark;
		private Configuration RdrCfg;
		/// <summary>
		/// Pending configuration held between PrepareToBeUpdated and Update or ForgetAboutUpdating;
		/// null at all other times.
		/// </summary>
		private Configuration UpdateWithRdrCfg;
		#endregion

		#region attribute get methods

		/// <summary>   Gets the log reader configuration.
		/// 
		/// </summary>
		/// <returns> configuration
		/// </returns>

		public virtual Configuration GetLogReaderConfiguration()
		{
			return RdrCfg;
		}

		/// <summary>   Gets the last entry read.
		/// 
		/// </summary>
		/// <returns> the last entry read
		/// </returns>

		public virtual string GetLastEntryRead()
		{
			return LastEntryRead;
		}

		/// <summary>   Gets the current log bookmark.
		/// 
		/// </summary>
		/// <returns> the current log bookmark
		/// </returns>

		public virtual string GetCurrentLogBookmark()
		{
			return CurrentLogBookmark;
		}
		#endregion


		#region instance attribute set methods

		/// <summary>  Sets the current log bookmark. </summary>
		/// <param name="msgEntryId">        the message entry id
		/// </param>

		internal virtual void SetCurrentLogBookmark(string msgEntryId)
		{
			// The comparison and the assignment share one lock, so two concurrent callers cannot
			// both pass the check and leave an older id as the final value. Rdr is used only once
			// a bookmark exists, which requires PrepareToBeStarted to have created the reader.
			lock (this)
			{
				// Exchanges end out of order; the bookmark only moves forward, so a restart at it
				// replays nothing twice.
				if (CurrentLogBookmark != null && Rdr.CompareIds(msgEntryId, CurrentLogBookmark) <= 0)
				{
					return;
				}
				CurrentLogBookmark = msgEntryId;
			}
			// The file is written outside the first lock; WriteLogBookmark writes whatever
			// CurrentLogBookmark holds at that moment, so a newer id set in between is the one
			// saved. On an IOException the in-memory bookmark still moves, but the file keeps its
			// previous contents.
			try
			{
				WriteLogBookmark();//takes a monitor on itself
			}
			catch (IOException)
			{
			}
		}
		#endregion

		#region constructor

		/// <summary>   Instantiates a new message log listener.
		/// </summary>

		public MessageLogListener()
		{
			{
				MsgSvc = null;
				BookmarkDir = null;
				BookmarkFile = null;
				Rdr = null;
				LogReaderThread = null;
				CurrentLogBookmark = null;
				RdrCfg = null;
				UpdateWithRdrCfg = null;

				// True until Start clears it, so a Run loop started without Start exits at once.
				StopNow = true;
				LastEntryRead = null;
			}
		}
		#endregion

		#region instance methods

		// design-time configuration
		public virtual void Config(Digester newConf, JFile bookmarkDirectory, Configuration readerCfg)
		{
			string errMsg = null;
			RdrCfg = readerCfg;
			BookmarkDir = bookmarkDirectory;
			// The result of Mkdirs is not checked here; the directory and writability test on the
			// next line catches a failed creation.
			if (!BookmarkDir.Exists())
			{
				BookmarkDir.Mkdirs();
			}
			// A missing or unwritable directory is logged and reported to the digester, but
			// configuration carries on and BookmarkFile is still built, so later bookmark writes
			// fail with an IOException that SetCurrentLogBookmark ignores.
			if (!BookmarkDir.IsDirectory() || !BookmarkDir.CanWrite())
			{
				errMsg = Errors.GetText(/*LOC*/"bookmark-dir-not-writable", BookmarkDir);
				Logger.Severe(errMsg);
				newConf.ReportError(ErrorList.ERROR, null, null, errMsg, null);
			}
			// One bookmark file per log name inside the bookmark directory, so listeners with the
			// same log name and directory share a file.
			BookmarkFile = new JFile(BookmarkDir, RdrCfg.GetLogName());
			// A start that is not at the bookmark begins with no bookmark: the file may name an
			// entry of an earlier log of the same name, and only ids above it would be kept.
			CurrentLogBookmark = StringSupport.EqualsIgnoreCase(/*LOC*/"bookmark", RdrCfg.GetStartPosition()) ? ReadLogBookmark() : null;
		}

		// deployment-time configuration
		public virtual void PrepareToBeStarted()
		{
			lock (this)
			{
				Logger.Config(Errors.GetText(/*LOC*/"log-reader-prepare-start", RdrCfg.GetLogName()));
				MessageLogReaderConfig logReaderCfg = new MessageLogReaderConfig(RdrCfg.GetLogName(), RdrCfg.GetLogLocation(), RdrCfg.GetExtProps());
				logReaderCfg.SetImplClass(RdrCfg.GetLogReaderImplClass());
				// The factory builds the reader from the log name, location, extension properties
				// and implementation class.
				Rdr = MessageLogReaderFactory.Create(logReaderCfg);
				Logger.Config(Errors.GetText(/*LOC*/"msg-log-reader-class", Rdr.GetType().FullName));
				Rdr.Start();//in case it waits for password input

				// Positioning rules, compared case-insensitively. "bookmark" uses the bookmark
				// loaded by Config, or the first entry if there is none. "beginning" rereads the
				// whole log, and "present" skips existing entries. Any other value is used as an
				// entry id if the reader accepts its form; otherwise an
				// IllegalLogPositionException is thrown, after the reader has already been
				// started.
				string readFrom = RdrCfg.GetStartPosition();
				if (StringSupport.EqualsIgnoreCase(/*LOC*/"bookmark", readFrom))
				{
					if (CurrentLogBookmark != null)
					{
						Rdr.Position(CurrentLogBookmark);
						Logger.Config(Errors.GetText(/*LOC*/"reader-pos-at-bookmark", readFrom));
					}
					else
					{
						Rdr.PositionBeforeFirstEntry();
						Logger.Config(Errors.GetText(/*LOC*/"reader-pos-at-start-no-bookmark"));
					}
				}
				else if (StringSupport.EqualsIgnoreCase("beginning", readFrom))
				{
					Rdr.PositionBeforeFirstEntry();
					Logger.Config(Errors.GetText(/*LOC*/"reader-pos-at-start"));
				}
				else if (StringSupport.EqualsIgnoreCase("present", readFrom))
				{
					Rdr.PositionAfterLastEntry();
					Logger.Config(Errors.GetText(/*LOC*/"reader-pos-at-end"));
				}
				else if (Rdr.IsWellFormedId(readFrom))
				{
					Rdr.Position(readFrom);
					Logger.Config(Errors.GetText(/*LOC*/"reader-pos-at-id", readFrom));
				}
				else
				{
					string msg = Errors.GetText(/*LOC*/"bad-log-position", readFrom);
					throw new IllegalLogPositionException(msg);
				}
			}
		}

		/// <summary>   Start the log reader, as a separate thread.
		/// </summary>

		public virtual void Start()
		{
			StopNow = false;//dont leave it true after shutting down
			// The thread name includes the log name; Run executes on this thread.
			LogReaderThread = ThreadSupport.newRunnableThread(this, "Message Log Reader - Log: " + BrileRix.Framework.Support.ToString(RdrCfg.GetLogName()));
			Logger.Config(Errors.GetText(/*LOC*/"log-reader-starting", RdrCfg.GetLogName()));
			LogReaderThread.Start();
		}

		/// <summary>
		/// Ends a reader that PrepareToBeStarted created but that never got a thread; Rdr is null
		/// if PrepareToBeStarted never ran. A failure to end it is logged, not thrown.
		/// </summary>
		public virtual void ForgetAboutStarting()
		{
			Logger.Config(Errors.GetText(/*LOC*/"log-reader-not-starting", RdrCfg.GetLogName()));
			if (Rdr != null)
			{
				try
				{
					Rdr.End();
				}
				catch (IOException ex)
				{
					Logger.Warning(Errors.GetText(/*LOC*/"io-exception-closing-reader", ex));
				}
			}
		}

		/// <summary>   Prepare to stop the log reader.  </summary>

		public virtual void PrepareToBeStopped()
		{
			Logger.Config(Errors.GetText(/*LOC*/"log-reader-prepare-stop", RdrCfg.GetLogName()));
		}

		/// <summary>   Stop the log reader thread.
		/// 
		/// </summary>
		/// <returns> the last entry read
		/// </returns>

		internal virtual string Stop()
		{
			lock (this)
			{
				if (LogReaderThread != null)
				{
					Logger.Config(Errors.GetText(/*LOC*/"log-reader-stopping", RdrCfg.GetLogName()));
					// The flag is set before the interrupt, so a reader woken from a blocking wait
					// sees StopNow when the loop next tests it.
					StopNow = true;
					LogReaderThread.Interrupt();
					// Polls every 50 ms until the reader thread exits; an interrupt aimed at the
					// stopping thread is ignored so the wait continues.
					while (LogReaderThread.IsAlive)
					{
						try
						{
							JavaThread.Sleep(50);
						}
						catch (JavaInterruptedException)
						{
							// do nothing
						}
					}

					Logger.Config(Errors.GetText(/*LOC*/"log-reader-stopped", RdrCfg.GetLogName(), LastEntryRead));
				}
				// The reader is ended even if no thread was ever started. LogReaderThread is not
				// cleared, so IsRunning depends on IsAlive.
				if (Rdr != null)
				{
					try
					{
						Rdr.End();
					}
					catch (IOException ex)
					{
						Logger.Warning(Errors.GetText(/*LOC*/"io-exception-closing-reader", ex));
					}
				}

				return LastEntryRead;
			}
		}

		/// <summary>   Forget about stopping.
		/// 
		/// </summary>

		public virtual void ForgetAboutStopping()
		{
			Logger.Config(Errors.GetText(/*LOC*/"log-reader-not-stopping", RdrCfg.GetLogName()));
		}

		/// <summary>   Inits the given the MessageService object.  </summary>
		/// <param name="service">        the message service
		/// 
		/// </param>
		/// <seealso cref="NoProxyMessageListener.Init">
		/// </seealso>

		public virtual void Init(MessageService service)
		{
			MsgSvc = service;
		}

		/// <summary>
		/// Disposing a listener is the same as stopping it.
		/// </summary>
		public virtual void Dispose()
		{
			Stop();
		}

		public virtual string GetName()
		{
			// Produces the constant "mts()", which Run uses when it reports an unexpected
			// exception.
			StringBuilder nameSb = new StringBuilder("mts(");
			nameSb.Append(")");
			return nameSb.ToString();
		}

		/// <summary>   Reads the bookmark file for a possible
		/// starting location of log entries.
		/// 
		/// </summary>
		/// <returns>  the log bookmark
		/// </returns>

		private string ReadLogBookmark()
		{
			// A missing file means no bookmark, and PrepareToBeStarted then positions the reader
			// before the first entry.
			JFileReader jfileReader = null;
			try
			{
				jfileReader = new JFileReader(BookmarkFile);
			}
			catch (FileNotFoundException)
			{
				return null;
			}

			string logEntryBookmark = null;
			JBufferedReader reader = new JBufferedReader(jfileReader);
			try
			{
				// Only the first line is read, matching the one-line format that WriteLogBookmark
				// writes; a read error also yields no bookmark.
				logEntryBookmark = reader.ReadLine();
			}
			catch (IOException)
			{
				logEntryBookmark = null;
			}
			try
			{
				reader.Close();
			}
			catch (IOException)
			{
			}
			return logEntryBookmark;
		}

		/// <summary>   Write the current value of the bookmark to the bookmark file.
		/// 
		/// </summary>
		/// <exception cref="IOException"> </exception>

		internal virtual void WriteLogBookmark()
		{
			// The lock keeps two bookmark writes from overlapping. The file is overwritten each
			// time, so it holds one line: the bookmark followed by a newline.
			lock (this)
			{
				JFileWriter writer = new JFileWriter(BookmarkFile);
				writer.Write(CurrentLogBookmark);
				writer.Write(NL);
				writer.Close();
			}
		}

		public virtual bool IsRunning()
		{
			// False before Start and again once Run has returned, whether it stopped normally or
			// after an exception.
			return LogReaderThread != null && LogReaderThread.IsAlive;
		}

		public virtual void Run()
		{

			Logger.Config(Errors.GetText(/*LOC*/"log-reader-started", RdrCfg.GetLogName(), RdrCfg.GetStartPosition()));
			try
			{
				MTSExchangeProcessingManager mtsMgr = MTSExchangeProcessingManager.GetMtsManager();
				// Counts up only when an entry arrives and is logged at FINEST before each read,
				// so it numbers the entry being waited for; after two entries, the next read is
				// logged as 3.
				long readSequence = 1;

				while (!StopNow)
				{
					// Levels are checked again on each pass, so a level change takes effect
					// without a restart.
					bool isLogFine = Logger.IsLoggable(Level.FINE);
					bool isLogFinest = Logger.IsLoggable(Level.FINEST);

					if (isLogFinest)
					{
						Logger.Finest(Errors.GetText(/*LOC*/"read-entry-seq", "" + readSequence));
					}
					// The wait period is read on every pass, so an updated value applies to the
					// next read; a null result loops back to the StopNow test.
					MessageLogEntry ent = Rdr.ReadNextEntry(RdrCfg.GetWaitPeriod());
					if (ent != null)
					{
						readSequence++;
						// Recorded for every entry, including entries that are neither requests
						// nor responses, which are otherwise ignored.
						LastEntryRead = ent.GetId();
						Logger.Config(Errors.GetText(/*LOC*/"entry-read"));
						if (isLogFinest)
						{
							LogMsgLogEntry(ent);
						}
						if (ent.IsRequest())
						{
							// The manager returns one of three result codes; any other value falls
							// through the switch without logging.
							int workType = mtsMgr.AddMsgLogRequest(MsgSvc, this, ent);
							switch (workType)
							{
								case MTSExchangeProcessingManager.EXCH_ADDED:
									LogMsgprocNeeded(true, ent);
									break;
								case MTSExchangeProcessingManager.EXCH_NOT_ADDED:
									LogMsgprocNeeded(false, ent);
									break;
								case MTSExchangeProcessingManager.EXCH_INTERRUPTED:
									LogQueueAddInterrupted(ent);
									break;
							}
						}
						else if (ent.IsResponse())
						{
							// The match result is used only for FINE logging; the manager does the
							// matching itself.
							bool responseMatchFound = mtsMgr.AddMsgLogResponse(this, ent);
							if (isLogFine)
							{
								if (responseMatchFound)
								{
									Logger.Fine(Errors.GetText(/*LOC*/"msgproc-response-request-match-yes", ent.GetExchangeId()));
								}
								else
								{
									Logger.Fine(Errors.GetText(/*LOC*/"msgproc-response-request-match-no", ent.GetExchangeId()));
								}
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any exception ends the loop and therefore the thread. It is logged at SEVERE and
				// printed to the console; the reader is left for Stop to end.
				string logMsg = Errors.GetText(/*LOC*/"unexpected-log-reading-exception", GetName(), ex);
				Logger.Severe(logMsg);
				JSystem.Err.Println(logMsg);
				ThrowableSupport.printStackTraceToConsole(ex);
			}

		}

		public virtual bool UsesSameLogAs(MessageLogListener other)
		{
			// Two listeners read the same log when their configurations match on implementation
			// class, log name and location.
			return UsesSameLogAs(other.GetLogReaderConfiguration());
		}

		public virtual bool UsesSameLogAs(Configuration other)
		{
			return RdrCfg.UsesSameLogAs(other);
		}

		public virtual bool IsUpdatableWith(Configuration other)
		{
			// Both the configuration and the live reader must accept the change; Rdr must already
			// exist.
			return RdrCfg.IsUpdatableWith(other) && Rdr.IsUpdatableWith(other.GetExtProps());
		}

		public virtual void PrepareToBeUpdated(Configuration other)
		{
			Logger.Config(Errors.GetText(/*LOC*/"log-reader-prepare-stop", RdrCfg.GetLogName()));
			// Nothing is applied yet; the configuration is only held until Update or
			// ForgetAboutUpdating.
			UpdateWithRdrCfg = other;
		}

		public virtual void Update()
		{
			// Requires PrepareToBeUpdated first, since the pending configuration is read here.
			// Only the start position, wait period and extension properties change, and the reader
			// receives the new property map.
			RdrCfg.UpdateWith(UpdateWithRdrCfg);
			Rdr.UpdateWith(RdrCfg.GetExtProps());
			UpdateWithRdrCfg = null;
		}

		public virtual void ForgetAboutUpdating()
		{
			Logger.Config(Errors.GetText(/*LOC*/"log-reader-not-updating", RdrCfg.GetLogName()));
			UpdateWithRdrCfg = null;
		}

		/// <summary>   Output a log entry to the fine log at level finest.  </summary>
		/// <param name="ent">        a message log entry
		/// </param>

		private static void LogMsgLogEntry(MessageLogEntry ent)
		{
			// Dumps the type, each property and the raw data of one entry; called only when FINEST
			// is enabled.
			string eType = ent.getType();
			IJMap props = ent.GetProps();
			byte[] data = ent.GetData();

			Logger.Finest(Errors.GetText(/*LOC*/"double-line"));
			Logger.Finest(Errors.GetText(/*LOC*/"entry-type", eType));
			if (props == null || props.IsEmpty())
			{
				Logger.Finest(Errors.GetText(/*LOC*/"no-props"));
			}
			else
			{
				Logger.Finest(Errors.GetText(/*LOC*/"props"));
				IJIterator entryIter = props.EntrySet().Iterator();
				while (entryIter.HasNext())
				{
					IJMap_Entry entry = (IJMap_Entry) entryIter.Next();
					string key = (string) entry.GetKey();
					string val = (string) entry.GetValue();
					Logger.Finest(Errors.GetText(/*LOC*/"prop-value", key, val));
				}
			}
			if (data == null || data.Length == 0)
			{
				Logger.Finest(Errors.GetText(/*LOC*/"no-data"));
			}
			else
			{
				Logger.Finest(Errors.GetText(/*LOC*/"data-length", "" + data.Length));
				Logger.Finest(Errors.GetText(/*LOC*/"colons"));
				// The entry's bytes are turned into a string by StringSupport.CreateString and
				// logged whole between colon lines.
				Logger.Finest(StringSupport.CreateString(data));
				Logger.Finest(Errors.GetText(/*LOC*/"colons"));
			}
			Logger.Finest(Errors.GetText(/*LOC*/"new-line"));
		}

		private static void LogMsgprocNeeded(bool isNeeded, MessageLogEntry ent)
		{
			if (Logger.IsLoggable(Level.FINE))
			{
				string eventKey = isNeeded ?/*LOC*/"msgproc-needed-yes" :/*LOC*/"msgproc-needed-no";
				string exchange = ent.GetExchangeId();
				// The request URL comes from the entry property "ap:requestURL" and may be null.
				string uri = ent.GetProp("ap:requestURL");
				string logMsg = Errors.GetText(eventKey, exchange, uri);
				Logger.Fine(logMsg);
			}
		}

		private static void LogQueueAddInterrupted(MessageLogEntry ent)
		{
			if (Logger.IsLoggable(Level.WARNING))
			{
				// Logged at WARNING when the manager reports that adding the request was
				// interrupted.
				string eventKey = /*LOC*/"msgproc-queue-add-interrupted";
				string exchange = ent.GetExchangeId();
				string uri = ent.GetProp("ap:requestURL");
				string logMsg = Errors.GetText(eventKey, exchange, uri);
				Logger.Warning(logMsg);
			}
		}
		#endregion

		#region static classes

		/// <summary>   design-time configuration lifecycle:
		/// <pre>
		/// UNINITIALIZED - (CONFIGURED - STARTED - STOPPED - UNINITIALIZED)*
		/// </pre>
		/// 
		/// deployment-time configuration lifecycle:
		/// <pre>
		/// 
		/// STOPPED - STARTING - STARTED - STOPPING - STOPPED
		/// </pre>
		/// </summary>

		public class Configuration
		{
			/// <summary>
			/// The implementation class, name and location identify the log; the other fields can
			/// change through UpdateWith.
			/// </summary>
			private XmlElement LogReaderElem;
			private string LogReaderImplClass;
			private string LogName;
			private string LogLocation;
			private string StartPosition;
			private int WaitPeriod;
			private IJMap ExtProps;

			public Configuration(XmlElement logRdrElem, JFile webappStorageDir)
			{
				LogReaderElem = logRdrElem;
				// Defaults: no implementation class, log name "DefaultLog", location in a
				// "MessageLogs" folder under the web application storage directory, start position
				// "bookmark", and a 1000 ms wait.
				LogReaderImplClass = MTSModuleConfigurator.GetStrAttr(logRdrElem, MTSConstants_Constants.MTS_LOG_READER_IMPL_ATTR, null);
				LogName = MTSModuleConfigurator.GetStrAttr(logRdrElem, MTSConstants_Constants.MTS_LOG_NAME_ATTR, "DefaultLog");
				JFile logsSubDir = new JFile(webappStorageDir, "MessageLogs");
				LogLocation = MTSModuleConfigurator.GetStrAttr(logRdrElem, MTSConstants_Constants.MTS_LOG_LOC_ATTR, logsSubDir.ToString());
				StartPosition = MTSModuleConfigurator.GetStrAttr(logRdrElem, MTSConstants_Constants.MTS_LOG_BOOKMARK_ATTR, "bookmark");
				WaitPeriod = MTSModuleConfigurator.GetIntAttr(logRdrElem, MTSConstants_Constants.MTS_LOG_READER_WAIT_PERIOD_ATTR, 1000);
				// A negative wait falls back to the default, so -5 becomes 1000, while 0 is kept.
				if (WaitPeriod < 0)
				{
					WaitPeriod = 1000;
				}
				// ExtProps is never null after construction; UpdateWith clears and refills this
				// same map.
				ExtProps = new JHashMap();

				XmlElement extPropsElem = XmlDOM.GetChildElement(logRdrElem, "http://namespace.brilerix.com/amf", MTSConstants_Constants.EXT_PROPS_TAG);
				if (extPropsElem != null)
				{
					// Only property children in that namespace are read; a property without a name
					// is skipped, and its value may be null.
					XmlNode[] propElems = XmlDOM.GetChildren(extPropsElem, "http://namespace.brilerix.com/amf", MTSConstants_Constants.PROP_TAG);
					if (propElems != null && propElems.Length > 0)
					{
						for (int idx = 0; idx < propElems.Length; idx++)
						{
							XmlElement propElem = (XmlElement) propElems[idx];
							string propName = MTSModuleConfigurator.GetStrAttr(propElem, MTSConstants_Constants.NAME_ATTR, null);
							string propVal = MTSModuleConfigurator.GetStrAttr(propElem, MTSConstants_Constants.VALUE_ATTR, null);
							if (propName != null)
							{
								ExtProps.Put(propName, propVal);
							}
						}
					}
				}
			}

			public virtual XmlElement GetLogReaderElem()
			{
				return LogReaderElem;
			}

			public virtual string GetLogLocation()
			{
				return LogLocation;
			}

			public virtual string GetLogName()
			{
				return LogName;
			}

			public virtual string GetLogReaderImplClass()
			{
				return LogReaderImplClass;
			}

			public virtual string GetStartPosition()
			{
				return StartPosition;
			}

			public virtual int GetWaitPeriod()
			{
				return WaitPeriod;
			}

			public virtual IJMap GetExtProps()
			{
				return ExtProps;
			}

			public virtual void ToXml(SOAPCreator sc)
			{
				// Writes the element with the "ap" prefix; null strings become empty attributes,
				// and the extension properties child is written only when there is at least one
				// property.
				sc.BeginElement("ap" + ":" + MTSConstants_Constants.MTS_LOG_READER_TAG);
				sc.AddAttr(MTSConstants_Constants.MTS_LOG_READER_IMPL_ATTR, BlankIfNull(LogReaderImplClass));
				sc.AddAttr(MTSConstants_Constants.MTS_LOG_NAME_ATTR, BlankIfNull(LogName));
				sc.AddAttr(MTSConstants_Constants.MTS_LOG_LOC_ATTR, BlankIfNull(LogLocation));
				sc.AddAttr(MTSConstants_Constants.MTS_LOG_READER_WAIT_PERIOD_ATTR, JInteger.ToString(WaitPeriod));
				sc.AddAttr(MTSConstants_Constants.MTS_LOG_BOOKMARK_ATTR, BlankIfNull(StartPosition));
				if (ExtProps != null && ExtProps.Size() > 0)
				{
					sc.BeginElement("ap" + ":" + MTSConstants_Constants.EXT_PROPS_TAG);
					IJIterator keyJI = ExtProps.KeySet().Iterator();
					while (keyJI.HasNext())
					{
						string propName = (string) keyJI.Next();
						string propVal = (string) ExtProps.Get(propName);
						sc.BeginElement("ap" + ":" + MTSConstants_Constants.PROP_TAG);
						sc.AddAttr(MTSConstants_Constants.NAME_ATTR, propName);
						sc.AddAttr(MTSConstants_Constants.VALUE_ATTR, BlankIfNull(propVal));
						sc.EndElement();
					}
					sc.EndElement();
				}
				sc.EndElement();
			}

			private static string BlankIfNull(string s)
			{
				return s == null?"":s;
			}

			public virtual string FormatConfig(int idx)
			{
				StringBuilder propValsSb = new StringBuilder();
				// Each property goes on its own line indented by twelve spaces, with quoted values
				// and a bare null. For example, {a = x} gives a line break followed by twelve
				// spaces and then a = "x". idx is the number shown in the settings text.
				if (ExtProps == null || ExtProps.IsEmpty())
				{
					propValsSb.Append("(none)");
				}
				else
				{
					IJIterator keyJI = ExtProps.KeySet().Iterator();
					while (keyJI.HasNext())
					{
						string propName = (string) keyJI.Next();
						string propVal = (string) ExtProps.Get(propName);
						propValsSb.Append(MessageLogListener.NL).Append("            ").Append(propName).Append(" = ");
						if (propVal == null)
						{
							propValsSb.Append("null");
						}
						else
						{
							propValsSb.Append("\"").Append(propVal).Append("\"");
						}
					}
				}
				return "    " + Errors.GetText(/*LOC*/"mts-log-reader-settings", "" + idx, LogReaderImplClass, LogName, LogLocation, StartPosition, "" + WaitPeriod, propValsSb.ToString());
			}

			public virtual bool UsesSameLogAs(Configuration other)
			{
				// Null fields match only other null fields, through CheckEqual.
				return other != null && CheckEqual(LogReaderImplClass, other.LogReaderImplClass) && CheckEqual(LogName, other.LogName) && CheckEqual(LogLocation, other.LogLocation);
			}

			public virtual bool IsUpdatableWith(Configuration other)
			{
				return UsesSameLogAs(other);
			}

			public virtual void UpdateWith(Configuration other)
			{
				// The implementation class, name and location are kept, so the configuration still
				// names the same log.
				LogReaderElem = other.LogReaderElem;
				StartPosition = other.StartPosition;
				WaitPeriod = other.WaitPeriod;
				ExtProps.Clear();
				ExtProps.PutAll(other.ExtProps);
			}

			private bool CheckEqual(System.Object o1, System.Object o2)
			{
				// The same reference, or both null, counts as equal; exactly one null does not;
				// otherwise Equals decides. For example, (null, null) is true and (null, "x") is
				// false.
				if (o1 == o2)
				{
					return true;
				}
				else if (o1 == null || o2 == null)
				{
					return false;
				}
				else
				{
					return o1.Equals(o2);
				}
			}
		}
		#endregion
	}
}
