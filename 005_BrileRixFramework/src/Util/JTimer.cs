using System;
using BrileRix.Framework.Lang;
using System.Threading;

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// Runs every scheduled task on one worker thread, created by the first Schedule. Requests are
	/// kept in the RBTree ordered by start time, then serial number.
	/// </summary>
	public class JTimer
	{
		const bool debug = false;
		
		Thread thread;
		object theLock; // internal lock
		ThreadTask threadTask;
		
		// The idea behind this: if a whole process is running the framework and it uses
		// Timers, then every AppDomain the process opens (including ones that finish
		// quickly) will have an outstanding thread associated with its timer.  That
		// could get expensive.  To solve this, when you close your timer you can make it
		// work on a background thread you don't cancel, so that you can have multiple
		// appDomains share a background thread and keep using it as they get built
		// and thrown away.  It would only become an issue if the process was running 
		// the framework and ran only for a short time.  If the process destroyed an 
		// AppDomain and later built it again, with this parameter the AppDomain might
		// reuse the old background thread which wasn't killed, as opposed to creating
		// a new one.
		bool useBackgroundThread;
		
		// this set in Cancel 
		bool cancelled;

		public JTimer() : this(false)
		{
		}
		
		public JTimer(bool isBackground)
		{
			theLock = new object();
			useBackgroundThread = isBackground;
			cancelled = false;
		}

		/// <summary>
		/// Tells the worker the timer is gone; the worker then exits once its queue is empty.
		/// </summary>
		~JTimer()
		{
			lock(theLock)
			{
				if(threadTask!=null)
					threadTask.TimerGoingAway();
			}
		}
		
		/// <summary>
		/// Called with theLock held. The worker shares theLock, so the tree is never touched by two
		/// threads at once.
		/// </summary>
		private void createThread()
		{
			threadTask = new ThreadTask(theLock);
			thread = new Thread(new ThreadStart(threadTask.Run));
			// A foreground worker keeps the process alive until it returns; a background worker
			// does not.
			thread.IsBackground = useBackgroundThread;
			thread.Start();
		}
			
		
		/// <summary>
		/// Queued requests never run after this, but a task already running finishes. Later
		/// Schedule calls throw.
		/// </summary>
		public virtual void Cancel()
		{
			lock(theLock)
			{
				cancelled = true;
				if(threadTask!=null)
				{
					threadTask.Cancel();
					threadTask = null;
					thread = null;
				}
			}
    }

		public void Schedule(JTimerTask task, JDate date)
		{			
			Schedule(task, date.GetTime(), 0, false);
		}

		public void Schedule(JTimerTask task, long delay)
		{
			Schedule(task, JSystem.CurrentTimeMillis() + delay,0, false);
		}

		public void Schedule(JTimerTask task, JDate date, long period)
		{				
			Schedule(task, date.GetTime(), period, false);
		}	

		public void Schedule(JTimerTask task, long delay, long period)
		{				
			Schedule(task, JSystem.CurrentTimeMillis() + delay, period, false);
		}
		
		public void ScheduleAtFixedRate(JTimerTask task, JDate date, long period)
		{				
			Schedule(task, date.GetTime(), period, true);
		}	
		
		public void ScheduleAtFixedRate(JTimerTask task, long delay, long period)
		{			
			Schedule(task, JSystem.CurrentTimeMillis() + delay, period, true);
		}
		
		/// <summary>
		/// date is absolute milliseconds on JSystem.CurrentTimeMillis's clock. A period of 0 means
		/// the task runs once.
		/// </summary>
		private void Schedule(JTimerTask task, long date, long period, bool isFixedRate)
		{
			lock (theLock)
			{
				if (cancelled)
				{
					throw new System.InvalidOperationException("Timer has been cancelled");
				}
				if(threadTask==null)
				{
					createThread();
				}
				else
				{
					// A worker that has stopped is not restarted, so scheduling then fails.
					if(thread.ThreadState==ThreadState.Stopped)
						throw new System.InvalidOperationException("Timer thread has exited");
				}
				task.scheduling();
				threadTask.LockAndAddRequest(new RequestID(date), period, isFixedRate, task);
			}
		}
		
		// this is what we put in the tree
		private class TimerRequest: IComparable, RBTree.NodeEntry
		{
			internal RequestID ID;
			internal long period;
			internal bool fixedRate;
			internal JTimerTask task;
				
			internal TimerRequest(RequestID id)
			{
				ID = id;
			}
			
			internal void FillInRequest (long per, bool isFixedRate, JTimerTask toRun)
			{
				period = per;
				fixedRate = isFixedRate;
				task = toRun;
			}

			internal void FillInRequest (TimerRequest oldRequest)
			{
				FillInRequest (oldRequest.period, oldRequest.fixedRate, oldRequest.task);
			}
			
			public int CompareTo (object o)
			{
				return ID.CompareTo(((TimerRequest) o).ID);
			}

			public object GetKey ()
			{
				return ID;
			}
		}

		private class RequestID: IComparable
		{
			internal long startTime;
			internal int serialNumber;
			/// <summary>
			/// The serial breaks ties between equal start times. Equal times run in scheduling
			/// order and tree keys stay distinct.
			/// </summary>
			static int serial = 0;
			
			internal RequestID(long start)
			{
				startTime = start;
				serialNumber = getSerialNumber();
			}
			
			private static int getSerialNumber()
			{
				// The counter is static and shared by all timers, so it uses a type-wide lock
				// rather than theLock.
				lock(typeof(TimerRequest))
				{
					return serial++;
				}		
			}
			
			public override bool Equals(object o)
			{
				RequestID test=o as RequestID;
				if(test == null)
					return false;
				else
						return (startTime == test.startTime) 
						&& (serialNumber == test.serialNumber);
			}
		
			public override int GetHashCode() 
			{
				return (int) startTime+serialNumber;
			}

			public int CompareTo(object o)
			{
				return CompareTo((RequestID) o);
			}
			
			public int CompareTo(RequestID other)
			{
				long diff = (startTime - other.startTime);
				if (diff > 0)
					return 1;
				else if (diff < 0)
					return -1;
				else
					return serialNumber - other.serialNumber;
			}					
		}

		// this is the unit organizer and executor
		private class ThreadTask
		{
			RBTree requests;
			object theLock;
			
			bool cancelled = false;
			bool timerGone = false;
			
			internal ThreadTask(object aLock)
			{
				theLock = aLock;
				requests = new RBTree(
					new RBTree.CreateEntry(CreateEntry),null);
			}
			
			private RBTree.NodeEntry CreateEntry(Object key) 
			{
				return new TimerRequest((RequestID) key);
			}
			
			internal void Cancel()
			{
				lock(theLock)
				{
					cancelled = true;
					Monitor.Pulse(theLock);
				}
			}
			
			internal bool WasCancelled
			{
				get
				{
					return cancelled;
				}
			}

			internal void TimerGoingAway()
			{
				lock(theLock)
				{
					timerGone = true;
					Monitor.Pulse(theLock);
				}
			}

			// expects to be called while this lock is already held
			private void AddRequest (RequestID id, TimerRequest oldReq)
			{
				AddRequest (id, oldReq.period, oldReq.fixedRate, oldReq.task);
			}

			// expects to be called while this lock is already held
			private void AddRequest (RequestID id, long per, bool isFixedRate, JTimerTask toRun)
			{
				TimerRequest t = (TimerRequest) requests.FindEntry (id, true);
				t.FillInRequest (per, isFixedRate, toRun);
			}

			internal void LockAndAddRequest(RequestID id, long per, bool isFixedRate, JTimerTask toRun)
			{
				lock(theLock)
				{
					AddRequest (id, per, isFixedRate, toRun);
					// Wakes the worker so it re-reads the earliest request. A new earlier request
					// cuts the current wait short.
					Monitor.Pulse(theLock);
				}
			}		

			internal void Run()
			{
				while(true)
				{
					TimerRequest toRun = null;
					TimerRequest lowEntry;
					long desiredTime, itIsNow;
					TimeSpan waitTime;
					JTimerTask theTask;
					bool isPeriodic;
					long newTime;
					
					lock(theLock)
					{
						// Exits on cancel, or once the timer is finalized and nothing is left
						// queued.
						if(cancelled || (timerGone && requests.Size()==0))
							return;
						lowEntry  = (TimerRequest) requests.FirstNode();
						if(lowEntry == null)
						{
							// Waits with no timeout until a Schedule, Cancel or finalizer pulses.
							Monitor.Wait(theLock);
							continue;
						}
						itIsNow = JSystem.CurrentTimeMillis(); // used in two ways
						desiredTime = lowEntry.ID.startTime; 
						if(desiredTime > itIsNow)
						{
							// TimeSpan ticks are 100 ns, so milliseconds times 10000. For example,
							// 250 ms gives 2500000 ticks. One wait is at most Int32.MaxValue ms
							// (about 24.8 days). The loop then re-reads the earliest entry, since
							// a pulse may have added an earlier one, and waits again if it is early.
							waitTime = new TimeSpan(TimeSpan.TicksPerMillisecond*Math.Min(desiredTime - itIsNow, Int32.MaxValue));
							Monitor.Wait(theLock, waitTime);  
							continue;
						}
						// The request is taken under the lock, but the task runs outside it, so a
						// long task does not block Schedule or Cancel.
						toRun = (TimerRequest) requests.DoRemove(lowEntry.ID);
					}
					theTask = toRun.task;
					// A task cancelled while queued is dropped without running.
					if(theTask.WasCancelled)
					{
						theTask.cancelling(); 
						continue;
					}
					
					isPeriodic = toRun.period > 0;
					// Sampled before the run, so a fixed-delay period counts from the run's start.
					// For example, a run due at 5000 that starts at 5200 with period 1000 is next
					// due at 6200, and at 6000 for fixed rate.
					itIsNow = JSystem.CurrentTimeMillis(); // used in two ways
					
					theTask.setActive(isPeriodic);
					// An exception from the task is not caught here and ends the worker. Schedule
					// then throws "Timer thread has exited".
					theTask.Run(toRun.ID.startTime);
					if(!isPeriodic)
					{
						theTask.complete();
						continue;
					}
					// A periodic task cancelled during its own run is not queued again.
					if(theTask.WasCancelled)
					{
						theTask.cancelling();
						continue;
					}
					// Fixed rate keeps the original timeline, so late runs are followed by
					// catch-up runs with no wait.
					if(toRun.fixedRate)
						newTime = toRun.ID.startTime;
					else
						newTime = itIsNow;
					lock(theLock)
					{
						// A fresh RequestID re-queues the same period, mode and task.
						AddRequest(new RequestID(newTime + toRun.period),toRun);
					}
					theTask.rescheduling();
				}
			}
		}
	}
		
}
