namespace BrileRix.Timers
{
	using HashMap = BrileRix.Framework.Util.JHashMap;
	using JTimer = BrileRix.Framework.Util.JTimer;
	using JTimerTask = BrileRix.Framework.Util.JTimerTask;
	using JDate = BrileRix.Framework.Util.JDate;
	using IRunnable = BrileRix.Framework.Lang.IRunnable;
	using ThreadSupport = BrileRix.Framework.Lang.ThreadSupport;
	using ThrowableSupport = BrileRix.Framework.Lang.ThrowableSupport;
	using JStringWriter = BrileRix.Framework.IO.JStringWriter;
	using JPrintWriter = BrileRix.Framework.IO.JPrintWriter;
	using Logger = BrileRix.Logging.Logger;
	using Level = BrileRix.Logging.Level;
	using AgentConfig = BrileRix.AgentNS.AgentConfig;
	using Context = BrileRix.AgentNS.Context;
	using MessagingSystem = BrileRix.AgentNS.MessagingSystem;
	using OpInfo = BrileRix.AgentNS.OpInfo;
	using Document = System.Xml.XmlDocument;
	using Element = System.Xml.XmlElement;
	using Text = System.Xml.XmlText;
	using Thread = System.Threading.Thread;
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
	using QName = BrileRix.Xmlaccess.Xml.QName;
	using DocumentInstanceFactory = BrileRix.Xmlaccess.DocumentInstanceFactory;
	using TimerConsts = BrileRix.Timerutil.TimerConsts;
	using XMLDateTimeFormat = BrileRix.Timerutil.XMLDateTimeFormat;

	/// <summary>
	/// Implementation of AgentTimer. This provides a timer factory and timer request
	/// management implementation.
	/// </summary>
	public class LocalAgentTimer : JTimer, AgentTimer
	{
		private static Logger SLogger;
		private static object SSingletonLock;
		private static LocalAgentTimer SLocalTimer;

		private HashMap MTaskMap;
		private AgentTaskFactory MTaskFactory;
		private object MAgentConfigLock;
		private AgentConfig MAgentConfig;
		private XMLDateTimeFormat MXmlDTF;

		static LocalAgentTimer()
		{
			SLogger = Logger.GetLogger("com.brilerix.agent.timers.LocalAgentTimer");
			SSingletonLock = new object();
		}

		private void _AP_Init()
		{
			MTaskMap = new HashMap();
			MTaskFactory = new AgentTaskFactory(this);
			MAgentConfigLock = new object();
			MXmlDTF = new XMLDateTimeFormat();
		}

		/// <summary>
		/// Use this if you need a process-wide singleton. Reasonable, perhaps, for an
		/// agent server. Meaningless, mostly, for an entirely client-side agent.
		/// </summary>
		/// <returns> the singleton Timer </returns>
		public static LocalAgentTimer GetInstance()
		{
			// Creation is serialized, so only one instance is ever built. The field is read after
			// the lock is released.
			lock (SSingletonLock)
			{
				if (null == SLocalTimer)
				{
					SLocalTimer = new LocalAgentTimer();
				}
			}
			return SLocalTimer;
		}

		/// <summary>
		/// Constructor for LocalAgentTimer. Agent timer uses daemon level thread.
		/// </summary>
		protected internal LocalAgentTimer() : base(true)
		{
			_AP_Init();
		}

		/// <summary>
		/// This override only logs; the underlying timer thread is not cancelled.
		/// </summary>
		public override void Cancel()
		{
			SLogger.Log(Level.WARNING, "cancelling local agent timer thread");
		}

		public virtual void Configure(AgentConfig aConfig)
		{
			lock (MAgentConfigLock)
			{
				MAgentConfig = aConfig;
			}
		}

		/// <summary>
		/// Checks an agent timer for the next scheduled execution time.
		/// </summary>
		/// <param name="id">
		///          - the identifier for the agent timer. </param>
		/// <returns> the next scheduled execution time, or -1 if there is no such timer </returns>
		public virtual long CheckTimer(string id)
		{
			bool logFiner = SLogger.IsLoggable(Level.FINER);
			AgentTimerTask task = null;
			long checkVal = -1L;
			lock (MTaskMap)
			{
				task = (AgentTimerTask) MTaskMap.Get(id);
			}
			if (logFiner)
			{
				SLogger.Log(Level.FINER, "checking AgentTimer with id: {0}", id);
			}
			if (null != task)
			{
				checkVal = task.ScheduledExecutionTime();
			}
			return checkVal;
		}

