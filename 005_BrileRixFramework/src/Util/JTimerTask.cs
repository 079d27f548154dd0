using System;
using BrileRix.Framework.Lang;

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// A class that can be scheduled for execution using a timer. Each
	/// task can only be scheduled for execution once, and will either execute
	/// once, or be executed repeatedly at a fixed period; the precise date of
	/// when execution is supposed to occur can be found by calling the
	/// ScheduledExecutionTime() method.
	/// </summary>
	//##############################################################################
	//########################### JTimerTask Class #################################
	//##############################################################################

	public abstract class JTimerTask : IRunnable
	{
		/// <summary>
		/// The task's own monitor guards every state change below.
		/// </summary>
		private const bool debug = false;
		private long scheduledStart;			// when it's supposed to run (ms)
		private JTimerTaskState state;
		private bool cancelled;

        public abstract void Run();     // the task method to run

		/// <summary>
		/// Create a task that is initially in the INITIAL state. The task will
		/// not be able to execute until it has been scheduled.
		/// </summary>
		public JTimerTask() 
		{
			cancelled = false;
			state = JTimerTaskState.Initial;
			scheduledStart = 0;
		}
		/// <summary>
		/// Cancel the task so it doesn't run at its scheduled time.
		/// </summary>
		/// <returns>true if task was scheduled or repeating and is now cancelled, false if it was not 
		/// yet scheduled, running once, or already completed/cancelled</returns>
		public Boolean Cancel()
		{
            // The cancelled flag is set in every state, even Complete or ActiveOnce. WasCancelled
            // therefore reports that cancel was requested, not that it took effect.
            lock (this)
            {
                cancelled = true;

                switch (state)
                {
                    // A never-scheduled task becomes Cancelled. A later scheduling() call then
                    // throws, because the state is no longer Initial.
                    case JTimerTaskState.Initial:
                        state = JTimerTaskState.Cancelled;
                        return false;

                    case JTimerTaskState.AwaitingCancel:
                    case JTimerTaskState.Cancelled:
                    case JTimerTaskState.Complete:
                        // if it's cancelled, or already completed
                        return false;

                    case JTimerTaskState.Scheduled:
                        // otherwise it's in the future... it's successfully cancelled
                        state = JTimerTaskState.AwaitingCancel;
                        return true;

                    case JTimerTaskState.ActiveOnce:
                        // can't cancel it... it's happening real time...
                        return false;

                    // Reports success but leaves the state ActiveRepeat. Only the cancelled flag
                    // records the request.
                    case JTimerTaskState.ActiveRepeat:
                        return true;

                    default:
                        break;
                }

                return false;
            }
        }

		/// <summary>
		/// Marks the task as getting ready to run, not for userspace code.
		/// <para>Java: Package-private
		/// </para>
		/// </summary>
		internal void scheduling()
		{
            lock (this)
            {
                if (state != JTimerTaskState.Initial)
                    throw new InvalidOperationException("Task already scheduled or cancelled");
                state = JTimerTaskState.Scheduled;

            }
        }

		/// <summary>
		/// Marks task as scheduled again, not for userspace code.
		/// java: package private
		/// </summary>
		internal void rescheduling()
		{
            lock (this)
            {
                state = JTimerTaskState.Scheduled;
            }
		}
		/// <summary>
		/// Marks the task as cancelled, not for userspace code.
		/// </summary>
		internal void cancelling()
		{
            lock (this)
            {
                state = JTimerTaskState.Cancelled;
            }
		}
		/// <summary>
		/// Marks the task as active, not for userspace code.
		/// </summary>
		/// <param name="repeating">Task recurring or a one time execution</param>
		internal void setActive(bool repeating)
		{
            lock (this)
            {              
                state = repeating ? JTimerTaskState.ActiveRepeat : JTimerTaskState.ActiveOnce;
            }	// end sync
        }
        internal void complete() 
        {
             lock (this)
            {
                state = JTimerTaskState.Complete;
            } 
        }

        /// <summary>
        /// Return if the task got cancelled or not.
        /// </summary>
        internal Boolean WasCancelled
        {
            get
            {
                // Read without taking the lock.
                return cancelled;
            }
        }	//end isCancelled
  
        /// <summary>
		/// User can't build a run object which can tell when it was called, so
		/// implement it here... this is called from the timer. This method is not
		/// virtual so the user can't override it.
		/// </summary>
		/// <param name="scheduledAt">time in ms when the run was scheduled</param>
		internal void Run(long scheduledAt)
		{
			scheduledStart = scheduledAt;
			Run();
		}
		/// <summary>
		/// Gives the time at which the current execution was scheduled to happen.
		/// </summary>
		/// <returns>time in ms when scheduled to execute</returns>
		public virtual long ScheduledExecutionTime()
		{
			return scheduledStart;
		}

	}

}
