namespace BrileRix.Util
{
	using System;
	using BrileRix.Framework.Util;

	/// <summary>
	/// Controls concurrent object execution by serializing request and providing a
	/// simple method of exiting once the client is finished.
	/// </summary>
	public class EntryControl
	{
		/// <summary>
		/// Count is guarded by LockCount, and entry blocking by f_lockEntry; these are separate
		/// monitors so Exit never waits on the entry gate.
		/// </summary>
		private System.Object LockCount = "lockCount";
		private int Count = 0;

		private System.Object f_lockEntry = "lockEntry";
		private bool locked = false;

		/// <summary>
		/// Enter an EntryControl through this method.  Call this first and only call 
		/// the <code>exit</code> method once thereafter.  If this method returns 
		/// normally, then your thread may continue to execute methods or attribute
		/// calls as desired.  When through with this object, call the exit method.
		/// </summary>
		public virtual void  Enter()
		{
			lock (f_lockEntry)
			{
				try
				{
					// An interrupt ends the wait silently, and the thread then enters even if
					// entry is still locked.
					while (locked)
					{
						BrileRix.System_Mappings.Object.wait(f_lockEntry);
					}
				}
				catch (System.Threading.ThreadInterruptedException)
				{
					//nothing
				}
				// Taken while still holding f_lockEntry so a LockEntry call cannot slip in between
				// passing the gate and being counted.
				lock (LockCount)
				{
					Count++;
				}
			}
		}

		/// <summary>
		/// How clients finish using this lock is through this method. 
		/// </summary>
		public virtual void  Exit()
		{
			lock (LockCount)
			{
				Count--;
				// Only the transition to zero wakes WaitEveryoneExit callers; an unmatched Exit
				// can drive Count below zero.
				if (Count == 0)
				{
					BrileRix.System_Mappings.Object.notifyAll(LockCount);
				}
			}
		}

		/// <summary>
		/// locks the entry preventing any threads from calling <code>enter</code> 
		/// until <code>releaseEntry</code> is called.
		/// </summary>
		public virtual void  LockEntry()
		{
			lock (f_lockEntry)
			{
				locked = true;
			}
		}

		/// <summary>
		/// Wait for all threads that have invoked <code>enter</code> to exit
		/// this object.
		/// </summary>
		public virtual void  WaitEveryoneExit()
		{
			lock (LockCount)
			{
				try
				{
					while (Count > 0)
					{
						BrileRix.System_Mappings.Object.wait(LockCount);
					}
				}
				catch (System.Threading.ThreadInterruptedException)
				{
					//nothing
				}
			}
		}

		/// <summary>
		/// Enable threads to invoke <code>enter</code> messages again.
		/// </summary>
		public virtual void  ReleaseEntry()
		{
			lock (f_lockEntry)
			{
				locked = false;
				BrileRix.System_Mappings.Object.notifyAll(f_lockEntry);
			}
		}
	}
}