		/// <summary>
		/// Sets an agent timer with the specified request.
		/// </summary>
		/// <param name="req">
		///          - the agent timer request. </param>
		public virtual void SetTimer(TimerRequest req)
		{
			bool logFiner = SLogger.IsLoggable(Level.FINEST);

			AgentTimerTask newTask = MTaskFactory.Create(req);

			AgentTimerTask oldTask = null;
			lock (MTaskMap)
			{
				// Put returns any task already registered under this id, so setting a timer twice
				// replaces the old task instead of running both.
				oldTask = (AgentTimerTask) MTaskMap.Put(req.TimerId(), newTask);
			}

			if (null != oldTask)
			{
				if (logFiner)
				{
					SLogger.Log(Level.FINEST, "setTimer: cancelling timer task {0}", oldTask);
				}

				// Each task is cancelled under its own monitor, the same one Run takes while
				// cancelling itself.
				lock (oldTask)
				{
					oldTask.Cancel();
					oldTask = null;
				}
			}

			Schedule(newTask);
		}

		private void Schedule(AgentTimerTask task)
		{
			try
			{
				// A sched type other than the two constants is never scheduled, although it stays
				// in the task map.
				switch (task.GetSchedType())
				{
				case AgentTimerTask.FIXED_RATE:
					base.ScheduleAtFixedRate(task, task.GetStartTime(), task.GetPeriod());
					break;

				case AgentTimerTask.FIXED_TIME:
					base.Schedule(task, task.GetStartTime());
					break;
				}
			}
			catch (System.InvalidOperationException)
			{
				SLogger.Log(Level.WARNING, "caught illegal state for task {0}", task);
				throw;
			}
		}

		/// <summary>
		/// Cancels an agent timer.
		/// </summary>
		/// <param name="id">
		///          - the identifier for the timer to cancel. </param>
		public virtual void CancelTimer(string id)
		{
			bool logFiner = SLogger.IsLoggable(Level.FINER);

			AgentTimerTask task = null;
			lock (MTaskMap)
			{
				task = (AgentTimerTask) MTaskMap.Remove(id);
			}
			if (logFiner)
			{
				SLogger.Log(Level.FINER, "cancelling AgentTimer with id: {0}", id);
			}

			if (null != task)
			{
				if (logFiner)
				{
					SLogger.Log(Level.FINEST, "cancelTimer: cancelling timer task {0}", task);
				}

				lock (task)
				{
					task.Cancel();
				}
			}
			else
			{
				if (logFiner)
				{
					SLogger.Log(Level.FINER, "did not find AgentTimer task for timer: {0}", id);
				}
			}
		}

		internal class AgentTaskFactory
		{
			private LocalAgentTimer outerInstance;

			internal AgentTaskFactory(LocalAgentTimer outerInstance)
			{
				this.outerInstance = outerInstance;
			}

			public virtual LocalAgentTimer.AgentTimerTask Create(TimerRequest req)
			{
				return req.AlertHandler() is ContextTimerAlert ? new ContextAgentTimerTask(outerInstance, req) : new AgentTimerTask(outerInstance, req);
			}
		}

		internal class AgentTimerTask : JTimerTask
		{
			public const int FIXED_RATE = 0;
			public const int FIXED_TIME = 1;

			private LocalAgentTimer outerInstance;

			public AgentTimerTask(LocalAgentTimer outerInstance, TimerRequest req)
			{
				this.outerInstance = outerInstance;

				// Only repeatable clock units get a real period, e.g. a 60000 ms unit times 5
				// gives 300000 ms. Otherwise the sentinel period marks a one-shot FIXED_TIME task.
				MPeriod = TimerConsts.IsRepeatableClockUnit(req.Interval()) ? (TimerConsts.ClockUnitToMsec(req.Interval()) * req.Multiple()) : TimerConsts.NEVER_MILLIS;

				MTimerReq = req;

				// A missing stop time becomes the same sentinel, which acts as never stopping.
				MStopTime = (null != MTimerReq.StopTime()) ? MTimerReq.StopTime().GetTime() : TimerConsts.NEVER_MILLIS;
			}

