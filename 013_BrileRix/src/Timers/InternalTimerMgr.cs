namespace BrileRix.Timers
{
	using ArrayList = BrileRix.Framework.Util.JArrayList;
	using IJCollection = BrileRix.Framework.Util.IJCollection;
	using IJIterator = BrileRix.Framework.Util.IJIterator;
	using IJListIterator = BrileRix.Framework.Util.IJListIterator;
	using JDate = BrileRix.Framework.Util.JDate;
	using TreeMap = BrileRix.Framework.Util.JTreeMap;
	using JInteger = BrileRix.Framework.Lang.JInteger;
	using JSystem = BrileRix.Framework.Lang.JSystem;
	using Logger = BrileRix.Logging.Logger;
	using Level = BrileRix.Logging.Level;
	using QName = BrileRix.Xmlaccess.Xml.QName;
	using ScheduleDate = BrileRix.Timerutil.ScheduleDate;
	using ScheduleDef = BrileRix.Timerutil.ScheduleDef;
	using ScheduleUtil = BrileRix.Timerutil.ScheduleUtil;
	using ScheduledTimeRequest = BrileRix.Timerutil.ScheduledTimeRequest;
	using AgentTimerException = BrileRix.Timerutil.AgentTimerException;
	using TimerConsts = BrileRix.Timerutil.TimerConsts;

	/// <summary>
	/// The Timer Mgr manages the timer lifecycle. It keeps track of
	/// its timers and recalculates timed events if required when the clock
	/// is moved. The timer is the trigger that gets a timed event started. The
	/// specific handling for each type of timed event is delegated to the registered
	/// alert handler. All thread safe.
	/// </summary>
	public class InternalTimerMgr
	{
		private const string CLASS_LOCAL = "InternalTimerMgr";
		private static readonly string CLASS_NAME;
		private static Logger SLogger;

		/// <summary>
		/// Keys are timer QNames and values are the ScheduleDef registered for each; every read and
		/// write of this map happens under MLock.
		/// </summary>
		private TreeMap MTimerMap;
		private object MLock;
		private LocalAgentTimer MInternalTimer;
		private bool Log;

		static InternalTimerMgr()
		{
			CLASS_NAME = "com.brilerix.agent.timers" + "." + CLASS_LOCAL;
			SLogger = Logger.GetLogger(CLASS_NAME);
		}

		public InternalTimerMgr()
		{
			_AP_Init();
		}

		private void _AP_Init()
		{
			MTimerMap = new TreeMap();
			MLock = new object();
			MInternalTimer = new LocalAgentTimer();
			// Level is read once here, so a later change to the logger level does not change which
			// FINER/FINE messages this instance emits.
			Log = SLogger.IsLoggable(Level.FINER);
		}

		/// <summary>
		/// Creates an internal timer and adds it to list of timers to be managed. </summary>
		/// <param name="sched">
		///          the schedule definition which contains all the information
		///          about how and what to schedule </param>
		/// <param name="callback">
		///          the callback provided to handle timer notifications </param>
		public virtual void CreateTimer(ScheduleDef sched, InternalCallback callback)
		{
			QName timerName = sched.GetTimerName();
			if (timerName == null)
			{
				throw new AgentTimerException("bad-timer-name", (object[])null);
			}

			if (!sched.IsValid())
			{
				throw new AgentTimerException("bad-schedule-obj", new object[] {timerName.GetFullname()});
			}

			if (Log)
			{
				SLogger.Fine("Creating internal timer " + timerName.GetFullname());
			}

			// Collected in full before any SetTimer call, so a failure while building requests
			// leaves nothing scheduled.
			ArrayList addThese = new ArrayList();
			lock (MLock)
			{
				// A name can be registered only once; DeleteTimer must run before the same name is
				// created again.
				if (MTimerMap.Get(timerName) != null)
				{
					throw new AgentTimerException("timer-exist", new object[] {timerName.GetFullname()});
				}

				// scheduling services are created with a callback agent. Set up an
				// alert handler for internal timer.
				InternalCallbackHelper alertHandler = new InternalCallbackHelper(timerName, callback);

				// now create the individual schedule requests
				ArrayList requests;
				// Any exception from GetRequest is replaced with "schedule-enoimp", which drops
				// the original cause.
				try
				{
					requests = sched.GetRequest();
				}
				catch (System.Exception)
				{
					throw new AgentTimerException("schedule-enoimp", new object[] {timerName.GetFullname()});
				}

				int totalRequests = requests.Size();
				if (totalRequests == 0)
				{
					throw new AgentTimerException("no-reqs-from-definition", new object[] {timerName.GetFullname()});
				}

				for (int i = 0; i < totalRequests; i++)
				{
					ScheduledTimeRequest schedReq = (ScheduledTimeRequest) requests.Get(i);
					// Each request id is the timer's full name, a space and its index, so "a:t"
					// with two requests gives "a:t 0" and "a:t 1"; names such as "t" and "t1"
					// thus never produce the same id.
					TimerRequest timerReq = new TimerRequest(timerName.GetFullname() + ' ' + i, schedReq, alertHandler);
					addThese.Add(timerReq);
				}

				for (int i = 0; i < addThese.Size(); i++)
				{
					TimerRequest timerReq = (TimerRequest) addThese.Get(i);
					MInternalTimer.SetTimer(timerReq);
				}

				// when this succeeds, it finishes the timer creation
				sched.SetSchedRequest(addThese);
				MTimerMap.Put(sched.GetTimerName(), sched);
			}

			if (Log)
			{
				SLogger.Log(Level.FINER, "Internal timer {0} created with {1} timer requests.", timerName.GetFullname(), JInteger.ToString(addThese.Size()));
			}
		}

		/// <summary>
		/// Deletes an internal timer from the timer list </summary>
		/// <param name="timerName"> </param>
		public virtual void DeleteTimer(QName timerName)
		{
			ArrayList removeThese;
			ScheduleDef sched;
			lock (MLock)
			{
				sched = (ScheduleDef) MTimerMap.Get(timerName);
				if (sched == null)
				{
					if (Log)
					{
						SLogger.Log(Level.FINER, "Can not find internal timer {0}.", timerName.GetFullname());
					}
					throw new AgentTimerException("timer-not-exist", new object[] {timerName.GetFullname()});
				}
				// get all the individual requests
				removeThese = sched.GetSchedReqs();
				MTimerMap.Remove(timerName);
			}
			int size = removeThese.Size();
			// cancel all the timer requests created for this schedule
			for (int i = 0; i < size; i++)
			{
				TimerRequest request = (TimerRequest) removeThese.Get(i);
				MInternalTimer.CancelTimer(request.TimerId());
			}

			if (Log)
			{
				SLogger.Log(Level.FINER, "Internal timer {0} deleted.", timerName.GetFullname());
			}
		}

		/// <summary>
		/// Cancels all the internal timers.
		/// </summary>
		public virtual void CancelAllTimers()
		{
			lock (MLock)
			{
				// ListTimers returns a copy, so DeleteTimer can remove entries without disturbing
				// this loop. MLock is re-entrant, so the nested lock calls do not deadlock.
				ArrayList timerNames = ListTimers();
				for (int i = 0; i < timerNames.Size(); i++)
				{
					QName timerName = (QName) timerNames.Get(i);
					DeleteTimer(timerName);
				}
			}
		}

		/// <summary>
		/// Lists all the timers
		/// </summary>
		/// <returns> list of timernames </returns>
		public virtual ArrayList ListTimers()
		{
			ArrayList timerList = new ArrayList();
			IJIterator it;
			lock (MLock)
			{
				it = ((IJCollection) MTimerMap.KeySet()).Iterator();
				while (it.HasNext())
				{
					QName name = (QName) it.Next();
					timerList.Add(name);
				}
			}
			return timerList;
		}

		/// <summary>
		/// Set the internal timer associated with timerName  or all the timer if
		/// timerName is null with the clockTime. The virtual Clock can be move forward
		/// or backword
		/// 
		/// </summary>
		/// <param name="timerName">1
		/// </param>
		/// <param name="clockTime">2 </param>
		public virtual void SetVirtualClock(QName timerName, ScheduleDate clockTime)
		{
			ArrayList timerList = new ArrayList();
			lock (MLock)
			{
				if (timerName != null)
				{
					ScheduleDef sched = (ScheduleDef) MTimerMap.Get(timerName);
					if (sched == null)
					{
						if (Log)
						{
							SLogger.Log(Level.FINER, "Can not find internal timer {0}.", timerName.GetFullname());
						}
						throw new AgentTimerException("timer-not-exist", new object[] {timerName.GetFullname()});
					}
					timerList.Add(sched);
				}
				else
				{
					// With a null name, every registered schedule is shifted to the same clock
					// time.
					timerList.AddAll(MTimerMap.Values());
				}

				// The offset is the virtual time minus real time: positive moves the clock
				// forward, negative moves it back. Each rebuilt request carries this offset.
				long timeInc = clockTime.GetTime() - JSystem.CurrentTimeMillis();

				for (int i = 0; i < timerList.Size(); i++)
				{
					ScheduleDef sched = (ScheduleDef) timerList.Get(i);
					ArrayList timerRequests = sched.GetSchedReqs();
					IJListIterator it = timerRequests.ListIterator();

					while (it.HasNext())
					{
						TimerRequest request = (TimerRequest) it.Next();
						TimerRequest newRequest = null;
						// Type 1 means cron schedules and type 2 means interval schedules; any
						// other type falls through with no new request, so its requests are
						// removed below.
						switch (sched.getType())
						{
						case TimerConsts.CRON_SCHEDULE:
							JDate lastSchedule;
							lastSchedule = ScheduleUtil.GetCronSchedTime(sched, (JDate) clockTime, (JDate)sched.GetStopTime(), false, sched.GetSchedOffs());
							// This sentinel from GetCronSchedTime means no further cron time
							// exists before the stop time, so the request is dropped.
							if (lastSchedule.GetTime() == TimerConsts.NEVER_MILLIS)
							{
								newRequest = null;
							}
							else
							{
								newRequest = new TimerRequest(request.TimerId(), lastSchedule, request.AlertHandler(), timeInc);
							}
							break;

						case TimerConsts.REPEAT_SCHEDULE:
							ScheduleDate newStartTime;
							newStartTime = ScheduleUtil.AdjustStart(sched, clockTime, request.Interval(), request.Multiple(), sched.GetSchedOffs());

							// An adjusted start past the stop time leaves newRequest null, which
							// removes the request.
							if (newStartTime.CompareTo((JDate)sched.GetStopTime()) > 0)
							{
								if (Log)
								{
									SLogger.Log(Level.FINER, "Internal timer {0} with VC adjusted start time for timer is beyond the stop time", sched.GetTimerName());
								}
							}
							else
							{
								newRequest = new TimerRequest(request.TimerId(), (JDate)newStartTime, (JDate)sched.GetStopTime(), request.Interval(), request.Multiple(), request.AlertHandler(), timeInc);

								if (Log)
								{
									SLogger.Log(Level.FINER, "Internal timer {0} with VC creates request: {1}", sched.GetTimerName(), newRequest.ToString());
								}
							}
							break;

						default:
							break;
						}

						if (newRequest != null)
						{
							if (Log)
							{
								SLogger.Log(Level.FINEST, "Internal timer {0} new request {1}", sched.GetTimerName().GetFullname(), newRequest.ToString());
							}
							// The list entry is replaced in place, and SetTimer reuses the same
							// id, so the old task is cancelled and replaced rather than
							// duplicated.
							it.Set(newRequest);
							MInternalTimer.SetTimer(newRequest);
						}
						else
						{
							MInternalTimer.CancelTimer(request.TimerId());
							it.Remove();
							if (Log)
							{
								SLogger.Log(Level.FINER, "Internal timer {0}:one request has no new request after adjustment", sched.GetTimerName());
							}
						}
					}
					// The offset is saved on the schedule, so the next adjustment and ScheduleUtil
					// both see the current virtual shift.
					sched.SetSchedOffs(timeInc);
				}
			}
		}
	}

}
