/*
 * Schedules alert handling for ACFTimer objects by grouping them into TimerBucket instances keyed
 * by each timer's next alert time. AddNewTimer records a timer in MNameMap under its name plus
 * first config version and files a BucketElem in MTimeMap. The contexted TimerAlert finds the
 * element whose request matches the alert id, preps it, refiles the timer at its following alert
 * time, and either wakes the bucket's running thread or queues the bucket on MRunQueue. Run takes
 * a queued bucket and calls ExecuteAlerts, which runs prepped elements until the bucket empties or
 * waiting for a prep times out, then retries until RemoveBucket drops the empty bucket. Locks are
 * taken on MNameMap, MTimeMap, MRunQueue, each bucket's MBucketLock and each ACFTimer.
 */
using BrileRix.Instruments;
using BrileRix.AgentNS;
using BrileRix.Logging;
using BrileRix.System_Mappings;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Timerutil;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Security;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using System;
using System.Threading;
namespace BrileRix.Timers
{
using BrileRix.Instruments;
	public class FacilityAlertMgr : ContextTimerAlert, TimerAlert, IRunnable
	{
		/// <summary>
		/// Combined with CLASS_LOCAL in the static constructor to name the logger.
		/// </summary>
		private const string PACKAGE_NAME = "com.brilerix.agent.timers";
		private const string CLASS_LOCAL = "FacilityAlertMgr";
		/// <summary>
		/// Lower and upper bounds, in the same units as JSystem.CurrentTimeMillis, to which
		/// CalcTimeout clamps the interval-derived part of a wait.
		/// </summary>
		private const long MIN_TIMEOUT = 30000L;
		private const long MAX_TIMEOUT = 3600000L;
		/// <summary>
		/// A next alert time equal to this value is treated as meaning the timer expects no further
		/// alerts: such timers are never filed in MTimeMap, and RemoveTimer stops chasing at it.
		/// </summary>
		private const long kMAX_DATE = 253402243200000L;
		/// <summary>
		/// Return codes of TimerAlert and PrepAlert; PROCESSED_MISS_MATCHED reaches the caller only
		/// when PrepAlert has just put the bucket on MRunQueue for Run to service.
		/// </summary>
		private const int PROCESSED_MATCHED = 0;
		private const int PROCESSED_MISS_MATCHED = 1;
		private const int NOT_PROCESSED = 2;
		private static readonly string CLASS_NAME;
		private static Logger SLogger;
		/// <summary>
		/// Holds each BucketElem whose timer is due at one alert time, kept in ascending order of
		/// interval, plus the thread currently draining it; MNpreps counts preps so a waiting
		/// drainer can tell a wake-up from a timeout.
		/// </summary>
		internal class TimerBucket
		{
			private JDate MAlertTime;
			private int MNpreps;
			private JLinkedList MTimerList;
			private object MBucketLock;
			/// <summary>
			/// Thread inside ExecuteAlerts for this bucket, or null when there is none;
			/// NotifyThread uses it to decide whether a prep can be handed to a running drainer.
			/// </summary>
			private Thread MThread;
			public TimerBucket( JDate alertTime)
			{
				_AP_Init();
				MAlertTime = alertTime;
			}
			public virtual JDate GetAlertTime()
			{
				return MAlertTime;
			}
			/// <summary>
			/// Counts the prep and signals MBucketLock, on which ExecuteAlerts waits, returning
			/// true only when the recorded thread is still alive; a dead or missing thread is
			/// cleared, and false tells PrepAlert that the bucket needs queuing.
			/// </summary>
			public virtual bool NotifyThread( bool newPrepare)
			{
				bool retval = false;
				lock(MBucketLock)
				{
					MNpreps++;
					if(MThread == null || !MThread.IsAlive)
					{
						MThread = null;
					}
					else
					{
						BrileRix.System_Mappings.Object.notify(MBucketLock);
						retval = true;
					}
				}
				return retval;
			}
			public virtual bool HasElements()
			{
				lock(MBucketLock)
				{
					return MTimerList.Size() > 0;
				}
			}
			/// <summary>
			/// Wait bound for the next prep: one hundredth of the interval clamped to
			/// MIN_TIMEOUT..MAX_TIMEOUT, plus any time left until the bucket's alert time. For
			/// example, an interval of 600000 gives 6000, which is raised to 30000; with 5000 left
			/// before the alert time the result is 35000. Alert times already past add nothing.
			/// </summary>
			private long CalcTimeout( long interval)
			{
				long timeout = interval / 100L;
				if(timeout < MIN_TIMEOUT)
					timeout = MIN_TIMEOUT;
				else if(timeout > MAX_TIMEOUT)
					timeout = MAX_TIMEOUT;
				long rem = MAlertTime.GetTime() - JSystem.CurrentTimeMillis();
				return timeout + ((rem > 0L) ? rem : 0L);
			}
			/// <summary>
			/// Drains the bucket on the calling thread: each pass runs one prepped element outside
			/// the lock, and otherwise waits on MBucketLock for a prep. It returns when the list is
			/// empty or when a wait ends with MNpreps unchanged, which can leave elements behind
			/// for Run to retry.
			/// </summary>
			public virtual void ExecuteAlerts()
			{
				bool isLoggable= SLogger.IsLoggable(Level.FINEST);
				// Receives the interval of the list's first element from RemovePreppedElem and
				// keeps its last value when the list is empty.
				SettableLong lastInterval = new SettableLong(0L);
				lock(MBucketLock)
				{
					// Registered under the lock so that NotifyThread, which reads MThread under
					// the same lock, signals this thread instead of queuing the bucket again.
					MThread = System.Threading.Thread.CurrentThread;
				}
				// run until either 1) this bucket is empty or
				//                  2) timeout
				bool timedOut = false;
				while(true)
				{
					try
					{
						long timeout = 0L;
						// look for prepped timers
						BucketElem theElem = RemovePreppedElem(lastInterval);
						if(theElem != null)
						{
							// Runs outside MBucketLock, so preps and additions to this bucket are
							// not blocked while the timer executes.
							theElem.GetACFTimer().Run();
						}
						else
						{
							// calc timeout to wait for a prep
							timeout = CalcTimeout(lastInterval.LongValue());
							if(isLoggable)
							{
								SLogger.Log(Level.FINEST, "no bucket element ready2execute, timeout: {0}", JLong.ToString(timeout));
							}
						}
						// evaluate if any timers left in bucket or if we need
						// to wait for another prep
						lock(MBucketLock)
						{
							if(MTimerList.Size() == 0)
							{
								// we're out of timers to run.  Lets go!
								MThread = null;
								break;
							}
							else if(theElem == null)
							{
								// The first element may have been prepped between
								// RemovePreppedElem and taking the lock; in that case the loop
								// repeats at once without waiting.
								theElem = (BucketElem) MTimerList.GetFirst();
								if(!theElem.IsPrepped())
								{
									// The wait's return is not inspected, so comparing the prep
									// count afterwards is what tells a prep apart from the timeout
									// expiring.
									int lastPrep = MNpreps;
									BrileRix.System_Mappings.Object.wait(MBucketLock, timeout);
									if(lastPrep == MNpreps)
									{
										SLogger.Severe("Timed out waiting for alert arrival");
										MThread = null;
										timedOut = true;
										break;
									}
									// else somebody prepped so lets look for it
								}
							}
						}
					}
					catch(Exception ex)
					{
						// An exception from one timer is logged and the loop continues; the
						// element was already removed and is not put back.
						if(isLoggable)
							SLogger.Log(Level.FINEST, "bucket {0} thread throws", GetAlertTime().ToString());
						SLogger.Log(Level.SEVERE, "executing alert actions: ", ex);
					}
				}
				if(isLoggable)
					SLogger.Log(Level.FINEST, timedOut ?
									"bucket {0} thread exitted due to time out!" :
									"bucket {0} thread exitted since 0 elements in bucket",
										MAlertTime.ToString());
			}
			/// <summary>
			/// Removes and returns the first prepped element among the leading run of elements
			/// sharing the first element's interval, or null; elements with larger intervals are
			/// not considered even when prepped. For intervals [10, 10, 20] with only the 20
			/// prepped, it returns null and reports 10.
			/// </summary>
			private BucketElem RemovePreppedElem( SettableLong intrvlObj)
			{
				BucketElem retval = null;
				long foundInterval;
				lock(MBucketLock)
				{
					if(MTimerList.Size() == 0)
						return null;
					IJListIterator it = MTimerList.ListIterator();
					BucketElem lastElem = (BucketElem) it.Next();
					foundInterval = lastElem.Interval();
					// check the 1st elem up front
					if(lastElem.IsPrepped())
					{
						retval = lastElem;
						it.Remove();
					}
					else
					{
						BucketElem currElem = lastElem;
						while(it.HasNext())
						{
							lastElem = (BucketElem) it.Next();
							// bail once we leave the current interval
							if(currElem.Interval() != lastElem.Interval())
								break;
							if(lastElem.IsPrepped())
							{
								retval = lastElem;
								it.Remove();
								break;
							}
						}
					}
				}
				// Set outside the lock; foundInterval is always assigned here because the
				// empty-list case returned earlier.
				if(intrvlObj != null)
					intrvlObj.SetLong(foundInterval);
				return retval;
			}
			/// <summary>
			/// Returns the first element whose ACFTimer holds a request with this id, or null.
			/// </summary>
			public virtual BucketElem FindElemForId( string timerId)
			{
				BucketElem retval = null;
				lock(MBucketLock)
				{
					IJListIterator it = MTimerList.ListIterator();
					while(it.HasNext())
					{
						BucketElem currElem = (BucketElem) it.Next();
						if(currElem.ContainsTimerReq(timerId))
						{
							retval = currElem;
							break;
						}
					}
				}
				return retval;
			}
			public virtual BucketElem FindElem( ACFTimer acfTimer)
			{
				lock(MBucketLock)
				{
					return FindNoLock(acfTimer, false);
				}
			}
			public virtual BucketElem RemoveElem( ACFTimer acfTimer)
			{
				lock(MBucketLock)
				{
					return FindNoLock(acfTimer, true);
				}
			}
			/// <summary>
			/// Matches on timer name and first config version, the same pair AddNewTimer uses for
			/// its name key; only the first match is returned or removed. Callers hold MBucketLock.
			/// </summary>
			private BucketElem FindNoLock( ACFTimer acfTimer, bool remove)
			{
				BucketElem retval = null;
				IJListIterator it = MTimerList.ListIterator();
				while(it.HasNext())
				{
					BucketElem currElem = (BucketElem) it.Next();
					if(acfTimer.GetName().Equals(currElem.GetName())
						&& acfTimer.Get1stConfigVers() == currElem.Get1stConfigVers())
					{
						retval = currElem;
						if(remove)
							it.Remove();
						break;
					}
				}
				return retval;
			}
			/// <summary>
			/// Inserts while keeping the list ascending by interval, ahead of any elements with an
			/// equal interval: it walks back from the tail and adds after the first element with a
			/// smaller interval. For [10, 20, 30], adding 20 passes 30 and 20, stops at 10 and
			/// gives [10, 20new, 20, 30].
			/// </summary>
			public virtual void AddElem( BucketElem elem,
										 bool log)
			{
				long intrvl = elem.Interval();
				if(log)
				{
					SLogger.Log(Level.FINEST,
									"adding elem to bucket {0} with interval {1}",
									MAlertTime.ToString(),
									JLong.ToString(intrvl));
				}
				lock(MBucketLock)
				{
					IJListIterator it = MTimerList.ListIterator(MTimerList.Size());
					while(it.HasPrevious())
					{
						BucketElem currElem = (BucketElem)
												MTimerList.Get(it.PreviousIndex());
						long currInt = currElem.Interval();
						if(intrvl > currInt)
						{
							it.Add(elem);
							break;
						}
						it.Previous();
					}
					// The loop ends without inserting only after walking past every element, which
					// leaves nothing before the cursor, so the new element goes to the front;
					// after an insert, Previous returns the new element and the check fails.
					if(!it.HasPrevious() || it.Previous() != (object) elem)
						MTimerList.AddFirst(elem);
				}
			}
			private void _AP_Init()
			{
				MNpreps = 0;
				MTimerList = new JLinkedList();
				MBucketLock = new object();
				MThread = null;
			}
		}
		/// <summary>
		/// Pairs an ACFTimer with its alert interval, captured once at construction, and a prepped
		/// flag that PrepAlert sets and nothing here clears; the element leaves its bucket before
		/// it is run.
		/// </summary>
		internal class BucketElem
		{
			internal ACFTimer MACFTimer;
			internal long MAlertInt;
			internal bool MPrepped;
			internal object MAlertLock;
			public BucketElem( ACFTimer acfTimer)
			{
				_AP_Init();
				MACFTimer = acfTimer;
				MAlertInt = acfTimer.GetAlertInterval();
			}
			public virtual QName GetName()
			{
				return MACFTimer.GetName();
			}
			public virtual long Get1stConfigVers()
			{
				return MACFTimer.Get1stConfigVers();
			}
			public virtual ACFTimer GetACFTimer()
			{
				return MACFTimer;
			}
			public virtual bool IsPrepped()
			{
				lock(MAlertLock)
				{
					return MPrepped;
				}
			}
			public virtual long Interval()
			{
				return MAlertInt;
			}
			public virtual bool ContainsTimerReq( string timerId)
			{
				return MACFTimer.FindTimerRequest(timerId) != null;
			}
			/// <summary>
			/// Hands the alert to the ACFTimer and marks the element prepped in the same MAlertLock
			/// section, so IsPrepped cannot report true before TimerAlert has returned; the timer's
			/// return code is passed back unchanged.
			/// </summary>
			public virtual int PrepAlert( string alertId,
											JDate scheduledTime,
											Context cxt)
			{
				int retval = NOT_PROCESSED;
				lock(MAlertLock)
				{
					retval = MACFTimer.TimerAlert(alertId, scheduledTime, cxt);
					MPrepped = true;
				}
				return retval;
			}
			private void _AP_Init()
			{
				MPrepped = false;
				MAlertLock = new object();
			}
		}
		/// <summary>
		/// Mutable long used as an out parameter, so RemovePreppedElem can report the interval it
		/// saw; IntValue truncates by cast.
		/// </summary>
		[Serializable]
		internal class SettableLong : JNumber
		{
			private long Value;
			public SettableLong( string valueStr)
			{
				Value = JLong.ParseLong(valueStr);
			}
			public SettableLong( long value)
			{
				Value = value;
			}
			public virtual void SetLong( long value)
			{
				Value = value;
			}
			public override double DoubleValue()
			{
				return Value;
			}
			public override float FloatValue()
			{
				return Value;
			}
			public override int IntValue()
			{
				return (int) Value;
			}
			public override long LongValue()
			{
				return Value;
			}
		}
		/// <summary>
		/// Key is the timer name concatenated with its first config version, and the value is the
		/// ACFTimer; FindACFTimerForAlert scans it to recover a timer from an alert id.
		/// </summary>
		private JHashMap MNameMap;
		/// <summary>
		/// Maps an alert time to the TimerBucket due at that time; entries are removed only through
		/// RemoveBucket once a bucket is empty.
		/// </summary>
		private JHashMap MTimeMap;
		/// <summary>
		/// Holds buckets whose thread was missing when a prep arrived, waiting for Run; PrepAlert
		/// uses IsOnRunQ to avoid a second entry for the same alert time.
		/// </summary>
		private JLinkedList MRunQueue;
		static FacilityAlertMgr()
		{
			CLASS_NAME = PACKAGE_NAME+"."+CLASS_LOCAL;
			SLogger = Logger.GetLogger(CLASS_NAME);
		}
		public FacilityAlertMgr()
		{
			_AP_Init();
		}
		/// <summary>
		/// Registers the timer in MNameMap, where ResynchOnAlert and RemoveTimer look it up, then
		/// files it by its next alert time; registering the same name and version again replaces
		/// the map entry but adds a further BucketElem.
		/// </summary>
		public virtual void AddNewTimer( ACFTimer acfTimer)
		{
			bool isLoggable = SLogger.IsLoggable(Level.FINER);
			if(isLoggable)
			{
				SLogger.Log(Level.FINER,
								 "add timer {0} config vers {1} to the alert " + "mgr",
								 acfTimer.GetName(),
								 JLong.ToString(acfTimer.Get1stConfigVers()));
			}
			string nameStr =  acfTimer.GetName() +
										JLong.ToString(acfTimer.Get1stConfigVers());
			lock(MNameMap)
			{
				MNameMap.Put(nameStr, acfTimer);
			}
			AddToTimeMap(acfTimer, false);
		}
		private void AddToTimeMap( ACFTimer acfTimer,
									 bool locked)
		{
			bool isLoggable = SLogger.IsLoggable(Level.FINER);
			// The next alert time is the bucket key, so timers due at the same time share one
			// bucket and one draining thread.
			JDate alertTime = acfTimer.GetNextAlertTime();
			if(alertTime.GetTime() == kMAX_DATE)
			{
				if(isLoggable)
				{
					SLogger.Log(Level.FINER, "timer {0} expects no further alerts",
										acfTimer.GetName());
				}
			}
			else
			{
				if(isLoggable)
				{
					SLogger.Log(Level.FINER,
										"add {0} to the time map at {1}",
										acfTimer.GetName(), alertTime.ToString());
				}
				BucketElem newElem = new BucketElem(acfTimer);
				TimerBucket theBucket = null;
				// The new bucket is filled before it is published so no other thread sees it empty
				// and removes it; an existing bucket is filled under the same lock, so RemoveBucket
				// cannot drop it from the map meanwhile.
				lock(MTimeMap)
				{
					theBucket = (TimerBucket) MTimeMap.Get(alertTime);
					// create a new bucket, if none exists
					if(theBucket == null)
					{
						TimerBucket tempBucket = new TimerBucket(alertTime);
						tempBucket.AddElem(newElem, isLoggable);
						MTimeMap.Put(alertTime, tempBucket);
					}
					// add to the existing bucket
					if(theBucket != null)
					{
						if(isLoggable)
							SLogger.Finer("bucket exists");
						theBucket.AddElem(newElem, isLoggable);
					}
				}
			}
		}
		/// <summary>
		/// Drops the timer from MNameMap, then chases its element through MTimeMap. The next alert
		/// time can move while this runs, so it is reread after each miss; the search stops at the
		/// kMAX_DATE value, on a found element, or when the time stops changing.
		/// </summary>
		public virtual void RemoveTimer( ACFTimer acfTimer)
		{
			bool isLoggable = SLogger.IsLoggable(Level.FINER);
			if(isLoggable)
			{
				SLogger.Log(Level.FINER,
								 "remove acf timer {0} config vers {1} from the " +
								 "alert mgr", acfTimer.GetName(),
								 JLong.ToString(acfTimer.Get1stConfigVers()));
			}
			string nameStr =  acfTimer.GetName() +
									JLong.ToString(acfTimer.Get1stConfigVers());
			ACFTimer tmp = null;
			lock(MNameMap)
			{
				tmp = (ACFTimer) MNameMap.Remove(nameStr);
			}
			if(tmp == null)
			{
				SLogger.Log(Level.FINER, "could not find ACFTimer {0} in alert " +
						"mgr name map", nameStr);
				return;
			}
			BucketElem elem = null;
			// table may have changed since we've computed next alert time
			// by this ACFTimer. seek it
			long lastTime = 0L;
			JDate alertTime = acfTimer.GetNextAlertTime();
			while(alertTime.GetTime() != kMAX_DATE)
			{
				// An unchanged next alert time after a miss means rereading will not help, so the
				// search ends and the failure is logged below.
				if(alertTime.GetTime() == lastTime)
				{
					break; // maxTime is getting created, no synch seq
				}
				lastTime = alertTime.GetTime();
				TimerBucket theBucket = null;
				lock(MTimeMap)
				{
					theBucket = (TimerBucket) MTimeMap.Get(alertTime);
				}
				if(theBucket != null)
				{
					elem = theBucket.RemoveElem(acfTimer);
				}
				if(elem != null)
				{
					if(isLoggable)
						SLogger.Log(Level.FINEST,
										"Removed timerBucket for timer {0} at {1}",
									nameStr, theBucket.GetAlertTime().ToString());
					// Drops the bucket from MTimeMap only if this removal emptied it; a bucket
					// with other elements stays.
					RemoveBucket(theBucket);
					break;
				}
				else if(isLoggable)
				{
					SLogger.Finest(
						"remove timers chasing element entry in time map");
				}
				alertTime = acfTimer.GetNextAlertTime();
			}
			if(elem == null && alertTime.GetTime() != kMAX_DATE)
			{
				SLogger.Log(Level.SEVERE,
					"remove of ACFTimer {0} vers {1} from alert manager failed",
								 acfTimer.GetName(),
								 JLong.ToString(acfTimer.Get1stConfigVers()));
			}
		}
		public virtual int TimerAlert( string timerId, JDate scheduledTime)
		{
			SLogger.Severe("Facility alert manager received non contexted alert");
			return NOT_PROCESSED;
		}
		/// <summary>
		/// An element is looked up in the bucket for the scheduled time; when none holds the alert
		/// id, the timer is located by id and resynchronized instead.
		/// </summary>
		public virtual int TimerAlert( string timerId,
										 JDate schedTime,
										 Context cxt)
		{
			bool isLoggable = SLogger.IsLoggable(Level.FINER);
			int isPrepped = NOT_PROCESSED;
			TimerBucket theBucket = null;
			// look for a bucket for this time
			lock(MTimeMap)
			{
				theBucket = (TimerBucket) MTimeMap.Get(schedTime);
			}
			BucketElem foundElem = null;
			// look for an element with the timerId
			if(theBucket != null)
				foundElem = theBucket.FindElemForId(timerId);
			else if(isLoggable)
			{
				SLogger.Log(Level.FINER,
					"failed to find alert time {0} in time map",
					schedTime.ToString());
			}
			if(foundElem != null)
			{
				// right at scheduled time
				isPrepped = PrepAlert(theBucket, foundElem, timerId,
									  schedTime, cxt);
			}
			else
			{
				// drift, likely
				if(isLoggable)
				{
					SLogger.Log(Level.FINER,
								"failed to find elem {0} in timer bucket {1}" +
								"-resynch",
								timerId, schedTime.ToString());
				}
				isPrepped = ResynchOnAlert(timerId, schedTime, cxt);
			}
			return isPrepped;
		}
		/// <summary>
		/// Handles an alert for a timer whose element was not in the scheduled time's bucket. If
		/// the timer expected an earlier alert, its stale element is removed, the timer is
		/// synchronized to this alert and refiled, and TimerAlert is retried; a later or equal
		/// expected time is only logged, and NOT_PROCESSED is returned.
		/// </summary>
		private int ResynchOnAlert( string alertId,
									  JDate schedTime,
									  Context cxt)
		{
			int isPrepped = NOT_PROCESSED;
			ACFTimer acfTimer = FindACFTimerForAlert(alertId);
			if(acfTimer != null)
			{
				JDate acftNextTime = acfTimer.GetNextAlertTime();
				int order = acftNextTime.CompareTo(schedTime);
				if(order < 0)
				{
					// we got an alert, but timer is ready to alert before then
					TimerBucket oldBucket = null;
					lock(MTimeMap)
					{
						oldBucket = (TimerBucket) MTimeMap.Get(acftNextTime);
					}
					if(oldBucket != null)
					{
						oldBucket.RemoveElem(acfTimer);
					}
					// Cancellation is checked and the timer refiled under the timer's monitor, the
					// same lock PrepAlert takes, so the two cannot interleave on one timer.
					lock(acfTimer){
					// check if overdue timer was cancelled in the interim or
					if(acfTimer.IsCancelled())
					{
						// it will now be removed from the system
						return PROCESSED_MATCHED;
					}
					if(SLogger.IsLoggable(Level.FINEST))
					{
						SLogger.Log(Level.FINEST,
										"acftimer {0} resynchOnAlert to {1}",
										acfTimer.GetName(), acftNextTime.ToString());
					}
					acfTimer.SynchToAlert(alertId, schedTime);
					AddToTimeMap(acfTimer, true);
					}
					isPrepped = TimerAlert(alertId, schedTime, cxt);
				}
				else if(order > 0)
				{
					SLogger.Log(Level.SEVERE,
						"acftimer {0} alerted before expectation, exp " +
						"{1}, got {2}", acfTimer.GetName(), acftNextTime.ToString(),
						schedTime.ToString());
				}
				else
				{
					SLogger.Log(Level.SEVERE,
						"acftimer {0} alerted as expected, but was not in the " +
						"map!", acfTimer.GetName());
				}
			}
			return isPrepped;
		}
		/// <summary>
		/// Linear scan under MNameMap's lock that returns the first timer, in map iteration order,
		/// holding a request with this id, or null.
		/// </summary>
		private ACFTimer FindACFTimerForAlert( string alertId)
		{
			ACFTimer retVal = null;
			lock(MNameMap)
			{
				IJSet theSet = MNameMap.EntrySet();
				IJIterator it = theSet.Iterator();
				while(it.HasNext())
				{
					IJMap_Entry nameEnt = (IJMap_Entry) it.Next();
					ACFTimer tempACF = (ACFTimer) nameEnt.GetValue();
					if(tempACF.FindTimerRequest(alertId) != null)
					{
						retVal = tempACF;
						break;
					}
				}
			}
			return retVal;
		}
		/// <summary>
		/// Preps the element under the timer's monitor and refiles the timer at its following alert
		/// time. When the timer returns PROCESSED_MISS_MATCHED, a live drainer is signalled;
		/// otherwise the bucket is queued and that code is returned, or PROCESSED_MATCHED if the
		/// bucket is already queued. Any other result removes the element at once and returns
		/// PROCESSED_MATCHED.
		/// </summary>
		private int PrepAlert( TimerBucket bucket,
								 BucketElem elem,
								 string timerId,
								 JDate schedTime,
								 Context cxt)
		{
			bool isLoggable = SLogger.IsLoggable(Level.FINEST);
			int retval = NOT_PROCESSED;
			// if we lose the notify, we have to do
			// all the logic with a handle on the
			// the synchronized object
			ACFTimer acfT = elem.GetACFTimer();
			// A cancelled timer has its element removed, and nothing is prepped or refiled.
			lock(acfT){
			//check if overdueTimer was cancelled in the interim
			 if(acfT.IsCancelled())
			{
				//remove the bucket timer element
				bucket.RemoveElem(acfT);
				return PROCESSED_MATCHED;
			}
			if(SLogger.IsLoggable(Level.FINEST))
			{
				SLogger.Log(Level.FINEST,
								"acftimer {0} prepAlert to {1}",
								elem.GetACFTimer().GetName(),
								schedTime.ToString());
			}
			retval = elem.PrepAlert(timerId, schedTime, cxt);
			// add the next time on which the ACFTimer can alert
			AddToTimeMap(elem.GetACFTimer(), true);
			}
			//if there's no thread to notify, it could have terminated
			//this bucket before b/c the run queue is holding the last
			//time thread in this bucket or it terminated b/c it
			//timed out
			if(retval == PROCESSED_MISS_MATCHED && !bucket.NotifyThread(true))
			{
				// put me on the run queue only if there isn't one
				// already on it
				lock(MRunQueue)
				{
					if(!IsOnRunQ(bucket))
						MRunQueue.AddLast(bucket);
					else
						retval = PROCESSED_MATCHED;
				}
				if(isLoggable)
				{
					if(retval == PROCESSED_MISS_MATCHED)
					{
						SLogger.Log(Level.FINEST,
							"this thread will attempt to handle bucket {0}",
							bucket.GetAlertTime().ToString());
					}
					else
					{
						SLogger.Log(Level.FINEST,
							"another thread is already handling bucket {0}",
							bucket.GetAlertTime().ToString());
					}
				}
			}
			else
			{
				if(retval != PROCESSED_MISS_MATCHED)
				{
					bucket.RemoveElem(acfT);
				}
				retval = PROCESSED_MATCHED;
			}
			return retval;
		}
		/// <summary>
		/// Compares buckets by alert time rather than identity, scanning from the tail back;
		/// callers hold MRunQueue's lock.
		/// </summary>
		private bool IsOnRunQ( TimerBucket bucket)
		{
			if(MRunQueue.Size() > 0)
			{
				int lastElem = MRunQueue.Size() - 1;
				for(int i = lastElem; i >= 0; i--)
				{
					TimerBucket currBucket =
						(TimerBucket) MRunQueue.Get(i);
					if(currBucket.GetAlertTime().
						CompareTo(bucket.GetAlertTime()) == 0)
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Services one queued bucket per call. ExecuteAlerts is repeated until RemoveBucket
		/// succeeds, so a drainer that timed out with elements left, or an element added just after
		/// the list emptied, gets another pass.
		/// </summary>
		public virtual void Run()
		{
			bool isLoggable = SLogger.IsLoggable(Level.FINEST);
			TimerBucket bucket = null;
			try
			{
				lock(MRunQueue)
				{
					bucket = MRunQueue.Size() > 0 ?
								(TimerBucket) MRunQueue.RemoveFirst() : null;
				}
				if(bucket != null)
				{
					if(isLoggable)
					{
						SLogger.Log(Level.FINEST,
								"alert mgr run: found bucket {0} on run Q",
								bucket.GetAlertTime().ToString());
					}
					do
					{
						bucket.ExecuteAlerts();
					}
					while(!RemoveBucket(bucket));
				}
				else if(isLoggable)
				{
					SLogger.Finer("alert mgr run: no buckets on run Q");
				}
			}
			catch(Exception ex)
			{
				// A bucket that still has elements is put back at the head, so the next Run takes
				// it first.
				if(bucket != null && bucket.HasElements())
				{
					// come back to this bucket later shortly
					lock(MRunQueue)
					{
						MRunQueue.AddFirst(bucket);
					}
				}
				SLogger.Log(Level.SEVERE,
								"caught throwable in alert run:", ex);
			}
		}
		/// <summary>
		/// Removes the bucket's key from MTimeMap only if the bucket is empty, and returns whether
		/// it did. The emptiness test is repeated under MTimeMap's lock because AddToTimeMap adds
		/// elements under that lock, so no element can land in the bucket between the test and the
		/// removal.
		/// </summary>
		private bool RemoveBucket( TimerBucket bucket)
		{
			bool retval = false;
			JDate bucketKey = bucket.GetAlertTime();
			if(!bucket.HasElements())
			{
				lock(MTimeMap)
				{
					// dbl check locking
					if(!bucket.HasElements())
					{
						MTimeMap.Remove(bucketKey);
						retval = true;
					}
				}
			}
			return retval;
		}
		private void _AP_Init()
		{
			MNameMap = new JHashMap();
			MTimeMap = new JHashMap();
			MRunQueue = new JLinkedList();
		}
	}
}