			public virtual long GetPeriod()
			{
				return MPeriod;
			}

			public virtual TimerRequest GetTimerRequest()
			{
				return MTimerReq;
			}

			public virtual int GetSchedType()
			{
				return (TimerConsts.NEVER_MILLIS == MPeriod) ? FIXED_TIME : FIXED_RATE;
			}

			public virtual JDate GetStartTime()
			{
				// The task is scheduled in real time, so the virtual offset is subtracted.
				// Example: start 10000 with offset 3000 fires at real 7000.
				return (0L == MTimerReq.GetVirtOffs()) ? MTimerReq.StartTime() : new JDate((MTimerReq.StartTime().GetTime() - MTimerReq.GetVirtOffs()));
			}

			public override void Run()
			{
				try
				{
					bool logFiner = SLogger.IsLoggable(Level.FINER);

					// don't check for scheduled time... the scheduled util
					// already does this an attempt to run at the proper time.
					int alert = DoTimerAlert();

					// Alert code 2 cancels the timer for good; code 1 runs the handler on a
					// separate thread.
					if (2 == alert)
					{
						if (logFiner)
						{
							SLogger.Log(Level.FINER, "cancelling AgentTimer {0} due to alert fault", MTimerReq.TimerId());

							SLogger.Log(Level.FINEST, "run: cancelling timer task {0}", this);
						}

						lock (this)
						{
							outerInstance.CancelTimer(MTimerReq.TimerId());
						}
					}
					else
					{
						DoTimerRun((1 == alert));
					}
				}
				catch (System.Exception e)
				{
					// Exceptions are caught here so a faulty handler cannot stop the shared timer
					// thread.
					SLogger.Log(Level.SEVERE, "caught throwable in timer task run", e);
					JStringWriter desc = new JStringWriter();
					JPrintWriter pw = new JPrintWriter(desc);
					ThrowableSupport.printStackTraceToWriter(e, pw);
					SLogger.Severe("trace: " + desc.ToString());
				}
			}

			public override long ScheduledExecutionTime()
			{
				// The offset is added back, so callers see virtual time and this mirrors
				// GetStartTime.
				return base.ScheduledExecutionTime() + this.MTimerReq.GetVirtOffs();
			}

			/// <summary>
			/// Execute the alert, logging and/or protecting this agent from bad
			/// alerting methods. </summary>
			/// <returns> TimerAlert.TIMER_START or TimerAlert.TIMER_START_THREADED, or
			///         TimerAlert.TIMER_STOP if there is a non-recoverable alert
			///         system fault. </returns>
			protected internal virtual int DoTimerAlert()
			{
				TimerAlert cb = MTimerReq.AlertHandler();
				JDate timerTime = new JDate(ScheduledExecutionTime());
				return cb.TimerAlert(MTimerReq.TimerId(), timerTime);
			}

			/// <summary>
			/// Schedule the next run of this timer request, or cancel this request if
			/// this timer request needs nothing (e.g. an interval request with only
			/// one multiple, a cron request with no more cron time to schedule).
			/// 
			/// forkThread - whether to fork a new thread to execute the callback.
			/// </summary>
			protected internal virtual void DoTimerRun(bool forkThread)
			{
				bool logFinest = SLogger.IsLoggable(Level.FINEST);

				if (forkThread)
				{
					if (logFinest)
					{
						SLogger.Finest("forking thread to execute handler run");
					}

					// The alert handler itself must implement IRunnable, or this cast throws.
					Thread thr = ThreadSupport.newRunnableThread((IRunnable) MTimerReq.AlertHandler());
					thr.IsBackground = true;
					thr.Start();
				}

				// find the next schedule time... not dependant on last schedule
				// time... but more dependent on last run time
				long schedTime = MTimerReq.CalcNextScheduleTime(ScheduledExecutionTime());

				// Stop when no next time exists or the next time is past the stop time; cancelling
				// also removes the task from the map.
				if ((TimerConsts.NEVER_MILLIS == schedTime) || (schedTime > MStopTime))
				{
					if (logFinest)
					{
						SLogger.Log(Level.FINEST, "doTimerRun: cancelling timer task {0}", this);
					}
					lock (this)
					{
						outerInstance.CancelTimer(MTimerReq.TimerId());
					}

					if (logFinest)
					{
						SLogger.Log(Level.FINEST, "final run for timer {0} stoptime {1} nexttime {2}", MTimerReq.TimerId(), (TimerConsts.NEVER_MILLIS == MStopTime) ? "NEVER" : (new JDate(MStopTime)).ToString(), (TimerConsts.NEVER_MILLIS == schedTime) ? "NEVER" : (new JDate(schedTime)).ToString());
					}
				}
				else
				{
					// Fixed-rate tasks are repeated by JTimer itself; only one-shot tasks are
					// rescheduled by hand. The virtual offset is removed from the next time, as in
					// GetStartTime.
					if (!TimerConsts.IsRepeatableClockUnit(MTimerReq.Interval()))
					{
						JDate nextTime = new JDate(schedTime - MTimerReq.GetVirtOffs());
						outerInstance.Schedule(this, nextTime);
						if (logFinest)
						{
							SLogger.Log(Level.FINEST, "scheduled next run for {0} at {1}", MTimerReq.TimerId(), nextTime.ToString());
						}
					}
				}
			}

			protected internal TimerRequest MTimerReq;
			private long MPeriod;
			private long MStopTime;
			private int MSchedType;

			static AgentTimerTask()
			{
			}
		}

		internal class ContextAgentTimerTask : AgentTimerTask
		{
			public ContextAgentTimerTask(LocalAgentTimer _AP_this, TimerRequest req) : base(_AP_this, req)
			{
				this._AP_this = _AP_this;
			}

			/// <summary>
			/// Execute the alert, logging and/or protecting this agent from bad
			/// alerting methods. The TimerRequest must be an instance of
			/// ContextTimerAlert. A Context, constructed using a timer alert XML
			/// payload, is passed to the ContextTimerAlert. </summary>
			protected internal override int DoTimerAlert()
			{
				AgentConfig aConfig = null;
				lock (_AP_this.MAgentConfigLock)
				{
					// If no active configuration is set, the base configuration is used. Configure
					// must have been called before a context alert fires, or this line
					// dereferences null.
					aConfig = _AP_this.MAgentConfig.GetActiveConfiguration();
					if (aConfig == null)
					{
						aConfig = _AP_this.MAgentConfig;
					}
				}
				Document doc = DocumentInstanceFactory.NewDocument();
				// The SOAP envelope carries the timer id and the alert time formatted in virtual
				// time as the payload of the context.
				Element soapEnv = DOM.CreateElementWithNamespaceDecl(doc, "http://schemas.xmlsoap.org/soap/envelope/", "soap", "Envelope");
				doc.AppendChild(soapEnv);
				Element soapBody = doc.CreateElement("soap" + ":Body", "http://schemas.xmlsoap.org/soap/envelope/");
				soapEnv.AppendChild(soapBody);
				Element timerClock = DOM.CreateElementWithNamespaceDecl(doc, "http://namespace.brilerix.com/amf", "ap", "timerAlert");
				soapBody.AppendChild(timerClock);
				Element tmrId = DOM.CreateElement(doc, "http://namespace.brilerix.com/amf", "ap", "id");
				Element alertTime = DOM.CreateElement(doc, "http://namespace.brilerix.com/amf", "ap", "alertTime");
				timerClock.AppendChild(tmrId);
				timerClock.AppendChild(alertTime);
				Text tmrIdVal = doc.CreateTextNode(MTimerReq.TimerId());
				tmrId.AppendChild(tmrIdVal);
				JDate timerTime = new JDate(ScheduledExecutionTime());
				string dateStr = _AP_this.MXmlDTF.SimpleFormat(timerTime);
				Text alertTimeVal = doc.CreateTextNode(dateStr);
				alertTime.AppendChild(alertTimeVal);
				OpInfo opInfo = new OpInfo(new QName("http://com.brilerix.agent.backplane.TimerFacility", "com.brilerix.agent.backplane.TimerService"), "timerAlert", true);
				MessagingSystem ms = aConfig.GetBackplane().GetMessagingSystem();
				Context context = ms.BuildContext(aConfig, 2, DocumentInstanceFactory.Create(doc, false), opInfo);
				ContextTimerAlert cb = (ContextTimerAlert) MTimerReq.AlertHandler();
				return cb.TimerAlert(MTimerReq.TimerId(), timerTime, context);
			}

			private LocalAgentTimer _AP_this;
		}
	}

}
